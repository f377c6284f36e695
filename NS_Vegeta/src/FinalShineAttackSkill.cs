/*
 * Configures a shorter, chest-fired beam on BaseBeamChargeSkillState and, every frame on the
 * authority, turns the chest 45° off the aim. Compared with the Final Flash setup, it charges for
 * 1.5 s and fires for 2 s. The beam has half the range, a thinner radius and a higher damage
 * multiplier.
 */
using EntityStates;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
using static NS_Vegeta.VegetaPlugin;
using static NS_KingModUtilities.KingModSkillState;
using static NS_KingModUtilities.BaseSounds;
using static NS_KingModUtilities.MainPlugin;

namespace NS_Vegeta
{
    public class FinalShineAttackSkill : BaseBeamChargeSkillState
    {
        public const string SkillName = "Final Shine Attack";

        public const float skillBaseDamageMult = 36f;

        /// <summary>
        /// Shown in the tooltip with n0 formatting, so 80 appears as 80.
        /// </summary>
        public const float BaseKiCost = 80f;

        protected override void InitSkillValues()
        {
            //beam charging
            m_beamChargeValues.chargeAnimationStateName = "FinalShineAttack_Skill_0";

            m_beamChargeValues.beamMinChargeTime = 1.5f;

            // Turns on the charge-phase bsb_ values below: 45 added armor and a 0.5 movement speed
            // multiplier.
            m_beamChargeValues.addBSB = true;

            m_beamChargeValues.bsb_baseArmorAdd = 45;
            m_beamChargeValues.bsb_multMovementSpeed = 0.5f;

            m_beamChargeValues.beamChargeSoundEventID = VegetaSounds.vgt_finalshineattack_charge;
            m_beamChargeValues.beamChargeVoiceSoundEventID = VegetaSounds.vgt_finalshineattack_charge_voice;
            m_beamChargeValues.chargeFX = VegetaAssets.FinalShineAttackChargeFX;
            // Charge effects go on both hands and the chest, while the beam itself fires from the
            // chest.
            m_beamChargeValues.chargeEffectLocation = EChargeEffectLocation.HandsAndChest;
            m_beamChargeValues.increaseChargeMultFromCharging = false;

            //beam firing
            m_beamFireValuesToSend.beamDuration = 2f;
            m_beamFireValuesToSend.beamBaseRange = 100;
            m_beamFireValuesToSend.beamBaseRadius = 1.4f;
            // Shown in the tooltip as 3600 per second of beam.
            m_beamFireValuesToSend.beamBaseDamageMult = skillBaseDamageMult;
            m_beamFireValuesToSend.beamCoeff = 1f;

            m_beamFireValuesToSend.beamFX = VegetaAssets.FinalShineAttackFX;
            // Reuses the galick gun fire sound event.
            m_beamFireValuesToSend.beamFireSoundID = VegetaSounds.vgt_galickgun_fire;
            m_beamFireValuesToSend.beamFireVoiceSoundID = VegetaSounds.vgt_finalshineattack_fire_voice;
            m_beamFireValuesToSend.fireAnimationStateName = "FinalShineAttack_Skill_1";
            // Applied to the chest when firing from the chest location, as a 90° turn about the
            // vertical axis.
            m_beamFireValuesToSend.fireChestRotationOffset = new Vector3(0, 90, 0);
            m_beamFireValuesToSend.fireBeamLocation = EFireBeamLocation.Chest;
        }

        protected override bool ChildCanFireBeam()
        {
            return true;
        }

        public static string GetSkillDescription()
        {
            return string.Format(MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0")) + "\n" +
                                "Unleash a powerful Final Shine Attack, Dealing " + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage()) + " per second whilst the blast is active!"
            );
        }

        public static string GetDisplayBaseDamage()
        {
            return (skillBaseDamageMult * 100f).ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                // Sent only from the authority; the base state handles the charge sound and voice
                // set in InitSkillValues.
                base.GetNetworkHandler().PlaySoundNetworked(gameObject, prepare_move_0, 100);
            }
        }

        public override void Update()
        {
            base.Update();

            if (isAuthority)
            {
                Vector3 aimDir;
                aimDir = GetAimRayDirection();
                // Rotating by -45° about the up axis only changes direction; it is the opposite
                // turn to Big Bang Attack's +45°. This runs every frame through both charge and
                // fire.
                aimDir = MainPlugin.RotateAroundPoint(Vector3.zero, aimDir, Quaternion.Euler(0, -45f, 0));

                // The look target is 10 units out along the rotated aim from the character's
                // position.
                m_characterModelSwap.SetChestTargetLookAt(transform.position + (aimDir * 10f));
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
            // Vehicle priority keeps lower-priority states from interrupting.
            return InterruptPriority.Vehicle;
        }
    }
}
