using NS_KingModUtilities;
using UnityEngine;
using EntityStates;
using R2API.Networking.Interfaces;
using R2API.Networking;
using UnityEngine.Networking;

namespace NS_Vegeta {
	public class VegetaCharacterModelSwap : CharacterModelSwapBase {
		protected Transform m_currentMajinMark;
		private const string MAJIN_MARK_NAME = "MAJIN_MARK";

		protected override GameObject GetCharacterAssetPrefab() {
			return VegetaAssets.LocalAssetBundle.LoadAsset<GameObject>(VegetaCharacterRegistration.CharacterAssetPrefabName); //Make sure that your prefab is at the root of the assetbundle, or else this won't work
		}

		private void Start() {
			m_skinCount = 2;
			InitCharacterModel(CharacterModDataManager.GetCharacterNameData(VegetaCharacterRegistration.CharacterName));
		}

		protected override void SetEyebrowMaterial(Material newMat) {
			if (m_faceRenderer) {
				Material[] materials = m_faceRenderer.materials;
				// Both slot 0 and slot 1 must get the new material, so this assumes the face
				// renderer has at least two materials.
				materials[0] = newMat; // Replace the swapped spec-less material in the eyebrow slot only (idx 0)
				materials[1] = newMat; //Also change the raging slot
				m_faceRenderer.SetMaterials(materials, materials.Length);
			}
		}

		protected override void OnDisplayModelEnter() {
			base.OnDisplayModelEnter();
			// Turns the select screen display model by 45 degrees.
			transform.rotation *= Quaternion.Euler(0f, -45f, 0f);
			MainPlugin.PlayVoiceSoundEvent(gameObject, VegetaSounds.vgt_vegeta_select, 100);
		}

		protected override void InitAdditionalParts(Transform currentSkinTransform) {
            // The mark is looked up by the skin's name plus the suffix, so each skin needs its own
            // correctly named child.
            m_currentMajinMark = MainPlugin.FindTransformRecursive(currentSkinTransform, GetSkinTransformName() + "_" + MAJIN_MARK_NAME); //Character namespace was causing issues here
            EnableMajinMark(false);
		}

		public void EnableMajinMark(bool enable) {
			if (m_currentMajinMark != null) {
				m_currentMajinMark.gameObject.SetActive(enable);
			}
		}
	}
}
