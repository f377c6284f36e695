/*
 * Sets up a charged beam skill on the shared beam-charge base state. InitSkillValues fills in the
 * charge settings and the values sent for firing, and ChildCanFireBeam lets the base state fire
 * once the special skill button is released. The fire direction is forced straight up. While
 * charging, the authority holds the character in place, sets the custom beam location just below
 * it, and pushes the camera out in step with the charge multiplier. OnEnter spawns two charge
 * effects and a camera shake on each client running the state, Update keeps the effects on the
 * character, and OnExit destroys all three and restores the camera on the authority.
 */
using EntityStates;
using KinematicCharacterController;
using NS_KingModUtilities;
using RoR2;
using System;
using UnityEngine;

namespace NS_Vegeta
{
    public class GalaxyBreakerSkill : BaseBeamChargeSkillState
    {
        public const string SkillName = "Galaxy Breaker";

        /// <summary>
        /// Base damage multiplier of the beam. GetDisplayBaseDamage shows it as "3600".
        /// </summary>
        public const float skillBaseDamageMult = 36f;
        /// <summary>
        /// Extra damage multiplier for charging. GetDisplayDamagePerCharge shows it as "1600".
        /// </summary>
        public const float skillDamagePerChargeMult = 16f;
        public const float BaseKiCost = 100f;

        GameObject m_chargeFX;
        GameObject m_chargeFX2;
        ShakeEmitter m_currentShake;
        protected override void InitSkillValues()
        {
            m_beamChargeValues.chargeAnimationStateName = "GalaxyBreaker_Skill_0";
            m_beamChargeValues.beamMinChargeTime = 2f;
            m_beamChargeValues.addBSB = true;
            m_beamChargeValues.bsb_baseArmorAdd = 400f;
            m_beamChargeValues.beamChargeSoundEventID = VegetaSounds.vgt_galaxybreaker_charge;
            m_beamChargeValues.beamChargeVoiceSoundEventID = VegetaSounds.vgt_galaxybreaker_charge_voices;
            // No charge effect is handed to the base state. OnEnter spawns this skill's own two
            // effects and Update moves them instead.
            m_beamChargeValues.chargeFX = null;
            // The drain starts at half of BaseKiCost, which is 50 Ki per second. The added drain
            // per second is also 50.
            m_beamChargeValues.baseKiDrainPerSecond = BaseKiCost/2f;
            m_beamChargeValues.addKiDrainPerSecond = 50f;
            // Movement and aiming are both locked while charging. On the authority, Update also
            // zeroes velocity every frame.
            m_beamChargeValues.canMoveDuringCharge = false;
            m_beamChargeValues.canAimDuringCharge = false;

            m_beamFireValuesToSend.beamDuration = 1.8f;
            m_beamFireValuesToSend.beamBaseRange = 100f;
            m_beamFireValuesToSend.beamBaseRadius = 3.5f;
            m_beamFireValuesToSend.beamRadiusChargeAdd = 3.5f;
            m_beamFireValuesToSend.beamDamageChargeAddMult = GalaxyBreakerSkill.skillDamagePerChargeMult;
            m_beamFireValuesToSend.beamBaseDamageMult = GalaxyBreakerSkill.skillBaseDamageMult;
            m_beamFireValuesToSend.beamCoeff = 1f;
            m_beamFireValuesToSend.beamFX = VegetaAssets.GalaxyBreakerFX;
            m_beamFireValuesToSend.beamFireSoundID = VegetaSounds.vgt_galaxybreaker_fire;
            m_beamFireValuesToSend.beamFireVoiceSoundID = VegetaSounds.vgt_long_yell;
            m_beamFireValuesToSend.fireAnimationStateName = "GalaxyBreaker_Skill_1";
            // The fire direction is fixed upward, so aim does not steer this beam.
            m_beamFireValuesToSend.forcedFireDirection = Vector3.up;
            m_beamFireValuesToSend.rotateChestToFiringDirection = false;
            m_beamFireValuesToSend.scaleBeamVisuals = true;
            // OnEnter captures chargingCameraOffset from GetCameraPosition on the authority,
            // before Update starts moving the camera.
            m_beamFireValuesToSend.sendChargingCameraOffset = true;
            m_beamFireValuesToSend.fireBeamLocation = EFireBeamLocation.kChargeEffectLocation;
        }

