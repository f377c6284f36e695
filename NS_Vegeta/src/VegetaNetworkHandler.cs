/*
 * Empty subclass; all behaviour comes from NetworkComponent.
 */
using NS_KingModUtilities;
using UnityEngine;

namespace NS_Vegeta {
	public class VegetaNetworkHandler : NetworkComponent {
		
	}
}
