/*
 * Runs a short, fixed-length ki-blast state timed by fixedAge. On entry the authority locks the
 * hips, disables gravity, starts aim mode and plays the start sound, and every instance caches
 * both hand bones. FixedUpdate spawns the charge effect at 0.75 s and keeps it on the right hand.
 * On the authority it also holds the body still, turns the chest toward the aim, fires one
 * projectile from the right hand and returns to the main state at SkillDuration. OnExit undoes the
 * hip lock, gravity counter and chest target that were set on entry.
 */
using NS_KingModUtilities;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using EntityStates;
using RoR2.Skills;
using UnityEngine.Networking;
using static NS_Vegeta.VegetaPlugin;
using static NS_KingModUtilities.KingModSkillState;
using static NS_KingModUtilities.MainPlugin;

namespace NS_Vegeta
{
    public class BigBangAttackSkill : CharacterModSkillState
    {
        /// <summary>
        /// Looked up by name in ProjectileCatalog when firing; if no prefab is found, no projectile
        /// or fire sound is produced, but the muzzle effect and camera shake still happen.
        /// </summary>
        public const string ProjectileName = "BigBangAttackProjectile";
        public const float ProjectileCollisionRadius = 1.25f;
        public const float ProjectileExplosionCollisionRadius = 10f;
        /// <summary>
        /// Multiplies damageStat to give the projectile damage; the tooltip shows it times 100, so
        /// 16 appears as 1600.
        /// </summary>
        public const float kiblastBaseDamageMult = 16f;

        public float kiblastProjectileSpeed = 100f;

        public float kiblastCoeff = 1f;

        /// <summary>
        /// Sets both the state's length and, through the 0.7 factor in FixedUpdate, the firing
        /// moment: 1.8 s puts the shot just after 1.26 s.
        /// </summary>
        public float SkillDuration = 1.8f;

        //references:
        private Transform m_handRightBone;
        private Transform m_handLeftBone;

        //Ki cost
        public const int BaseKiCost = 60;

        private bool HasValidHandBones()
        {
            return m_handRightBone != null && m_handLeftBone != null;
        }

        public static string SkillName = "Big Bang Attack";

        public static string GetSkillDescription()
        {
            return string.Format(MainPlugin.CreateKiCostDescription(BaseKiCost.ToString()) + "\n" +
                "Unleash an explosive ball of energy! \n" +
                "Explodes on hit, Dealing " + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage()) + "!\n"
            );
        }

        public static string GetDisplayBaseDamage()
        {
            return (kiblastBaseDamageMult * 100f).ToString();
        }

        //local / networked states
        private bool m_hasFired = false;

        private bool m_hasSpawnedChargeFX = false;

        private GameObject m_chargeFX = null;

        public override void OnEnter()
        {
            base.OnEnter();

            //setup everything for the host and damage receiver
            if (isAuthority)
            {
                //stuff
                m_canBeStunned = false;

                //animation
                PlaySkillAnimationNetworked("BigBangAttack_Skill_0", 0.1f);

                //aim mode
                StartAimMode(SkillDuration);

                // Only the authority sets this lock, and only the authority releases it in OnExit.
                m_characterModelSwap.SetLockHipPosition(true, new Vector3(0, 1.1f, 0));

                // Paired with RemoveGravityDisableCounter in OnExit so the counter stays balanced.
                AddGravityDisableCounter();

                this.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_bigbangattack_start, 100);
            }