        /// <summary>
        /// Firing is allowed only while the fourth skill button is up, that is, after it has been
        /// released.
        /// </summary>
        protected override bool ChildCanFireBeam()
        {
            return !inputBank.skill4.down;
        }

        public static string GetSkillDescription()
        {
            return $"{MainPlugin.CreateKiCostDescription(GalaxyBreakerSkill.BaseKiCost.ToString("n0"))}\nGenerate immense power to fire an energy wave upwards, dealing {MainPlugin.CreateDamageDescription(GalaxyBreakerSkill.GetDisplayBaseDamage())} per second whilst the blast is active!\nConsume additional Ki and increase damage by {MainPlugin.CreateDamageDescription(GalaxyBreakerSkill.GetDisplayDamagePerCharge())} and size per second of charging!\n" +
                    $"{MainPlugin.ColorText("Ki consumption gradually increases the longer you charge!","#03f4fc")}";
        }
        public static string GetDisplayBaseDamage()
        {
            return ((GalaxyBreakerSkill.skillBaseDamageMult*100f)).ToString();
        }
        public static string GetDisplayDamagePerCharge()
        {
            return ((GalaxyBreakerSkill.skillDamagePerChargeMult * 100f)).ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // These spawns sit outside the authority check, so each client running this state
            // makes its own copies. OnExit destroys them.
            m_chargeFX = MainPlugin.SpawnFX(BaseAssets.KiChargeFX, transform.position, Quaternion.identity, -1f);
            m_chargeFX2 = MainPlugin.SpawnFX(VegetaAssets.GalaxyBreakerChargeFX, transform.position, Quaternion.identity, -1f);
            if (isAuthority)
            {
                m_canBeStunned = false;
                GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.prepare_move_0, 100, false);
                m_beamFireValuesToSend.chargingCameraOffset = GetCameraPosition();
                
            }
            // The shake is also created on every client. It is kept in a field so OnExit can
            // destroy it when the state ends.
            m_currentShake = MainPlugin.CreateCameraShake(base.transform.position, 999, 100f, 0.2f, 180f, 0f, false);
        }

        public override void Update()
        {
            base.Update();
            if (m_chargeFX != null)
            {
                m_chargeFX.transform.position = transform.position;
                // Recolours the ki charge effect every frame based on the current transformation.
                KichargeSkill.ModifyKiChargeColor(GetTransformationHandler(), m_chargeFX);
            }
            if (m_chargeFX2 != null)
            {
                m_chargeFX2.transform.position = transform.position;
            }
            if (isAuthority)
            {
                // Velocity is zeroed every frame so the character hangs in place while charging.
                base.characterMotor.velocity = Vector3.zero;
                // Sets the custom beam origin half a unit below the character's position.
                m_beamFireValuesToSend.customFireBeamLocation = base.transform.position - new Vector3(0f, 0.5f, 0f);
                // The camera distance grows with charge. At a charge multiplier of 1 the offset is
                // 2 + 0.7 = 2.7 times the original, and at 2 it is 3.4 times.
                SetCameraPosition(GetOriginalCameraPosition() * 2 + GetOriginalCameraPosition() * (0.7f * GetChargeMult()));
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

        }

        public override void OnExit()
        {
            base.OnExit();
            if (m_chargeFX != null)
            {
                Destroy(m_chargeFX);
            }
            if (m_chargeFX2 != null)
            {
                Destroy(m_chargeFX2);
            }
            if (m_currentShake != null)
            {
                // Destroys the ShakeEmitter component only, not the GameObject it sits on.
                UnityEngine.Object.Destroy(m_currentShake);
            }
            if (isAuthority)
            {
                // The camera is restored only on the authority, the same place where Update moved
                // it.
                ResetCameraPosition();
            }
        }
        
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only an interrupt of Vehicle priority or higher can stop the charge or the beam.
            return InterruptPriority.Vehicle;
        }
    }
}
