/*
 * Runs a two-phase, self-centred blast: a cloaked charge phase, then an expanding damage sphere
 * that always lasts 7 s. m_fasterMode chooses how long the charge phase is. On the authority,
 * Update drives a 0.1 s tick that damages enemies inside a sphere of radius m_currentScale; once
 * the explosion starts, each tick also drains Ki, then health. Update also widens the camera and
 * fires one-shot sounds and animations. The explosion-start flag, its camera shake and its effect
 * run on every instance, but radius growth and all damage happen only on the authority. Subclasses
 * change numbers and effects through the protected virtual getters.
 */
using NS_KingModUtilities;
using UnityEngine;
using EntityStates;
using RoR2;
using RoR2.Skills;
using System.Linq;
using System.Collections.Generic;
using static NS_Vegeta.VegetaPlugin;
using static NS_KingModUtilities.KingModSkillState;
using static NS_KingModUtilities.MainPlugin;
using static NS_KingModUtilities.BaseSounds;

namespace NS_Vegeta
{
    public class FinalExplosionSkill : CharacterModSkillState
    {
        public const float SkillBaseDamageMult = 25f;

        public const float SkillStartTime = 0.55f;

        /// <summary>
        /// Charge-phase length in normal mode; the total is always this plus 7 s, so the explosion
        /// phase is 7 s in either mode.
        /// </summary>
        public const float SkillExplosionStartTime = 10f;

        public const float SkillExplosionStartTimeFast = 3f;

        public float SkillCoeff = 1f;

        /// <summary>
        /// Radius of the damage sphere. Starting at 1 means enemies within 1 unit are hit even
        /// during the charge; it grows only after the explosion starts.
        /// </summary>
        private float m_currentScale = 1f;

        public const int BaseKiCost = 200;

        /// <summary>
        /// Fraction of max Ki drained per second; each 0.1 s tick takes 0.4 × 0.1 = 4%, for example
        /// 20 Ki out of 500.
        /// </summary>
        public const float DrainValuePercentPerSecond = 0.4f;

        /// <summary>
        /// When false, DamageSelf adds NonLethal to the health drain.
        /// </summary>
        protected bool m_isLethal = true;

        /// <summary>
        /// Must be set before OnEnter runs, because OnEnter reads the explosion start time for the
        /// cloak and the effect lifetime.
        /// </summary>
        protected bool m_fasterMode = false;

        protected virtual float GetCalculatedDrainCost()
        {
            return FinalExplosionSkill.DrainValuePercentPerSecond * GetKiHandler().GetMaxKi();
        }

        protected virtual float GetScaleGrowthPerSecond()
        {
            return FinalExplosionSkill.ScaleGrowthPerSecond;
        }

        protected virtual GameObject GetFinalExplosionChargeFX()
        {
            return VegetaAssets.FinalExplosionChargeFX;
        }

        protected virtual GameObject GetFinalExplosionExplosionFX()
        {
            return VegetaAssets.FinalExplosionExplodeFX;
        }

        protected virtual float GetSkillBaseDamageMult()
        {
            return FinalExplosionSkill.SkillBaseDamageMult;
        }

        protected virtual float GetCameraPositionGrowthScale()
        {
            return FinalExplosionSkill.CameraPositionGrowthScale;
        }

        /// <summary>
        /// Gives 17 s in normal mode and 10 s in faster mode.
        /// </summary>
        private float GetTotalSkillDuration()
        {
            return GetExplosionStartTime() + 7f;
        }

        private float GetExplosionDuration()
        {
            return GetTotalSkillDuration() - GetExplosionStartTime();
        }

        private float GetExplosionStartTime()
        {
            return m_fasterMode ? FinalExplosionSkill.SkillExplosionStartTimeFast : FinalExplosionSkill.SkillExplosionStartTime;
        }

        public static string SkillName = "Final Explosion";

        public static string GetSkillDescription()
        {
            return string.Format(MainPlugin.CreateKiCostDescription(BaseKiCost.ToString()) + "\n" +
                "Release a massively expanding explosion, Dealing " + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage()) + " and\ndraining " + MainPlugin.ColorText((DrainValuePercentPerSecond * 100f).ToString("n0") + "% of Max Ki", "#03bcff") + " per second!\n" +
                MainPlugin.ColorText("Once Ki reaches 0, Health is drained instead, Can be fatal...", "#FF0000")
                );
        }

        public static string GetDisplayBaseDamage()
        {
            return (SkillBaseDamageMult * 100f).ToString();
        }

