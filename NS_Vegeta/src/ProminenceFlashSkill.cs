/*
 * Defines a stronger variant of the Final Flash beam. It reuses the parent state's charge-and-fire
 * flow and only overrides the values the base class reads. InitSkillValues calls the base version
 * first and then overwrites the charge animation, the minimum charge time of 1.25 seconds, the
 * effects, and the fire values: a 2-second beam, radius 2.1, damage multiplier 40, fired from the
 * abdomen. The static text helpers feed the skill description.
 */
using EntityStates;
using NS_KingModUtilities;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
namespace NS_Vegeta
{
    public class ProminenceFlashSkill : FinalFlashSkill
    {
        public const string SkillName = "Prominence Flash";

        public const float skillBaseDamageMult = 40f;

        public static float BaseKiCost = 200;

        protected override void InitSkillValues()
        {
            base.InitSkillValues();
            this.m_beamChargeValues.chargeAnimationStateName = "ProminenceFlash_Skill_0";
            m_beamChargeValues.beamMinChargeTime = 1.25f;
            m_beamChargeValues.beamChargeVoiceSoundEventID = VegetaSounds.vgt_prominenceflash_charge_voice;
            this.m_beamChargeValues.chargeFX = VegetaAssets.ProminenceFlashChargeFX;
            m_beamFireValuesToSend.beamDuration = 2f;
            m_beamFireValuesToSend.beamBaseRadius = 2.1f;

            m_beamFireValuesToSend.beamBaseDamageMult = ProminenceFlashSkill.skillBaseDamageMult;
            m_beamFireValuesToSend.fireAnimationStateName = "FinalFlash_Skill_1";
            m_beamFireValuesToSend.beamFX = VegetaAssets.ProminenceFlashFX;
            m_beamFireValuesToSend.fireBeamLocation = EFireBeamLocation.Abdomen;
            m_beamFireValuesToSend.beamFireSoundID = BaseSounds.kamehameha_fire;
            m_beamFireValuesToSend.beamFireVoiceSoundID = VegetaSounds.vgt_prominenceflash_fire_voice;
        }

        /// <summary>
        /// Adds no extra condition of its own: whether the beam can fire is left to the base class
        /// logic.
        /// </summary>
        protected override bool ChildCanFireBeam()
        {
            return true;
        }

        public static string GetSkillDescription()
        {
            return MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0")) + 
                "\nCharge up and unleash a devastating God-level Prominence Flash, Dealing " + $"{MainPlugin.CreateDamageDescription(GetDisplayBaseDamage())}" + " per second whilst the blast is active!";
        }

        /// <summary>
        /// Fixed value shown in the description. It matches skillBaseDamageMult of 40 times 100,
        /// but it is not computed from it, so changing the multiplier needs this literal updated
        /// too.
        /// </summary>
        public static string GetDisplayBaseDamage()
        {
            return 4000f.ToString();
        }

        public static string GetDisplayMaxDamage()
        {
            return 4000f.ToString();
        }

        /// <summary>
        /// Both flags must be set before base.OnEnter so that the base state reads the new values:
        /// the charge cannot be stunned, and the base start voice is suppressed.
        /// </summary>
        public override void OnEnter()
        {
            m_canBeStunned = false;
            m_sayStartVoice = false;
            base.OnEnter();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Vehicle priority: only interrupts at that priority or above can cancel the charge or the
        /// beam.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }
    }
}
