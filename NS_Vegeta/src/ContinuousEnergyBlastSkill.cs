/*
 * Runs a held skill state that keeps firing spread-out projectiles from the midpoint of the
 * character's hands and drains Ki every frame. OnEnter runs on the authority only: it caches the
 * two hand bones, plays the fire animation and sets a 0.4 s wait before the first shot. Update
 * then counts that timer down, calls FireKiblast when it reaches zero and reloads the timer from
 * attack speed. The state returns to main in two cases: Update finds Ki has run out, or
 * FixedUpdate sees that more than one second has passed and the secondary skill button is up.
 * OnExit restores the idle upper-body animation, movement and chest aim.
 */
using EntityStates;
using NS_KingModUtilities;
using RoR2;
using RoR2.Projectile;
using System;
using UnityEngine;

namespace NS_Vegeta
{
    public class ContinuousEnergyBlastSkill : CharacterModSkillState
    {
        private string FireAnimationStateName = "ContinuousEnergyBlast_Skill_0";
        /// <summary>
        /// Seconds between shots at attack speed 1. Update divides it by attack speed, so at attack
        /// speed 2 a shot comes every 0.11 s.
        /// </summary>
        private float m_baseAttackTime = 0.22f;

        public const string SkillName = "Continuous Energy Blast";
        /// <summary>
        /// GetSkillDescription is the only reader of this value here. Update subtracts
        /// KiCostPerSecond scaled by frame time instead.
        /// </summary>
        public static float BaseKiCost = 10f;
        public static float KiCostPerSecond = 18f;
        /// <summary>
        /// Multiplies damageStat for each projectile. GetDisplayBaseDamage shows it as a
        /// percentage, so 1.2 becomes "120".
        /// </summary>
        public const float SkillDamageMult = 1.2f;
        public const float SkillMinimumDuration = 1f;
        public const string KiblastProjectileName = "YellowKiBlastProjectile";
        public const float ProjectileSpeed = 110f;
        /// <summary>
        /// Largest angle in degrees, in either direction, added on each Euler axis to a shot's aim
        /// rotation.
        /// </summary>
        public const float ProjectileSpread = 2.5f;
        public const float ProjectileCollisionRadius = 0.8f;

        Transform m_handRightBone;
        Transform m_handLeftBone;
        float m_attackTimer;

