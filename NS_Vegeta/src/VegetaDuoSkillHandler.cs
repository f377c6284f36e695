/*
 * Supplies the request voice sound to the base duo skill handler.
 */
using NS_KingModUtilities;
using UnityEngine;

namespace NS_Vegeta {
	public class VegetaDuoSkillHandler : DuoSkillHandler {
		protected override uint GetRequestSoundID() {
			return VegetaSounds.vgt_request_voices;
		}
	}
}
