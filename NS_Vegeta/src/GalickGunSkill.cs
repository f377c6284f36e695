/*
 * Sets up a charged forward beam on the shared beam-charge base state. InitSkillValues fills in
 * the charge and fire values, and ChildCanFireBeam allows firing once the special skill button is
 * released. Unlike the upward beam skill, it forces no fire direction and does not lock movement
 * or aim. It sets an added range per charge, along with radius and damage growth. While the skill
 * runs, Update turns the chest target 90 degrees from the aim, the same yaw set as
 * fireChestRotationOffset for the fire pose.
 */
using EntityStates;
using KinematicCharacterController;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;

namespace NS_Vegeta
{
    public class GalickGunSkill : BaseBeamChargeSkillState
    {
        public const string SkillName = "Galick Gun";

        /// <summary>
        /// Base damage multiplier. GetDisplayBaseDamage shows it as "1500".
        /// </summary>
        public const float skillBaseDamageMult = 15f;
        /// <summary>
        /// Damage added for charging. GetDisplayDamagePerCharge shows it as "800".
        /// </summary>
        public const float skillDamageChargeAddMult = 8f;
        public const float BaseKiCost = 40f;


        

        protected override void InitSkillValues()
        {
            m_beamChargeValues.chargeAnimationStateName = "GalickGun_Skill_0";
            m_beamChargeValues.beamMinChargeTime = 1.5f;
            m_beamChargeValues.addBSB = true;
            m_beamChargeValues.bsb_baseArmorAdd = 35f;
            m_beamChargeValues.bsb_multMovementSpeed = 0.5f;
            m_beamChargeValues.beamChargeSoundEventID = BaseSounds.kamehameha_charge;
            m_beamChargeValues.beamChargeVoiceSoundEventID = VegetaSounds.vgt_galickgun_voices;
            // This effect is handed to the base state to manage, unlike the upward beam, which
            // spawns its own effects.
            m_beamChargeValues.chargeFX = VegetaAssets.GalickGunChargeFX;
            // The drain starts at 15 Ki per second and increases by 30 per second of charging.
            m_beamChargeValues.baseKiDrainPerSecond = 15f;
            m_beamChargeValues.addKiDrainPerSecond = 30f;

            m_beamFireValuesToSend.beamDuration = 2f;
            m_beamFireValuesToSend.beamBaseRange = 75f;
            // Range grows with charge here. The upward beam sets no range growth.
            m_beamFireValuesToSend.beamRangePerCharge = 20f;
            m_beamFireValuesToSend.beamBaseRadius = 1.4f;
            m_beamFireValuesToSend.beamRadiusChargeAdd = 0.33f;
            m_beamFireValuesToSend.beamBaseDamageMult = GalickGunSkill.skillBaseDamageMult;
            m_beamFireValuesToSend.beamDamageChargeAddMult = GalickGunSkill.skillDamageChargeAddMult;
            m_beamFireValuesToSend.beamCoeff = 1f;
            m_beamFireValuesToSend.beamFX = VegetaAssets.GalickGunFX;
            m_beamFireValuesToSend.beamFireSoundID = VegetaSounds.vgt_galickgun_fire;
            m_beamFireValuesToSend.beamFireVoiceSoundID = VegetaSounds.vgt_long_yell;
            m_beamFireValuesToSend.fireAnimationStateName = "GalickGun_Skill_1";
            // Turns the chest 90 degrees about the vertical axis for the fire pose, the same turn
            // Update applies to the chest target.
            m_beamFireValuesToSend.fireChestRotationOffset = new Vector3(0, 90, 0);
        }

        protected override bool ChildCanFireBeam()
        {
            // The base state may fire only while the fourth skill button is up, that is, after it
            // has been released.
            return !inputBank.skill4.down;
        }

        public static string GetSkillDescription()
        {
            return $"{MainPlugin.CreateKiCostDescription(GalickGunSkill.BaseKiCost.ToString("n0"))}\nCharge and unleash a Galick Gun, Dealing {MainPlugin.CreateDamageDescription(GalickGunSkill.GetDisplayBaseDamage())} per second whilst the blast is active! \nConsume additional Ki and increase damage by {MainPlugin.CreateDamageDescription(GalickGunSkill.GetDisplayDamagePerCharge())} per second of charging!\n" +
                    $"{MainPlugin.ColorText("Ki consumption gradually increases the longer you charge!", "#03f4fc")}";
        }
        public static string GetDisplayBaseDamage()
        {
            // Multiplies by 100 to show a percentage, so 15 becomes "1500".
            return ((GalickGunSkill.skillBaseDamageMult * 100f)).ToString();
        }
        public static string GetDisplayDamagePerCharge()
        {
            return ((GalickGunSkill.skillDamageChargeAddMult * 100f)).ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.prepare_move_0, 100, false);
            }
        }

        public override void Update()
        {
            base.Update();
            
            if (isAuthority)
            {
                Vector3 direction = base.GetAimRayDirection();
                // Rotates the aim vector 90 degrees about the world up axis, giving a sideways
                // direction. The chest target is placed 10 units along it.
                direction = MainPlugin.RotateAroundPoint(Vector3.zero, direction, Quaternion.Euler(0f, 90f, 0f));
                m_characterModelSwap.SetChestTargetLookAt(transform.position + direction * 10f);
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
            // Only an interrupt of Vehicle priority or higher can cut this state short.
            return InterruptPriority.Vehicle;
        }
    }
}
