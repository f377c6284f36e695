/*
 * Spawns two charge effects once the state has run for more than 2.1 seconds and keeps them on the
 * left and right hand bones on every later Update. OnExit destroys them, so they never outlive the
 * state.
 */
using System;
using EntityStates;
using KingEnums;
using RoR2;
using UnityEngine;
using NS_KingModUtilities;

namespace NS_Vegeta {
	public class DuoFinalKamehamehaSkill_Vegeta : DuoFinalKamehamehaSkill {
		/// <summary>
		/// Makes the spawn happen only once; without it a new pair would be created on every Update
		/// after 2.1 seconds.
		/// </summary>
		private bool spawnedChargeFX;
		private GameObject m_chargeFX_0;
		private GameObject m_chargeFX_1;
		public override void OnEnter() {
			base.OnEnter();
		}

		public override void Update() {
			base.Update();
			if (!spawnedChargeFX && fixedAge > 2.1f) {
				spawnedChargeFX = true;
				SpawnChargeFX();
			}

			// Positions are only set when both effects exist, so nothing moves before the first
			// spawn.
			if (m_chargeFX_0 != null && m_chargeFX_1 != null) {
				m_chargeFX_0.transform.position = GetLeftHandBonePosition();
				m_chargeFX_1.transform.position = GetRightHandBonePosition();
			}
		}

		public override void OnExit() {
			base.OnExit();
			// Runs after base.OnExit and removes whichever effects were spawned, including when
			// the state ends before 2.1 seconds and none exist.
			DestroyChargeFX();
		}

		private void SpawnChargeFX() {
			// Both spawn at the origin; the next Update moves them onto the hand bones.
			m_chargeFX_0 = MainPlugin.SpawnFX(VegetaAssets.FinalFlashChargeFX, Vector3.zero, Quaternion.identity, -1f);
            m_chargeFX_1 = MainPlugin.SpawnFX(VegetaAssets.FinalFlashChargeFX, Vector3.zero, Quaternion.identity, -1f);
        }

		private void DestroyChargeFX() {
			if (m_chargeFX_0 != null) {
				UnityEngine.Object.Destroy(m_chargeFX_0);
			}

			if (m_chargeFX_1 != null) {
				UnityEngine.Object.Destroy(m_chargeFX_1);
			}
		}
	}
}