            // Done outside the authority check so every instance can position the charge effect,
            // and the shot, on the hand.
            m_handRightBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.RightHand);
            m_handLeftBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The charge effect is spawned at a fixed point, so it is moved onto the hand every
            // tick to follow the animation.
            if (m_chargeFX != null && m_handRightBone != null)
            {
                m_chargeFX.transform.position = m_handRightBone.position;
            }

            if (!m_hasSpawnedChargeFX)
            {
                // The flag makes this happen once per state on every instance, while the sounds
                // are sent only from the authority.
                if (fixedAge > 0.75f)
                {
                    //fire effect
                    m_hasSpawnedChargeFX = true;
                    Vector3 targetPosition = m_handRightBone.position;

                    m_chargeFX = SpawnFX(VegetaAssets.BigBangAttackChargeFX, targetPosition, Quaternion.identity, 5f);
                    if (isAuthority)
                    {
                        this.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_bigbangattack_charge, 100);
                        this.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_bigbangattack_voices, 70, true);
                    }
                }
            }

            if (isAuthority)
            {
                // Zeroed every tick so the character hangs in place for the whole skill.
                characterMotor.velocity = Vector3.zero;

                if (!m_hasFired)
                {
                    Vector3 aimDir = GetAimRayDirection();

                    // The +45° turn about the up axis offsets the chest from the body facing set
                    // just below, which still uses the raw aim.
                    aimDir = MainPlugin.RotateAroundPoint(Vector3.zero, aimDir, Quaternion.Euler(new Vector3(0, 45f, 0)));

                    // The look target is placed 10 units out along the rotated aim.
                    m_characterModelSwap.SetChestTargetLookAt(transform.position + (aimDir * 10f));

                    characterDirection.moveVector = GetAimRayDirection();

                    // The flag is set right after the call, so the shot happens on one tick only;
                    // with SkillDuration 1.8 this first passes after 1.26 s.
                    if (fixedAge > (SkillDuration * 0.7f))
                    {
                        FireBigBangAttackProjectile();
                        m_hasFired = true;
                    }
                }

                if (fixedAge >= SkillDuration)
                {
                    // Returns at once so nothing else runs in a state that is being left.
                    outer.SetNextStateToMain();
                    return;
                }
            }
        }

        private void FireBigBangAttackProjectile()
        {
            Vector3 targetPosition = m_handRightBone.position;
            // The projectile uses the full 3D aim, while the effect rotation below flattens the
            // vertical part.
            Quaternion lookRotation = RoR2.Util.QuaternionSafeLookRotation(GetAimRayDirection());

            GameObject prefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(ProjectileName));

            if (prefab != null)
            {
                // Damage is damageStat × 16 with a crit roll from critStat for each shot; speed is
                // overridden with kiblastProjectileSpeed.
                ProjectileManager.instance.FireProjectile(prefab, targetPosition, lookRotation, gameObject, damageStat * kiblastBaseDamageMult, 1f, RoR2.Util.CheckRoll(critStat, characterBody.master), DamageColorIndex.Default, null, kiblastProjectileSpeed);

                this.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_bigbangattack_fire, 100);
            }

            Vector3 effectAimRayDir = GetAimRayDirection();
            // Dropping y keeps the muzzle effect level with the ground whatever the aim pitch.
            effectAimRayDir.y = 0;

            Vector3 effectPosition = m_handRightBone.position;
            Quaternion effectLookRotation = Quaternion.LookRotation(effectAimRayDir, Vector3.up) * Quaternion.Euler(0, 0, 0);

            this.GetNetworkHandler().SpawnFXNetworked(VegetaAssets.YellowKiBlastFireFX, effectPosition, effectLookRotation);

            // This local copy is parented to the character so it moves with the body for its 1 s
            // life.
            SpawnFX(VegetaAssets.YellowKiBlastFireFX, effectPosition, effectLookRotation, 1f).transform.SetParent(transform);

            //quick shake
            MainPlugin.CreateCameraShake(transform.position, 0.25f, 50f, 1f, 180f, 0, true);
        }

        public override void OnExit()
        {
            if (isAuthority)
            {
                // Returns to idle and clears the chest look target set during FixedUpdate.
                PlaySkillAnimationNetworked("Idle", 0.1f);
                m_characterModelSwap.SetChestTargetLookAt(Vector3.zero);

                RemoveGravityDisableCounter();

                m_characterModelSwap.SetLockHipPosition(false);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Vehicle priority keeps lower-priority states from interrupting the skill.
            return InterruptPriority.Vehicle;
        }
    }
}
