/*
 * Reuses FinalExplosionSkill's whole flow and overrides its protected getters, so the base logic
 * reads these numbers and effects wherever it calls them. It runs in faster mode, with a 3 s
 * charge and 10 s in total. Its health drain cannot kill.
 */
using EntityStates;
using NS_KingModUtilities;
using UnityEngine;
using static NS_Vegeta.VegetaPlugin;

namespace NS_Vegeta
{
    public class FullPowerFinalExplosionSkill : FinalExplosionSkill
    {
        public static string SkillName = "Full Power Final Explosion";

        /// <summary>
        /// Hides the base constant; the base uses 27 only through the overridden getter, giving
        /// damageStat × 2.7 per tick.
        /// </summary>
        public const float SkillBaseDamageMult = 27f;

        public const int BaseKiCost = 400;

        /// <summary>
        /// Half the base rate: 2% of max Ki per 0.1 s tick, for example 10 Ki out of 500.
        /// </summary>
        public const float DrainValuePercentPerSecond = 0.2f;

        /// <summary>
        /// Gives a camera multiplier of 0.2 + 2.3 = 2.5 before the explosion and 0.2 + 2.3 × 2.5 =
        /// 5.95 at its start.
        /// </summary>
        public const float CameraPositionGrowthScale = 2.3f;

        public static string GetSkillDescription()
        {
            return string.Format(MainPlugin.CreateKiCostDescription(BaseKiCost.ToString()) + "\n" +
                "Release a massively expanding explosion,  Dealing " + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage()) + " and\ndraining " + MainPlugin.ColorText((DrainValuePercentPerSecond * 100f).ToString("n0") + "% of Max Ki", "#03bcff") + " per second!\n" +
                MainPlugin.ColorText("Once Ki reaches 0, Health is drained instead, this version won't kill you...", "#FF0000")
                );
        }

        /// <summary>
        /// Reached only through the GetScaleGrowthPerSecond override; 2 s after the start, the
        /// radius is 1 + 16.8 × 2 = 34.6.
        /// </summary>
        private const float ScaleGrowthPerSecond = 16.8f;

        public static string GetDisplayBaseDamage()
        {
            return (FullPowerFinalExplosionSkill.SkillBaseDamageMult * 100f).ToString();
        }

        public override void OnEnter()
        {
            // Must come before base.OnEnter, which reads the explosion start time for the cloak
            // length and charge-effect lifetime; set afterwards, the cloak would last 10 s.
            this.m_fasterMode = true;
            base.OnEnter();

            if (isAuthority)
            {
                // m_isLethal is read only in DamageSelf, which runs on the authority, so setting
                // it there is enough.
                this.m_isLethal = false;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }

        protected override float GetCalculatedDrainCost()
        {
            return FullPowerFinalExplosionSkill.DrainValuePercentPerSecond * GetKiHandler().GetMaxKi();
        }

        protected override float GetScaleGrowthPerSecond()
        {
            return FullPowerFinalExplosionSkill.ScaleGrowthPerSecond;
        }

        protected override GameObject GetFinalExplosionChargeFX()
        {
            return VegetaAssets.FullPowerFinalExplosionChargeFX;
        }

        protected override GameObject GetFinalExplosionExplosionFX()
        {
            return VegetaAssets.FullPowerFinalExplosionExplodeFX;
        }

        protected override float GetSkillBaseDamageMult()
        {
            return FullPowerFinalExplosionSkill.SkillBaseDamageMult;
        }

        protected override float GetCameraPositionGrowthScale()
        {
            return FullPowerFinalExplosionSkill.CameraPositionGrowthScale;
        }
    }
}
