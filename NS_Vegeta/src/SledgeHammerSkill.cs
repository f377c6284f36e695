/*
 * Runs a two-part melee attack whose timing is all driven from Update on the authority. Part one
 * plays the first animation, moves toward a tracked target and, a third of the way through the
 * clip, damages enemies in front with upward force; ColliderDamage records every hurt box it hits
 * in a shared list. Once a delay scaled by attack speed has passed, holding the secondary button
 * starts part two. Part two teleports above the first recorded target that is still alive, keeps
 * the character pinned there, and strikes again with downward force. The state ends late in part
 * one's clip if no part-two target was chosen, or late in part two's clip once its hit has landed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;

namespace NS_Vegeta
{
    public class SledgehammerSkill : CharacterModSkillState
    {

        /// <summary>
        /// ColliderDamage adds every hurt box it damages here. Update picks the first one still
        /// alive as the part-two target.
        /// </summary>
        List<HurtBox> m_possibleHitTargets = new List<HurtBox>();
        /// <summary>
        /// Height above the target at which the character is held during part two.
        /// </summary>
        private Vector3 m_offsetPositionForP2 = Vector3.zero;
        /// <summary>
        /// Length of the current clip. It is reloaded when part two starts, so hit and exit timings
        /// use whichever part is playing.
        /// </summary>
        float m_currentAnimationTime;

        public const string SkillName = "Rising Sledgehammer";

        //ANIMATION 1-------------
        const string m_animationStateNameP1 = "Sledgehammer_Skill_0";
        /// <summary>
        /// Clip name passed to GetAnimationTime to read the length. It is separate from the state
        /// name that gets played.
        /// </summary>
        const string m_animationNameP1 = "VGT_BAS_BONE|VGT_BAS_BONE|VGT_ATC_011|VGT_ATC_011_Layer0";
        //ANIMATION 2-------------
        const string m_animationStateNameP2 = "Sledgehammer_Skill_1";
        const string m_animationNameP2 = "SledgehammerAnim";

        TargetTracker m_targetTracker;
        
        const float m_SkillDamageMult_P1 = 4f;
        const float m_SkillDamageMult_P2 = 11f;
        private const float m_hitRadius = 3.5f;
        
        private const float groundedForwardOffset = 1f;
        private const float groundedMaxYDiff = 3f;
        private const float groundedCoef = 1f;
        public const float BaseKiCost = 30f;


        /// <summary>
        /// The hit lands once elapsed time passes this fraction of the clip length. With a 1.2 s
        /// clip, part one hits about 0.4 s after entry.
        /// </summary>
        private const float m_hitTimePercentP1 = 0.33f;
        private const float m_hitTimePercentP2 = 0.31f;


        bool m_p1HitDone = false;




        bool m_p2Started;
        bool m_p2HitDone = false;
        HurtBox m_hitTarget;
        private float m_p1HitTime;
        private float m_p2StartTime;
        /// <summary>
        /// Wait after the first hit before part two can start, divided by attack speed. At attack
        /// speed 2 it is 0.2 s.
        /// </summary>
        const float m_timeDelayForP2 = 0.4f;
        bool m_hadTarget;

        public static string GetSkillDescription()
        {
            return $"{MainPlugin.CreateKiCostDescription(SledgehammerSkill.BaseKiCost.ToString())}\nStrike and launch enemies upwards, dealing {MainPlugin.CreateDamageDescription(GetDisplayBaseDamageP1())}!\n" +
                    $"Holding the button follows-up with an additional downward strike, knocking-down enemies and dealing {MainPlugin.CreateDamageDescription(GetDisplayBaseDamageP2())}!\n";
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The animation speed and attack-speed cap are set on every client that runs this
            // state, not only on the authority.
            m_animationSpeedMulti = 0.75f;
            this.m_skillAttackSpeedCap = 3f;
            #region authority
            if (isAuthority)
            {
                m_targetTracker = GetComponent<TargetTracker>();
                this.m_skillAttackSpeedCap = 3f;
                // Gravity stays disabled for the whole state. OnExit removes the counter on the
                // authority.
                base.AddGravityDisableCounter();
                // Read before the animation plays. Update times the first hit and the no-target
                // exit from this value.
                this.m_currentAnimationTime = base.GetAnimationTime(m_animationNameP1);
                base.PlaySkillAnimationNetworked(m_animationStateNameP1, 0.1f, 0);
                GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.primary_swing_0, 100, false);
                GetNetworkHandler().PlaySoundNetworked(base.gameObject, VegetaSounds.vgt_primary_swing_voices_1, 80, voiceSound: true);
                base.TryMoveTowardsTarget(m_targetTracker);
                StartAimMode(this.m_currentAnimationTime, true);
            }
            #endregion
            // Locks the hip 0.75 units up on every client. OnExit unlocks it.
            this.m_characterModelSwap.SetLockHipPosition(true, new Vector3(0f, 0.75f, 0f));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void Update()
        {
            base.Update();
            if (!this.isAuthority)
            {
                return;
            }
            if (!m_p1HitDone)
            {
                // fixedAge counts from entry, so part one's hit time is a fixed fraction of the
                // first clip.
                if (fixedAge > m_currentAnimationTime * m_hitTimePercentP1)
                {
                    m_p1HitDone = true;
                    // Collisions are turned off from the first hit onward. OnExit turns them back
                    // on for every client.
                    EnableCollisions(false);
                    ApplyDamageP1(SledgehammerSkill.m_SkillDamageMult_P1);
                    SpawnSwingFX(270);
                    m_p1HitTime = fixedAge;
                }
            }
            else if (fixedAge > m_p1HitTime + m_timeDelayForP2 * (1f/characterBody.attackSpeed))
            {
                // This is reached only after the delay since the first hit. Holding the button on
                // any later frame starts part two, and the check is not repeated after that.
                if (!m_p2Started)
                {
                    if (inputBank.skill2.down)
                    {
                        m_p2Started = true;
                        m_p2StartTime = fixedAge;

                        // The first living target in hit order wins and dead ones are skipped. If
                        // none is alive, m_hitTarget stays null and the state ends as if nothing
                        // had been hit.
                        foreach (HurtBox hurtBox in m_possibleHitTargets)
                        {
                            if (hurtBox.healthComponent.alive)
                            {
                                m_hitTarget = hurtBox;
                                break;
                            }
                        }
                        if(m_hitTarget != null)
                        {
                            // Hover height is the fourth root of the target's volume, so a volume
                            // of 16 gives 2 units above it.
                            float offset = Mathf.Pow(m_hitTarget.volume, 0.25f);
                            m_offsetPositionForP2 = new Vector3(0f, offset, 0f);
                            DoTeleport(Vector3.zero, m_hitTarget.transform.position + m_offsetPositionForP2);
                            // Calls the model swap method by name after 0.1 s.
                            m_characterModelSwap.Invoke("RemoveHideBodyCounter", 0.1f);

                            // Switching to the second clip's length here makes the part-two hit
                            // and exit timings relative to that clip.
                            this.m_currentAnimationTime = base.GetAnimationTime(m_animationNameP2);
                            base.PlaySkillAnimationNetworked(m_animationStateNameP2, 0.1f, 0);
                            GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.primary_swing_2, 100, false);
                            GetNetworkHandler().PlaySoundNetworked(base.gameObject, VegetaSounds.vgt_primary_swing_voices_2, 100, voiceSound: true);
                            StartAimMode(this.m_currentAnimationTime, true);
                            m_hadTarget = true;
                        }
                        
                    }
                }
                else
                {
                    if (m_hitTarget != null)
                    {
                        if (!m_p2HitDone)
                        {
                            // The character is re-pinned above the target every frame until the
                            // hit, so it follows a moving target.
                            characterMotor.Motor.SetPosition(m_hitTarget.transform.position + m_offsetPositionForP2);
                        }
                        // Timed from m_p2StartTime rather than from entry, at 31% of the second
                        // clip.
                        if (fixedAge - m_p2StartTime > m_currentAnimationTime * m_hitTimePercentP2 && !m_p2HitDone)
                        {
                            m_p2HitDone = true;
                            this.ApplyDamageP2(m_hitTarget, SledgehammerSkill.m_SkillDamageMult_P2);
                            SpawnSwingFX(90);
                        }
                    }
                }
            }

            if (m_p1HitDone)
            {
                bool outState = false;
                if (m_hitTarget == null)
                {//IF WE NEVER FOUND ANY TARGET
                    // With no part-two target, the state ends at 90% of the clip length measured
                    // from entry, which is still the part-one length. This also covers a button
                    // never held.
                    if (fixedAge > m_currentAnimationTime * 0.9f)
                    {
                        outState = true;
                    }
                }
                else
                {
                    // With a target, the state ends only after part two's hit and 95% of the
                    // second clip since part two started.
                    if (m_p2Started && m_p2HitDone && fixedAge - m_p2StartTime > m_currentAnimationTime * 0.95f)
                    {
                        outState = true;
                    }
                }
                if (outState)
                {
                    this.outer.SetNextStateToMain();
                }
            }
            
        }

        public static string GetDisplayBaseDamageP1()
        {
            return ((SledgehammerSkill.m_SkillDamageMult_P1 * 100f)).ToString();
        }

        public static string GetDisplayBaseDamageP2()
        {
            return ((SledgehammerSkill.m_SkillDamageMult_P2 * 100f)).ToString();
        }

        void ApplyDamageP1(float dmgMult)
        {
            // Gathers enemies in a 3.5 radius sphere centred one unit in front of the character,
            // within 3 units of height.
            Collider[] array = 
                CollectEnemies(SledgehammerSkill.m_hitRadius, transform.position + 
                base.characterDirection.forward * groundedForwardOffset, groundedMaxYDiff);
            // On any hit, plays the impact sound and stops the character's motion.
            if (ColliderDamage(array, dmgMult, groundedCoef, 1f))
            {
                GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.hits_medium, 100, false);
                characterMotor.velocity = Vector3.zero;
            }
        }

        void ApplyDamageP2(HurtBox hurtBoxToDamage,float dmgMult)
        {
            Collider[] array = 
                CollectEnemies(SledgehammerSkill.m_hitRadius, transform.position + 
                base.characterDirection.forward * groundedForwardOffset, groundedMaxYDiff);
 
           
            // Appends the chosen target's collider so it is included even when outside the sphere.
            // ColliderDamage damages each hurt box group only once.
            Collider[] array2 = new Collider[1 + array.Length];
            array.CopyTo(array2, 0);
            array2[array2.Length - 1] = hurtBoxToDamage.GetComponent<Collider>();
            // Passing -2.5 turns the force downward at 2.5 times part one's strength.
            if (ColliderDamage(array2, dmgMult, groundedCoef, -2.5f))
            {
                GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.hits_large, 100, false);
                MainPlugin.CreateCameraShake(transform.position, 0.5f, 100f, 1f, 180f, 0f, true);
                characterMotor.velocity = Vector3.zero;
            }
        }


        private Collider[] CollectEnemies(float radius, Vector3 position, float maxYDiff)
        {
            // Uses the precise entity layer. The height filter compares each collider's closest
            // point with the character's own height, not the sphere centre.
            Collider[] array = Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
            return array.Where(x => 
            Mathf.Abs(x.ClosestPoint(base.transform.position).y - transform.position.y) <= maxYDiff).ToArray();
        }

        private bool ColliderDamage(Collider[] array, float damageMulti, float coeff, float yAxisMult)
        {
            // Only colliders that carry a HurtBox pass this filter.
            IEnumerable<Collider> enumerable = array.Where((Collider x) => x.GetComponent<HurtBox>() != null);
            List<HurtBoxGroup> list = new List<HurtBoxGroup>();
            foreach (Collider collider in enumerable)
            {
                HurtBox hurtBox = collider.GetComponentInChildren<HurtBox>();
                // Skips the caster's own body, hurt boxes on the caster's team, and any hurt box
                // group already damaged in this call, so a body with several hurt boxes is hit
                // once.
                if (!(hurtBox == null) && !(hurtBox.healthComponent == base.healthComponent) && list.Where((HurtBoxGroup x) => x == hurtBox.hurtBoxGroup).Count() <= 0 && hurtBox.teamIndex != base.teamComponent.teamIndex)
                {
                    list.Add(hurtBox.hurtBoxGroup);
                    DamageInfo damageInfo = new DamageInfo();
                    damageInfo.damage = damageStat * damageMulti;
                    damageInfo.attacker = base.gameObject;
                    damageInfo.procCoefficient = coeff;
                    damageInfo.position = hurtBox.transform.position;
                    damageInfo.crit = RollCrit();
                    damageInfo.damageType = DamageType.Stun1s;
                    // Force is 2800 times yAxisMult, times the target mass over 100. A mass of 200
                    // gives 5600 upward in part one or -14000 in part two, and champion bodies get
                    // none.
                    float force = 2800f;
                    force *= yAxisMult;
                    float mass = hurtBox.healthComponent.GetComponent<Rigidbody>().mass;
                    force *= mass / 100f;
                    if (hurtBox.healthComponent.body.isChampion)
                    {
                        force = 0f;
                    }
                    damageInfo.force = new Vector3(0f, 1f, 0f) * force;
                    GetNetworkHandler().ApplyDamageNetworked(damageInfo, hurtBox.healthComponent.gameObject);
                    // Part two's call adds to this list again, but by then Update has already
                    // chosen the target.
                    m_possibleHitTargets.Add(hurtBox);
                    Vector3 effectPosition = hurtBox.collider.ClosestPoint(transform.position);
                    MainPlugin.SpawnFX(BaseAssets.HitFX, effectPosition, Quaternion.identity, 1);
                }
            }
            if (list == null)
            {
                return false;
            }
            // Returns true when at least one hurt box group was damaged.
            return list.Count() > 0;
        }

        /// <summary>
        /// rotVal rolls the effect about its forward axis: 270 for the rising swing and 90 for the
        /// downward one.
        /// </summary>
        private void SpawnSwingFX(int rotVal)
        {
            Vector3 forward = GetAimRayDirection();
            forward.y = 0f;
            Quaternion rotation = Quaternion.LookRotation(forward, Vector3.up) * Quaternion.Euler(0f, 0f, rotVal);
            GetNetworkHandler().SpawnFXNetworked(BaseAssets.PrimaryAttackFX, transform.position, rotation, 2f);
            MainPlugin.SpawnFX(BaseAssets.PrimaryAttackFX, transform.position, rotation, 2).transform.SetParent(base.transform);
        }

        public override void OnExit()
        {
            // The animation and gravity counter are restored only on the authority, the same place
            // where OnEnter set them. Collisions and the hip lock are reset on every client before
            // base.OnExit runs.
            if (isAuthority)
            {
                base.PlaySkillAnimationNetworked("Idle", 0.1f, 0);
                base.RemoveGravityDisableCounter();
            }
            base.EnableCollisions(true);
            this.m_characterModelSwap.SetLockHipPosition(false);
            base.OnExit();
        }

        void TryGiveKi()
        {
            bool giveKi = false;
            if(m_hitTarget != null)
            {
                if (!m_hitTarget.healthComponent.alive)
                {
                    giveKi = true;
                }
            }
            else
            {
                if (m_hadTarget)
                {
                    giveKi = true;
                }
            }
            if(giveKi)GetKiHandler().AddCurrentKi(BaseKiCost);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // An interrupt of any priority can end this state.
            return InterruptPriority.Any;
        }
    }
}