        public static string GetSkillDescription()
        {
            // The "n0" format drops decimals, so a cost of 10 is shown as "10".
            return $"{MainPlugin.CreateKiCostDescription(ContinuousEnergyBlastSkill.BaseKiCost.ToString("n0"))}\nConcentrate and rapidly fire Ki Blasts, Dealing {MainPlugin.CreateDamageDescription(ContinuousEnergyBlastSkill.GetDisplayBaseDamage())} with each one!\n" +
                    $"{MainPlugin.ColorText("Holding this skill drains ","#03f4fc")}{MainPlugin.ColorText((ContinuousEnergyBlastSkill.KiCostPerSecond.ToString()+" Ki "), "#03bcff")}{MainPlugin.ColorText("per second.", "#03f4fc")}";
        }
        public static string GetDisplayBaseDamage()
        {
            return ((ContinuousEnergyBlastSkill.SkillDamageMult * 100f)).ToString();
        }
        bool HasValidHandBones()
        {
            return m_handRightBone != null && m_handLeftBone != null;
        }
        /// <summary>
        /// Returns the midpoint of the two hand bones as the spawn point. If either bone is missing
        /// it falls back to Vector3.zero, the world origin.
        /// </summary>
        Vector3 GetCentreHandsPosition()
        {
            if (HasValidHandBones())
            {
                return (m_handRightBone.transform.position + m_handLeftBone.transform.position) / 2f;
            }
            else
            {
                return Vector3.zero;
            }
        }
        /// <summary>
        /// Spawns one projectile, a muzzle effect and a short camera shake. Only Update calls it,
        /// each time the attack timer runs out.
        /// </summary>
        void FireKiblast()
        {
            Vector3 centreHandsPosition = GetCentreHandsPosition();
            Quaternion aimRotation = Util.QuaternionSafeLookRotation(GetAimRayDirection());
            // Adds a random turn of up to 2.5 degrees either way on each axis, so successive shots
            // scatter around the aim direction.
            aimRotation *= Quaternion.Euler(UnityEngine.Random.Range(-ProjectileSpread, ProjectileSpread), UnityEngine.Random.Range(-ProjectileSpread, ProjectileSpread), UnityEngine.Random.Range(-ProjectileSpread, ProjectileSpread));
            // The prefab is looked up by name on every shot. If none is found, no projectile or
            // sound fires, but the effect and shake below still play.
            ProjectileIndex projectilePrefabIndex = ProjectileCatalog.FindProjectileIndex(ContinuousEnergyBlastSkill.KiblastProjectileName);
            GameObject projectilePrefab = ProjectileCatalog.GetProjectilePrefab(projectilePrefabIndex);
            if (projectilePrefab != null)
            {
                // Damage is damageStat times 1.2, crit is rolled from critStat for each shot, and
                // the speed passed is 110.
                ProjectileManager.instance.FireProjectile(projectilePrefab, centreHandsPosition, aimRotation, base.gameObject, base.damageStat * ContinuousEnergyBlastSkill.SkillDamageMult, 1f, Util.CheckRoll(base.critStat, base.characterBody.master), DamageColorIndex.Default, null, ContinuousEnergyBlastSkill.ProjectileSpeed);
                GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BaseSounds.kiblast_fire, 100, false);
            }
            // The effect rotation uses the aim direction flattened onto the horizontal plane, so
            // the effect does not tilt with vertical aim.
            Vector3 forward = GetAimRayDirection();
            forward.y = 0f;
            Quaternion rotation = Quaternion.LookRotation(forward, Vector3.up) * Quaternion.Euler(0f, 0f, 0f);
            GetNetworkHandler().SpawnFXNetworked(VegetaAssets.YellowKiBlastFireFX, centreHandsPosition, rotation, 1f);
            // Besides the networked spawn, this local copy is parented to the character so it
            // moves with it.
            MainPlugin.SpawnFX(VegetaAssets.YellowKiBlastFireFX, centreHandsPosition, rotation, 1).transform.SetParent(base.transform);
            Wave wave = new Wave
            {
                amplitude = 0.12f,
                frequency = 50f,
                cycleOffset = 0f
            };
            ShakeEmitter.CreateSimpleShakeEmitter(base.transform.position, wave, 0.1f, 100f, true);
        }
        public override void OnEnter()
        {
            base.OnEnter();
            // Bones, animation and timer are set up only on the authority. FireKiblast, which
            // reads the bones, is also reached only from the authority branch of Update.
            if (isAuthority)
            {
                m_handRightBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.RightHand);
                m_handLeftBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
                m_allowHover = true;
                m_skillAttackSpeedCap = 8f;
                PlaySkillAnimationNetworked(FireAnimationStateName, 0f, 1);
                StartAimMode(1f);
                // The first shot comes 0.4 s after entry whatever the attack speed. Later gaps
                // come from m_baseAttackTime.
                m_attackTimer = 0.4f;
            }
        }

        public override void Update()
        {
            base.Update();
            if (isAuthority)
            {
                ProcessMainStateMovement(true);
                // The timer is reloaded before firing, so StartAimMode keeps aim for exactly one
                // gap. At attack speed 1.1, for example, 0.22 / 1.1 gives 0.2 s.
                if (m_attackTimer <= 0f)
                {
                    m_attackTimer = m_baseAttackTime / characterBody.attackSpeed;
                    FireKiblast();
                    StartAimMode(m_attackTimer);
                }
                else
                {
                    // Any negative overshoot is thrown away when the timer is reloaded, so long
                    // frames add a little delay to the next shot.
                    m_attackTimer -= Time.deltaTime;
                }
                // The drain is scaled by frame time, so it is 18 Ki per second at any frame rate,
                // about 0.3 Ki per frame at 60 fps.
                GetKiHandler().AddCurrentKi(-KiCostPerSecond * Time.deltaTime);
                // Running out of Ki ends the skill even within the one-second minimum checked in
                // FixedUpdate.
                if (GetKiHandler().GetCurrentKi() <= 0f)
                {
                    base.outer.SetNextStateToMain();
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // Aims the chest at a point 10 units along the aim direction on every physics
                // step. OnExit clears this by passing Vector3.zero.
                m_characterModelSwap.SetChestTargetLookAt(transform.position + GetAimRayDirection() * 10f);
                // The skill lasts at least one second. After that, releasing the secondary skill
                // button ends it.
                if (fixedAge > SkillMinimumDuration && !inputBank.skill2.down)
                {
                    base.outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (isAuthority)
            {
                // Uses the same animation layer, 1, that OnEnter played the fire state on.
                PlaySkillAnimationNetworked("UpperIdle", 0f, 1);
                ResetMainStateMovement();
                m_characterModelSwap.SetChestTargetLookAt(Vector3.zero);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only an interrupt of Vehicle priority or higher can cut this state short.
            return InterruptPriority.Vehicle;
        }
    }
}
