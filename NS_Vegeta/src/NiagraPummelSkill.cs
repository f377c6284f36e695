/*
 * Runs a close-range barrage skill as a networked entity state. After a one-second windup the
 * character hovers with gravity disabled and flies along the aim ray, striking a sphere in front
 * of it on a short timer that attack speed shortens. At four seconds of state age it switches to a
 * finishing phase, which lands one heavier blow 0.25 seconds later, launches the character along
 * the last aim direction and returns to the main state after 0.8 seconds. Physics, damage, the
 * armor bundle and gravity are handled only on the authority, while sounds, effects and hip posing
 * run on every client.
 */
using EntityStates;
using NS_KingModUtilities;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace NS_Vegeta
{
    public class NiagraPummelSkill : CharacterModSkillState
    {
        public static string SkillName = "Niagra Pummel";

        /// <summary>
        /// Ki cost shown in the skill description through MainPlugin.CreateKiCostDescription.
        /// </summary>
        public static float BaseKiCost = 300f;

        /// <summary>
        /// Sizes the strike sphere: its radius, how far ahead of the character its center sits, and
        /// the largest vertical gap allowed between a target and the character. groundedCoef is the
        /// proc coefficient given to each hit.
        /// </summary>
        private float groundedForwardOffset = 1f;

        private float groundedRadius = 2.5f;

        private float groundedMaxYDiff = 3f;

        private float groundedCoef = 0.75f;

        /// <summary>
        /// Floor for the movement speed while striking: the skill uses whichever is larger, this or
        /// the body's moveSpeed.
        /// </summary>
        private float m_skillMovementSpeed = 21f;

        /// <summary>
        /// State age at which the finish begins. It counts from OnEnter, so it includes the
        /// one-second windup and leaves about three seconds of strikes.
        /// </summary>
        private float m_minTimeExecuting = 4f;

        private string m_startAnimName = "NiagraPummel_Skill_0";

        private string m_endAnimName = "NiagraPummel_Skill_1";

        private string m_loopAnimName = "RaidBlastAnimLoop";

        /// <summary>
        /// Base interval between strikes. It drains faster with attack speed (see
        /// GetAttackSpeedScale).
        /// </summary>
        private float m_attackTimerMax = 0.1f;

        /// <summary>
        /// Damage multiplier for a normal strike. The description multiplies it by 100 to show it
        /// as a percentage.
        /// </summary>
        private static float m_damagePerHitPercent = KingUtil.PercentToMult(222);

        /// <summary>
        /// Starts at 0, so the first strike lands on the first frame after the windup.
        /// </summary>
        private float m_attackTimer;

        private GameObject m_loopingFX;

        private Vector3 m_endingDirection = Vector3.zero;

        private bool m_shouldFinish;

        private float m_timeFinished;

        /// <summary>
        /// Name of the armor bundle. OnExit must remove the bundle under the same name that OnEnter
        /// added it with.
        /// </summary>
        public const string m_bsbName = "NiagraPummelBonus";

        private const float m_baseArmorAdd = 200f;

        /// <summary>
        /// Scales the finishing blow relative to a normal strike. The description shows the strike
        /// percentage times this value.
        /// </summary>
        private const float m_finalHitDamageMult = 3f;

        /// <summary>
        /// Makes sure the finishing blow is applied only once while the state waits out its
        /// 0.8-second exit delay.
        /// </summary>
        private bool m_appliedfinalHit;

        /// <summary>
        /// Length of the windup before the strikes start.
        /// </summary>
        private const float m_startStrikeTime = 1f;

        private bool m_strikesStarted;

        private Transform m_handRightBone;

        private Transform m_handLeftBone;

        private GameObject m_handFX_right;

        private GameObject m_handFX_left;

        /// <summary>
        /// Rearms the strike countdown. Any overshoot below zero from the last frame is dropped
        /// rather than carried into the next interval.
        /// </summary>
        private float currentAnimDuration;
       

        private void ResetAttackTimer()
        {
            m_attackTimer = m_attackTimerMax;
        }

        /// <summary>
        /// Sets up the state. The authority starts the animation, blocks stuns, adds the armor
        /// bundle and disables gravity, and OnExit undoes each of these. Every client plays the
        /// start sounds and spawns the two hand effects, which Update then moves onto the hand
        /// bones.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            m_animationSpeedMulti = 1f;
            m_skillAttackSpeedCap = 3f;

            m_handRightBone = base.characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.RightHand);
            m_handLeftBone = base.characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.LeftHand);

            if (isAuthority)
            {
                m_canBeStunned = false;
                base.PlaySkillAnimationNetworked(m_startAnimName, 0f, 0);

                BonusStatBundle bonusStatBundle = new BonusStatBundle(m_bsbName);
                bonusStatBundle.AddBonusStat("armor", false, m_baseArmorAdd);

                base.GetBonusStatHandler().AddBonusStatBundle(bonusStatBundle);
                MainPlugin.CreateCameraShake(base.transform.position, 1f, 100f, 0.8f, 180f, 0f, true);

                // Keeps the character airborne for the whole skill. This is balanced by
                // RemoveGravityDisableCounter in OnExit.
                base.AddGravityDisableCounter();
            }
            MainPlugin.PlaySoundEvent(base.gameObject, VegetaSounds.vgt_niagrapummel_start, 100U);
            MainPlugin.PlayVoiceSoundEvent(base.gameObject, VegetaSounds.vgt_niagrapummel_start_voices, 100U);
            MainPlugin.SpawnFX(VegetaAssets.NiagraPummelStart_FX, base.transform.position, Quaternion.identity);
            m_handFX_right = MainPlugin.SpawnFX(VegetaAssets.NiagraPummelHand_FX, base.transform.position, Quaternion.identity, -1f);
            m_handFX_left = MainPlugin.SpawnFX(VegetaAssets.NiagraPummelHand_FX, base.transform.position, Quaternion.identity, -1f);
        }

        /// <summary>
        /// Counts only half of the attack speed above 1. For example, attackSpeed 1 gives 1, 2
        /// gives 1.5 and 3 gives 2. At 1.5 the 0.1-second timer runs out in about 0.067 seconds.
        /// </summary>
        private float GetAttackSpeedScale()
        {
            return 1f + ((base.characterBody.attackSpeed - 1f) / 2f);
        }

        /// <summary>
        /// Runs once per frame in three phases: windup (fixedAge below 1), striking (until
        /// m_shouldFinish is set) and finishing (authority only).
        /// </summary>
        public override void Update()
        {
            base.Update();

            //update hand fx
            m_handFX_right.transform.position = m_handRightBone.position;
            m_handFX_left.transform.position = m_handLeftBone.position;

            
            // During the windup the authority pins the character in place, and the early return
            // keeps strikes and posing from starting.
            if (base.fixedAge < m_startStrikeTime)
            {
                if (base.isAuthority)
                {
                    base.characterMotor.velocity = Vector3.zero;
                }
                return;
            }
            
            // One-shot entry into the strike phase, used only to play the attack voice once across
            // the network.
            if (!m_strikesStarted)
            {
                m_strikesStarted = true;
                if (base.isAuthority) GetNetworkHandler().PlaySoundNetworked(base.gameObject, VegetaSounds.vgt_niagrapummel_attack_voice, 100U, true);
            }

            //Animation Section
            if (!m_shouldFinish)
            {
                // Locks the hips at an offset while striking. OnExit releases the lock.
                base.GetCharacterModelSwap().SetLockHipPosition(true, new Vector3(0, 1.1f, 0));
                if (m_loopingFX != null)
                {
                    m_loopingFX.transform.position = transform.position + GetAimRayDirectionXZ();
                    m_loopingFX.transform.rotation = Quaternion.LookRotation(GetAimRayDirectionXZ(), Vector3.up);
                }

                // Uses the horizontal axis perpendicular to the aim and rotates the aim 90 degrees
                // around it, which gives the chest target that SetHipRotationVector receives.
                Vector3 aimSphereNormal = Vector3.Cross(Vector3.up, GetAimRayDirection()).normalized;
                Vector3 chestTargetRotationGoal = Quaternion.AngleAxis(90f, aimSphereNormal) * GetAimRayDirection();
                base.GetCharacterModelSwap().SetHipRotationVector(chestTargetRotationGoal, GetAimRayDirection().y < 0);


                if (base.isAuthority)
                {
                    // Velocity follows the full aim ray, including its vertical part. It drops to
                    // zero while an enemy is within reach, so the character hovers at its target
                    // instead of passing through.
                    Vector3 velocity = GetAimRayDirection() * ((ShouldStopMoving()) ? 0f : Mathf.Max(m_skillMovementSpeed, characterBody.moveSpeed));
                    // Counts down scaled by attack speed. When the timer reaches zero, one strike
                    // is fired and the timer is reset to m_attackTimerMax.
                    if (m_attackTimer > 0f)
                    {
                        m_attackTimer -= Time.deltaTime * GetAttackSpeedScale();
                    }
                    else
                    {
                        //fire damage each interval
                        if (ApplyDamage())
                        {
                            MainPlugin.CreateCameraShake(base.transform.position, 0.1f, 100f, 0.5f, 180f, 0f, true);
                        }
                        ResetAttackTimer();
                        base.GetAnimationTime(m_loopAnimName);

                        GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.swings, 100U, false);
                    }
                    base.StartAimMode(1f, true);
                    if (characterMotor.isGrounded)
                    {
                        // Forces the motor off the ground every frame, so that ground contact
                        // cannot snap the character back to walking physics mid-skill.
                        characterMotor.Motor.ForceUnground();
                    }
                    // Once the time limit is reached the finish begins. Velocity is still assigned
                    // below for this last frame.
                    if(fixedAge >= m_minTimeExecuting)
                    {
                        OnNiagraPummelFinish();
                    }
                    base.characterMotor.velocity = velocity;
                }
            }
            else if (isAuthority)
            {
                if (!m_appliedfinalHit)
                {
                    // The finishing blow waits 0.25 seconds after the finish starts. It then
                    // launches along the stored aim direction at 2.5 times the strike speed (52.5
                    // at the 21 floor) and deals 3 times the strike damage, without the regular
                    // hit sound.
                    if(Time.time > m_timeFinished + 0.25f)
                    {
                        m_appliedfinalHit = true;
                        base.characterMotor.velocity = m_endingDirection * Mathf.Max(m_skillMovementSpeed, characterBody.moveSpeed) * 2.5f;
                        if (ApplyDamage(m_finalHitDamageMult, false)) GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.hit_large_S, 100U, false);

                        MainPlugin.CreateCameraShake(base.transform.position, 1f, 100f, 2f, 180f, 0f, true);
                    }
                    
                }
                else
                {
                    // After the blow the launch decays by 5% each frame until the exit.
                    base.characterMotor.velocity *= 0.95f;
                }
                // Hands control back 0.8 seconds after the finish started. Because
                // OnNiagraPummelFinish runs only on the authority, the transition happens there.
                if (Time.time > m_timeFinished + 0.8f)
                {
                    this.outer.SetNextStateToMain();
                }
            }
        }

        public static string GetDisplayBaseDamage()
        {
            return (m_damagePerHitPercent * 100f).ToString();
        }
        /// <summary>
        /// Builds the tooltip from the same multipliers that the damage code uses, so changes to
        /// m_damagePerHitPercent or m_finalHitDamageMult show up in the text.
        /// </summary>
        public static string GetSkillDescription()
        {
            return $"{MainPlugin.CreateKiCostDescription(BaseKiCost.ToString())}" +
                $"\nPower up and unleash a insanely fast barrage of strikes! " +
                $"\nDealing {MainPlugin.CreateDamageDescription((m_damagePerHitPercent * 100f).ToString())} for each one!" +
                $"\nFinishing it off with a powerful blow, Dealing {MainPlugin.CreateDamageDescription((m_damagePerHitPercent * m_finalHitDamageMult * 100f).ToString())}!";
        }

        /// <summary>
        /// Switches Update into the finishing phase. The captured time and aim direction drive the
        /// delayed final blow and the launch.
        /// </summary>
        private void OnNiagraPummelFinish()
        {
            m_shouldFinish = true;
            m_timeFinished = Time.time;
            m_endingDirection = GetAimRayDirection();

            if (m_loopingFX != null)
            {
                Destroy(m_loopingFX);
            }

            base.PlaySkillAnimationNetworked(m_endAnimName, 0f, 0);

        }

        /// <summary>
        /// Checks for any hurtbox from a different team within groundedRadius of the character's
        /// own position. Unlike the strike sphere, this one has no forward offset.
        /// </summary>
        private bool ShouldStopMoving()
        {
            Collider[] source = CollectEnemies(groundedRadius, transform.position, groundedMaxYDiff);
            source = source.Where(x => x.GetComponent<HurtBox>() != null).ToArray();
            return source.Where(x => x.GetComponent<HurtBox>().teamIndex != teamComponent.teamIndex).Count() > 0;
        }
        /// <summary>
        /// Performs one strike. It spawns a swing effect at a random roll around the flattened aim
        /// direction, parented to the character, then damages targets in the offset sphere. It
        /// returns true if anything was hit, which callers use for camera shake or sound.
        /// </summary>
        private bool ApplyDamage(float dmgMult = 1f, bool playSound = true)
        {
            bool hitSomething = false;
                        
            Vector3 aimDirection = GetAimRayDirection();
            aimDirection.y = 0;

            Quaternion rotation = Quaternion.LookRotation(aimDirection, Vector3.up) * Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
            MainPlugin.SpawnFX(BaseAssets.PrimaryAttackFX, transform.position, rotation, 2f).transform.SetParent(base.transform);

            Collider[] array = CollectEnemies(groundedRadius, transform.position + characterDirection.forward * groundedForwardOffset, groundedMaxYDiff);
           
            if (ColliderDamage(array, m_damagePerHitPercent * dmgMult, groundedCoef))
            {
                if(playSound) GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.hits_medium, 100U, false);
                hitSomething = true;
            }
            return hitSomething;
        }
        /// <summary>
        /// Returns the colliders on the precise entity layer that lie inside the sphere. The
        /// vertical filter always measures against the character's own position, even when the
        /// sphere center is offset forward.
        /// </summary>
        private Collider[] CollectEnemies(float radius, Vector3 position, float maxYDiff)
        {
            return Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask).Where(x => Mathf.Abs(x.ClosestPoint(transform.position).y - transform.position.y) <= maxYDiff).ToArray();
        }

        /// <summary>
        /// Deals one hit per HurtBoxGroup, so an enemy made of several colliders takes damage once
        /// per call. Colliders belonging to the caster's own health component and same-team
        /// hurtboxes are skipped. Damage equals damageStat times damageMulti, with crit rolled
        /// separately for each target.
        /// </summary>
        private bool ColliderDamage(Collider[] array, float damageMulti, float coeff)
        {
            IEnumerable<Collider> enumerable = array.Where(x => x.GetComponent<HurtBox>() != null);
            List<HurtBoxGroup> list = new List<HurtBoxGroup>();

            foreach (Collider collider in enumerable)
            {
                HurtBox hurtBox = collider.GetComponentInChildren<HurtBox>();
                if (!(hurtBox == null) && !(hurtBox.healthComponent == healthComponent))
                {
                    if (list.Where(x => x == hurtBox.hurtBoxGroup).Count() <= 0)
                    {
                        if (hurtBox.teamIndex != teamComponent.teamIndex)
                        {
                            list.Add(hurtBox.hurtBoxGroup);
                            DamageInfo damageInfo = new DamageInfo();
                            damageInfo.damage = damageStat * damageMulti;
                            damageInfo.attacker = base.gameObject;
                            damageInfo.procCoefficient = coeff;
                            damageInfo.position = hurtBox.transform.position;
                            damageInfo.crit = RollCrit();
                            GetNetworkHandler().ApplyDamageNetworked(damageInfo, hurtBox.healthComponent.gameObject);

                            Vector3 fxPoint = hurtBox.collider.ClosestPoint(transform.position);
                            MainPlugin.SpawnFX(BaseAssets.HitFX, fxPoint, Quaternion.identity);
                        }
                    }
                }
            }
            if (list == null)
            {
                return false;
            }
            return list.Count() > 0;
        }

        /// <summary>
        /// Undoes what OnEnter set up. The authority restores the idle animation, gravity and the
        /// armor bundle, while every client releases the hip lock and destroys any effect objects
        /// that still exist.
        /// </summary>
        public override void OnExit()
        {
            if (isAuthority)
            {
                this.PlaySkillAnimationNetworked("Idle", 0.15f, 0);
                base.RemoveGravityDisableCounter();
                BonusStatHandler bonusStatHandler = base.GetBonusStatHandler();
                string bonusStatBundleName = m_bsbName;
                bonusStatHandler.RemoveBonusStatBundle(ref bonusStatBundleName);
            }
            this.GetCharacterModelSwap().SetHipRotationVector(Vector3.zero);
            this.GetCharacterModelSwap().SetLockHipPosition(false);

            if (m_loopingFX != null)
            {
                Destroy(m_loopingFX);
            }
            if (m_handFX_right != null)
            {
                Destroy(m_handFX_right);
            }
            if (m_handFX_left != null)
            {
                Destroy(m_handFX_left);
            }
            base.OnExit();
        }

        /// <summary>
        /// Pain priority: only interrupts at Pain or above can end the barrage early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }
    }
}
