/*
 * Adds LayerMask checks that OR in the layer's bit and test whether the mask stays unchanged, so
 * layer 3 tests bit 8.
 */
using UnityEngine;

// Extends UnityEngine default classes
public static class UnityExtensions {
	public static bool Contains(this LayerMask layerMask, int layer) => layerMask == (layerMask | (1 << layer));

	public static bool Contains(this LayerMask layerMask, string layer) => layerMask == (layerMask | (1 << LayerMask.NameToLayer(layer)));
}
