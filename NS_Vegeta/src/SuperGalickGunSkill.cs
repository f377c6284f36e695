/*
 * Defines a heavier Galick Gun variant on top of the parent beam state. InitSkillValues overwrites
 * the base values with a fixed six-second charge: no ki drain, no bonus stat bundle, no charge
 * multiplier growth, and the character frozen in place. The beam that follows lasts 3 seconds and
 * has range 200, radius 2.3 and damage multiplier 80. While charging, the authority zooms the
 * camera out, shakes it, applies a buff for the whole charge-plus-beam time, turns the chest
 * sideways to the aim and plays a voice line shortly before firing.
 */
using EntityStates;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
namespace NS_Vegeta
{
    public class SuperGalickGunSkill : GalickGunSkill
    {
        public const string SkillName = "Super Galick Gun";

        public const float skillBaseDamageMult = 80f;

        /// <summary>
        /// Ki cost shown in the description, formatted with no decimals.
        /// </summary>
        public const float BaseKiCost = 300f;

        /// <summary>
        /// Keeps the pre-fire voice line from playing more than once per activation.
        /// </summary>
        private bool m_preFireVoicePlayed;

        protected override void InitSkillValues()
        {
            base.InitSkillValues();
            this.m_beamChargeValues.chargeAnimationStateName = "SuperGalickGun_Skill_0";
            this.m_beamChargeValues.chargeAnimationStateLayer = 0;
            this.m_beamChargeValues.beamMinChargeTime = 6f;

            // With drain and charge growth turned off and the position frozen, the beam's strength
            // does not depend on how the charge is held. The only gate is the six-second minimum.
            m_beamChargeValues.addBSB = false;
            this.m_beamChargeValues.beamChargeSoundEventID = BaseSounds.kamehameha_charge;
            m_beamChargeValues.beamChargeVoiceSoundEventID = 0;
            this.m_beamChargeValues.chargeFX = VegetaAssets.SuperGalickGunChargeFX;
            m_beamChargeValues.baseKiDrainPerSecond = 0f;
            m_beamChargeValues.addKiDrainPerSecond = 0f;
            m_beamChargeValues.canMoveDuringCharge = false;
            m_beamChargeValues.freezePositionDuringCharge = true;
            m_beamChargeValues.increaseChargeMultFromCharging = false;

            this.m_beamFireValuesToSend.beamDuration = 3f;
            this.m_beamFireValuesToSend.beamBaseRange = 200f;
            this.m_beamFireValuesToSend.beamBaseRadius = 2.3f;
            this.m_beamFireValuesToSend.beamBaseDamageMult = SuperGalickGunSkill.skillBaseDamageMult;
            this.m_beamFireValuesToSend.beamCoeff = 1f;
            this.m_beamFireValuesToSend.beamFX = VegetaAssets.SuperGalickGunFX;

            m_beamFireValuesToSend.beamFireSoundID = BaseSounds.kamehameha_fire;
            m_beamFireValuesToSend.beamFireVoiceSoundID = 0;
            this.m_beamFireValuesToSend.fireAnimationStateName = "GalickGun_Skill_1";
            // The 90-degree yaw offset on the chest matches the sideways chest aim that Update
            // sets while charging.
            this.m_beamFireValuesToSend.fireChestRotationOffset = new Vector3(0f, 90f, 0);
            this.m_beamFireValuesToSend.sendChargingCameraOffset = true;
        }

        protected override bool ChildCanFireBeam()
        {
            return true;
        }

        public static string GetSkillDescription()
        {
            return MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0")) + 
                "\nCharge and unleash a Super Galick Gun, Dealing " + $"{MainPlugin.CreateDamageDescription(GetDisplayBaseDamage())}" + " per second whilst the blast is active!";
        }

        /// <summary>
        /// Fixed display value, equal to skillBaseDamageMult of 80 times 100. It is not derived
        /// from the constant.
        /// </summary>
        public static string GetDisplayBaseDamage()
        {
            return 8000f.ToString();
        }

        public static string GetDisplayDamagePerCharge()
        {
            return 800f.ToString();
        }

        /// <summary>
        /// Authority-only setup after the base state starts. The camera shake lasts for the charge
        /// time, and buff index 1 lasts 6 + 3 = 9 seconds, which covers the charge plus the beam.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                MultiplyCameraPosition(2);
                MainPlugin.CreateCameraShake(base.transform.position, m_beamChargeValues.beamMinChargeTime, 200f, 0.25f, 180f, 0f, false);
                GetNetworkHandler().ApplyBuffNetworked(characterBody.gameObject, (BuffIndex)1, m_beamChargeValues.beamMinChargeTime + m_beamFireValuesToSend.beamDuration);
                GetNetworkHandler().PlaySoundNetworked(base.gameObject, VegetaSounds.vgt_medium_yell, 100U, true);
            }
        }

        public override void Update()
        {
            base.Update();
            if (isAuthority)
            {
                // Rotates the aim 90 degrees around the vertical axis and points the chest at a
                // spot 10 units that way, turning the upper body sideways to the shot.
                Vector3 direction = GetAimRayDirection();
                direction = MainPlugin.RotateAroundPoint(Vector3.zero, direction, Quaternion.Euler(0, 90, 0));
                this.m_characterModelSwap.SetChestTargetLookAt(base.transform.position + direction * 10f);

                // Plays once when fixedAge passes 6 - 1.5 = 4.5 seconds, so the line is heard 1.5
                // seconds before the minimum charge completes.
                if (!m_preFireVoicePlayed && fixedAge > m_beamChargeValues.beamMinChargeTime - 1.5f)
                {
                    GetNetworkHandler().PlaySoundNetworked(base.gameObject, VegetaSounds.vgt_supergalickgun_voice, 100U, true);
                    m_preFireVoicePlayed = true;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        /// <summary>
        /// Restores the camera that OnEnter zoomed out. Like the zoom, this runs only on the
        /// authority.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            if (isAuthority)
            {
                ResetCameraPosition();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }
    }
}
