/*
 * Maps transformation ids to skill display names and extends the base transformation modifier.
 */
using NS_KingModUtilities;
using UnityEngine;

namespace NS_Vegeta {
	public class VegetaTransformationData : CharacterTransformationData {
		public override string GetTransformationSkillName(string transformationSkillNameID) {
			// Several ids share a result: both God ids give Prominence Flash, and
			// TAscendedSuperSaiyan and TSuperSaiyan3 both give Final Flash.
			switch (transformationSkillNameID) {
				case "TSuperSaiyan":
					return BigBangAttackSkill.SkillName;
				case "TAscendedSuperSaiyan":
					return "Final Flash";
				case "TSuperSaiyan2":
					return FinalExplosionSkill.SkillName;
				case "TSuperSaiyan3":
					return "Final Flash";
				case "TSuperSaiyanGod":
				case "TSuperSaiyanGod3":
					return "Prominence Flash";
				case "TSuperSaiyanBlue":
				case "TSuperSaiyanBlue3":
					return NiagraPummelSkill.SkillName;
				case "TSuperSaiyanBlueEvolved":
				case "TSuperSaiyanBlueEvolved3":
					return FullPowerFinalExplosionSkill.SkillName;
				case "TSuperSaiyan4":
					return "Final Shine Attack";
			}

			// Any id not listed, including null, returns "None".
			return "None";
		}

		public override TModifier GetTransformationModifier() {
			// The four elements are added on top of whatever the base modifier already contains.
			TModifier tMod = base.GetTransformationModifier();

			tMod.AddElement("m_damagePercentBonus", KingUtil.PercentToMult(10f), 1f);
			tMod.AddElement("m_armorPercentBonus", KingUtil.PercentToMult(10f), 1f);
			tMod.AddElement("m_chargeMultMod", 0.1f, 1f);
			// Unlike the three lines above, this element passes 0 and 1.25 instead of a value and
			// 1.
			tMod.AddElement("m_powerLevelRequirementToUnlock", 0f, 1.25f);

			return tMod;
		}
	}
}
