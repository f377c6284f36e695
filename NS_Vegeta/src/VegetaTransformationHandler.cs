/*
 * Plays Vegeta's voice lines when a transformation starts and when a named form is reached for the
 * first time.
 */
using NS_KingModUtilities;
using UnityEngine;

namespace NS_Vegeta {
	public class VegetaTransformationHandler : TransformationHandler {
		protected override void OnTransformedFirstTime(MainTransformationState mTState) {
			// Only skips null, since the parameter already has this type.
			if (mTState is MainTransformationState) {
				uint soundID = 0;
				// Matches display names exactly; any other name leaves soundID at 0, which is
				// still passed to PlaySoundNetworked.
				switch (mTState.GetName()) {
					case "Super Saiyan":
						soundID = VegetaSounds.vgt_first_ssj;
						break;
					case "Ascended Super Saiyan":
						soundID = VegetaSounds.vgt_first_assj;
						break;
					case "Super Saiyan God":
						soundID = VegetaSounds.vgt_first_ssg;
						break;
					case "Super Saiyan Blue":
						soundID = VegetaSounds.vgt_first_ssb;
						break;
					case "Super Saiyan Blue Evolved":
						soundID = VegetaSounds.vgt_first_ssbe;
						break;
					case "Super Saiyan 4":
						soundID = VegetaSounds.vgt_first_ssj4;
						break;

				}
				GetNetworkHandler().PlaySoundNetworked(gameObject, soundID, 100, true);
			}
		}

		protected override void OnStartTransforming(MainTransformationState mTState) {
			// Every transformation start plays the same yell, whatever the form.
			GetNetworkHandler().PlaySoundNetworked(gameObject, VegetaSounds.vgt_medium_yell, 100, true);
		}
	}
}
