/*
 * Builds a long-charge beam on top of BaseBeamChargeSkillState. InitSkillValues fills the
 * inherited charge and fire settings, and this state adds extras around them. On entry the
 * authority makes the skill unstunnable, shakes the camera for the minimum charge time and cloaks
 * for the charge plus beam time. Update plays a second voice line once, at 2.15 s.
 */
using EntityStates;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
using static NS_Vegeta.VegetaPlugin;
using static NS_KingModUtilities.KingModSkillState;
using static NS_KingModUtilities.MainPlugin;

namespace NS_Vegeta
{
    public class FinalFlashSkill : BaseBeamChargeSkillState
    {
        public const string SkillName = "Final Flash";

        /// <summary>
        /// A static float, unlike the const Ki costs in the other skills; the tooltip formats it
        /// with n0.
        /// </summary>
        public static float BaseKiCost = 120f;

        public const float skillBaseDamageMult = 30f;

        /// <summary>
        /// Protected so a subclass can turn the start voice off before OnEnter runs.
        /// </summary>
        protected bool m_sayStartVoice = true;

        private bool m_hasSaidFiringVoice = false;

        protected override void InitSkillValues()
        {
            //beam charging
            m_beamChargeValues.chargeAnimationStateName = "FinalFlash_Skill_0";
            m_beamChargeValues.chargeAnimationStateLayer = 0;
            // Also sets the camera shake length and part of the cloak length in OnEnter.
            m_beamChargeValues.beamMinChargeTime = 2.75f;
            m_beamChargeValues.addBSB = false;
            m_beamChargeValues.beamChargeSoundEventID = VegetaSounds.vgt_finalflash_charge;
            m_beamChargeValues.chargeFX = VegetaAssets.FinalFlashChargeFX;
            m_beamChargeValues.chargeEffectLocation = EChargeEffectLocation.Hands;
            // Both drain values are zero, so charging costs no Ki per second.
            m_beamChargeValues.baseKiDrainPerSecond = 0;
            m_beamChargeValues.addKiDrainPerSecond = 0;
            m_beamChargeValues.canMoveDuringCharge = false;
            // Together with canMoveDuringCharge false, this holds the character in place while
            // charging.
            m_beamChargeValues.freezePositionDuringCharge = true;
            m_beamChargeValues.increaseChargeMultFromCharging = false;

            //beam firing
            m_beamFireValuesToSend.beamDuration = 3f;
            m_beamFireValuesToSend.beamBaseRange = 200;
            m_beamFireValuesToSend.beamBaseRadius = 2.33f;
            // Shown in the tooltip as 3000 per second of beam.
            m_beamFireValuesToSend.beamBaseDamageMult = skillBaseDamageMult;
            m_beamFireValuesToSend.fireAnimationStateName = "FinalFlash_Skill_1";
            m_beamFireValuesToSend.beamFX = VegetaAssets.FinalFlashFX;
            m_beamFireValuesToSend.fireBeamLocation = EFireBeamLocation.Hands;
            m_beamFireValuesToSend.beamFireSoundID = VegetaSounds.vgt_finalflash_fire;
            m_beamFireValuesToSend.scaleBeamVisuals = false;
        }

        protected override bool ChildCanFireBeam()
        {
            return true;
        }

        public static string GetSkillDescription()
        {
            return string.Format(MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0")) + "\n" +
                                "Charge up and unleash a devastating Final Flash, Dealing " + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage()) + " per second whilst the blast is active!"
            );
        }

        public static string GetDisplayBaseDamage()
        {
            return (skillBaseDamageMult * 100f).ToString();
        }

        public static string GetDisplayMaxDamage()
        {
            return (skillBaseDamageMult * 100f).ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                m_canBeStunned = false;

                CreateCameraShake(transform.position, m_beamChargeValues.beamMinChargeTime, 200f, 0.25f, 180f, 0);

                // The cloak length is computed from the values InitSkillValues set, so those must
                // be filled before this runs.
                this.GetNetworkHandler().ApplyBuffNetworked(base.characterBody.gameObject, BuffIndex.Cloak, m_beamChargeValues.beamMinChargeTime + m_beamFireValuesToSend.beamDuration);

                if (m_sayStartVoice)
                {
                    this.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_final_flash_voices_start, 50, true);
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // 2.15 s is before the 2.75 s minimum charge ends; the flag makes it a one-shot line.
            if (isAuthority && !m_hasSaidFiringVoice && fixedAge > 2.15f)
            {
                this.GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_final_flash_voices, 100, true);
                m_hasSaidFiringVoice = true;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Vehicle priority keeps lower-priority states from cutting the beam short.
            return InterruptPriority.Vehicle;
        }
    }
}