        //charge fx
        private GameObject m_currentChargeFX;
        private GameObject m_currentExplosionFX;

        //variables for logic
        private float m_hitTimer = 0;

        private const float ScaleGrowthPerSecond = 8.3f;

        private const float HitTimerMax = 0.1f;

        private bool m_explosionStarted = false;
        private bool m_skillStarted = false;
        private bool m_screamStarted = false;
        private bool m_healthDraining = false;

        private float m_calculatedDamage = 0f;

        private const float CameraPositionGrowthScale = 1.15f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Set on every instance, and released on every instance in OnExit, unlike the
            // authority-only gravity counter.
            m_characterModelSwap.SetLockHipPosition(true, new Vector3(0, 1.1f, 0));

            if (isAuthority)
            {
                m_canBeStunned = false;

                //animation
                PlaySkillAnimationNetworked("FinalExplosion_Skill_0", 0.1f);

                AddGravityDisableCounter();

                // The cloak covers only the charge phase: 10 s, or 3 s in faster mode.
                this.GetNetworkHandler().ApplyBuffNetworked(base.characterBody.gameObject, BuffIndex.Cloak, GetExplosionStartTime());

                // Fixed at entry, so later changes to damageStat during the skill have no effect.
                m_calculatedDamage = damageStat * GetSkillBaseDamageMult();

                base.GetNetworkHandler().PlaySoundNetworked(gameObject, prepare_move_1, 100);

                // The speech is skipped in faster mode, where the charge phase is only 3 s.
                if (!m_fasterMode)
                {
                    base.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_finalexplosion_speech, 100, true);
                }
            }

            //special effects
            m_currentChargeFX = SpawnFX(GetFinalExplosionChargeFX(), transform.position + new Vector3(0f, 0.33f, 0f), Quaternion.identity, GetTotalSkillDuration() + 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority)
            {
                characterMotor.velocity = Vector3.zero;
                // rootMotion is zeroed too, so the animation cannot move the body.
                characterMotor.rootMotion = Vector3.zero;

                if (fixedAge >= GetTotalSkillDuration())
                {
                    outer.SetNextStateToMain();
                    return;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (isAuthority)
            {
                //camera growing
                SetCameraPosition(GetOriginalCameraPosition() * (0.2f + GetCameraPositionGrowthScale() * (m_explosionStarted ? (fixedAge - GetExplosionStartTime() + 2.5f) : 1f)));

                //hit timer
                if (m_hitTimer <= 0)
                {
                    //logic start!
                    Collider[] array = CollectEnemies(m_currentScale, transform.position);

                    if (array.Length != 0)
                    {
                        // Each tick deals a tenth of m_calculatedDamage, so about the full
                        // multiplier per second; with damageStat 12 that is 12 × 25 × 0.1 = 30 per
                        // tick.
                        ColliderDamage(array, m_calculatedDamage * HitTimerMax, SkillCoeff);
                    }

                    if (fixedAge > GetExplosionStartTime())
                    {
                        if (m_healthDraining)
                        {
                            //health draining :D
                            GetKiHandler().SetCurrentKi(0f);

                            DamageSelf();
                        }
                        else
                        {
                            GetKiHandler().AddCurrentKi(-(GetCalculatedDrainCost() * HitTimerMax));

                            // This is checked after the subtraction, so the tick that empties Ki
                            // drains only Ki; health loss starts on the next tick.
                            if (GetKiHandler().GetCurrentKi() <= 0f)
                            {
                                m_healthDraining = true;
                            }
                        }
                    }

                    // The leftover negative time is not carried over, so ticks are at least 0.1 s
                    // apart and can be longer at low frame rates.
                    m_hitTimer = HitTimerMax;
                }
                else
                {
                    m_hitTimer -= Time.deltaTime;
                }

                // One-shot at 0.55 s; the shake lasts exactly the charge phase.
                if (fixedAge > SkillStartTime && !m_skillStarted)
                {
                    m_skillStarted = true;

                    CreateCameraShake(transform.position, GetExplosionStartTime(), 100f, 0.15f, 180f, 0);

                    base.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_finalexplosion_charge, 100);
                }

                // Fires at 8.7 s in normal mode and 1.7 s in faster mode, switching to the second
                // animation before the blast.
                if (!m_screamStarted && fixedAge > GetExplosionStartTime() - 1.3f)
                {
                    m_screamStarted = true;

                    base.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_finalexplosion_scream, 100, true);

                    PlaySkillAnimationNetworked("FinalExplosion_Skill_1", 0.1f);
                }
            }

            if (fixedAge > GetExplosionStartTime())
            {
                if (isAuthority)
                {
                    // Growth is frame-rate independent; 2 s after the start the radius is 1 + 8.3
                    // × 2 = 17.6.
                    m_currentScale += Time.deltaTime * GetScaleGrowthPerSecond();
                }

                // Runs on every instance, so each one shakes its own camera and spawns the
                // explosion effect locally; only the sound is sent from the authority.
                if (!m_explosionStarted)
                {
                    m_explosionStarted = true;

                    if (isAuthority)
                    {
                        base.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_finalexplosion_explode, 100);
                    }

                    CreateCameraShake(transform.position, GetExplosionDuration(), 400f, 1f, 180f, 0);

                    m_currentExplosionFX = SpawnFX(GetFinalExplosionExplosionFX(), transform.position + new Vector3(0f, 0.33f, 0f), Quaternion.identity, GetExplosionDuration() + 1f);
                }
            }
        }

        public override void OnExit()
        {
            m_characterModelSwap.SetLockHipPosition(false);

            if (isAuthority)
            {
                PlaySkillAnimationNetworked("Idle", 0.1f);
                m_characterModelSwap.SetChestTargetLookAt(Vector3.zero);

                RemoveGravityDisableCounter();

                ResetCameraPosition();
            }

            // Both effects are destroyed here, whether the state ran its full length or was
            // interrupted.
            EntityState.Destroy(m_currentChargeFX);
            m_currentChargeFX = null;

            EntityState.Destroy(m_currentExplosionFX);
            m_currentExplosionFX = null;

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }

        Collider[] CollectEnemies(float radius, Vector3 position)
        {
            // Returns every collider on the entityPrecise layer within the radius; ColliderDamage
            // does the filtering.
            return Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
        }

        bool ColliderDamage(Collider[] array, float damage, float coeff)
        {
            IEnumerable<Collider> arrayEnumerable = array.Where(x => x.GetComponent<HurtBox>() != null);
            List<HurtBoxGroup> hitBoxes = new List<HurtBoxGroup>();

            foreach (Collider collider in arrayEnumerable)
            {
                HurtBox victim = collider.GetComponentInChildren<HurtBox>();

                // Skips the caster, allies and any HurtBoxGroup already hit in this call, so a
                // body with several hurtboxes inside the sphere takes damage once per tick.
                if (victim == null ||
                    victim.healthComponent == this.healthComponent ||
                    hitBoxes.Where(x => x == victim.hurtBoxGroup).Count() > 0 ||
                    victim.teamIndex == teamComponent.teamIndex)
                    continue;

                hitBoxes.Add(victim.hurtBoxGroup);

                DamageInfo damageInfo = new DamageInfo();
                damageInfo.damage = damage;
                damageInfo.attacker = gameObject;
                damageInfo.procCoefficient = coeff;
                damageInfo.position = victim.transform.position;
                // The crit is rolled separately for each victim.
                damageInfo.crit = RollCrit();

                this.GetNetworkHandler().ApplyDamageNetworked(damageInfo, victim.healthComponent.gameObject);

                //hit effect!
                Vector3 effectTargetPosition;
                // The hit effect goes on the victim's surface at the point closest to the caster.
                effectTargetPosition = victim.collider.ClosestPoint(transform.position);

                SpawnFX(BaseAssets.HitFX, effectTargetPosition, Quaternion.identity, 1f);
            }

            if (hitBoxes == null) return false;

            return hitBoxes.Count() > 0;
        }

        private void DamageSelf()
        {
            DamageInfo damageInfo = new DamageInfo();
            // BypassArmor keeps armor from reducing the drain.
            damageInfo.damageType = DamageType.BypassArmor;

            if (!m_isLethal)
            {
                damageInfo.damageType |= DamageType.NonLethal;
            }

            // Health lost per tick equals the Ki drain per tick, which is based on max Ki: with
            // 500 max Ki that is 20 health.
            damageInfo.damage = GetCalculatedDrainCost() * HitTimerMax;
            damageInfo.attacker = null;
            // No attacker and a zero proc coefficient, so the drain triggers no on-hit effects.
            damageInfo.procCoefficient = 0;
            damageInfo.position = transform.position;
            damageInfo.crit = false;

            this.GetNetworkHandler().ApplyDamageNetworked(damageInfo, healthComponent.gameObject);
        }
    }
}
