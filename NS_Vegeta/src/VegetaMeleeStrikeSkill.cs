/*
 * Configures the base melee skill with this character's clip names, swing voices, attack table and
 * hip offset.
 */
using NS_KingModUtilities;
using UnityEngine;

namespace NS_Vegeta {
	public class VegetaMeleeStrikeSkill : MeleeStrikeSkill {
		public static string GetSkillDescription() {
			return GetBaseSkillDescription();
		}

		/// <summary>
		/// Zero-pads the clip number to three digits. For example, 6 gives
		/// VGT_ATC_006|VGT_ATC_006_Layer0 and 10 gives VGT_ATC_010|VGT_ATC_010_Layer0.
		/// </summary>
		protected override string ConstructMeleeAttackAnimName(int num) { //Not sure as to why but the VGT_ANIM_ bone for the attacks is missing
			if (num < 10) {
				return string.Format("VGT_BAS_BONE|VGT_BAS_BONE|VGT_ATC_00{0}|VGT_ATC_00{1}_Layer0", num, num);
			} else {
				return string.Format("VGT_BAS_BONE|VGT_BAS_BONE|VGT_ATC_0{0}|VGT_ATC_0{1}_Layer0", num, num);
			}
		}

		protected override uint GetSwingVoiceSoundID(int voiceIdx) {
			// Any index other than 0, 1 or 2 returns 0.
			uint soundID = 0;

			switch (voiceIdx) {
				case 0:
					soundID = VegetaSounds.vgt_primary_swing_voices_0;
					break;
				case 1:
					soundID = VegetaSounds.vgt_primary_swing_voices_1;
					break;
				case 2:
					soundID = VegetaSounds.vgt_primary_swing_voices_2;
					break;
			}

			return soundID;
		}

		protected override void InitMeleeAttackData() {
			// Six entries whose clip numbers (6, 7, 10, 5, 3, 4) do not follow the state order.
			// Only entry 2 takes the two-digit branch.
			m_meleeAttacks = new NewMeleeAttackData[] {
				new NewMeleeAttackData(ConstructMeleeAttackAnimStateName(0), ConstructMeleeAttackAnimName(6), 0, BaseSounds.primary_swing_0, 0, 0.33f, 0.15f, false) ,
				new NewMeleeAttackData(ConstructMeleeAttackAnimStateName(1), ConstructMeleeAttackAnimName(7), 0, BaseSounds.primary_swing_1, 1, 0.32f, 0.05f, true) ,
				new NewMeleeAttackData(ConstructMeleeAttackAnimStateName(2), ConstructMeleeAttackAnimName(10), 0, BaseSounds.primary_swing_2, 2, 0.38f, 0.08f, false) ,
				new NewMeleeAttackData(ConstructMeleeAttackAnimStateName(3), ConstructMeleeAttackAnimName(5), 0, BaseSounds.primary_swing_1, 1, 0.30f, 0.15f, true) ,
				new NewMeleeAttackData(ConstructMeleeAttackAnimStateName(4), ConstructMeleeAttackAnimName(3), 0, BaseSounds.primary_swing_0, 0, 0.39f, 0.15f, false) ,
				new NewMeleeAttackData(ConstructMeleeAttackAnimStateName(5), ConstructMeleeAttackAnimName(4), 0, BaseSounds.primary_swing_1, 1, 0.29f, 0.05f, true) ,
			};
		}

		protected override void LockHipPosition() {
			// Locks the hips with an upward offset of 0.75.
			m_characterModelSwap.SetLockHipPosition(true, new Vector3(0f, 0.75f, 0f));
		}

	}
}
