/*
 * Supplies Vegeta's version of the ki charge state. It keeps the base charging behavior but raises
 * ki by 20 percent per second, reports that rate to the base class and to the shared description
 * builder, and assigns its own voice sound before base.OnEnter so the base state plays that voice.
 * Its minimum interrupt priority is Vehicle.
 */
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
namespace NS_Vegeta
{
    public class VegetaKichargeSkill : KichargeSkill
    {
        public const string SkillName = "Empowered Ki Charge";

        public const float kiPercentIncreasePerSecond = 20f;

        public static string GetSkillDescription()
        {
            return KichargeSkill.ConstructSkillDescription(kiPercentIncreasePerSecond);
        }

        public override float GetKiPercentIncreasePerSecond()
        {
            return kiPercentIncreasePerSecond;
        }

        public override void OnEnter()
        {
            m_chargeVoiceSoundID = VegetaSounds.vgt_charge_voices;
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

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.Vehicle;
        }
    }
}
