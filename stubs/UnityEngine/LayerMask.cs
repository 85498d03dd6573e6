// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask of layers and the project's table of layer names.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A set of layers as a 32-bit mask (bit n is layer n). The layer names are Unity's built-in ones (0 to 5) and, from 8
	/// upwards, the user layers that the game's scripts ask for by name.
	/// </summary>
	[Serializable]
	public struct LayerMask
	{
		const int k_layerCount = 32;

		static readonly string[] s_layerNames = BuildLayerNames();

		int m_Mask;

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = intVal;
			return mask;
		}

		/// <summary>The number of the layer with this name, or -1 when no layer has it.</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			for (int i = 0; i < k_layerCount; i++)
			{
				if (s_layerNames[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>The name of the layer, or "" for a layer without a name (or out of range).</summary>
		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= k_layerCount)
			{
				return "";
			}
			return s_layerNames[layer] ?? "";
		}

		/// <summary>The mask of the named layers; unknown names add nothing.</summary>
		public static int GetMask(params string[] layerNames)
		{
			if (layerNames == null)
			{
				throw new ArgumentNullException("layerNames");
			}
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				int layer = NameToLayer(layerName);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}

		static string[] BuildLayerNames()
		{
			string[] names = new string[k_layerCount];
			// Unity's built-in layers.
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			// The game's user layers: each side's collision layers, the antennas, debris, the hill and the render layers.
			names[8] = "Player Only";
			names[9] = "Player Near";
			names[10] = "Player Far";
			names[11] = "Opponent Only";
			names[12] = "Opponent Near";
			names[13] = "Opponent Far";
			names[14] = "Antenna Player";
			names[15] = "Antenna Opponent";
			names[16] = "Debris";
			names[17] = "Hill Player";
			names[18] = "Hill Props";
			names[19] = "Ground Mesh";
			names[20] = "Wheel Mesh";
			names[21] = "Projected Shadow Caster";
			names[22] = "UI 3D";
			return names;
		}
	}
}
