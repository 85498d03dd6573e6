/*
 * Each time it is enabled, gives every child Image its own material copy tinted with the loaded
 * truck colour and a random _FrameOffset, so the coins animate out of step. OnDestroy destroys the
 * copies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICoinAnimation : MonoBehaviour
{
	private readonly List<Material> m_ownMaterials = new List<Material>();

	void OnDestroy()
	{
		for (int i = 0; i < m_ownMaterials.Count; i++)
		{
			Destroy(m_ownMaterials[i]);
		}
		m_ownMaterials.Clear();
	}

	void OnEnable()
	{
		// Does nothing when Game does not exist, so no copies are made.
		if (!Game.Exists)
		{
			return;
		}

		Image[] sprites = GetComponentsInChildren<Image>();
		if (sprites != null)
		{
			Color trailColour = Game.Player.LoadedTruck.Colour;
			for (int i = 0; i < sprites.Length; i++)
			{
				Material m = sprites[i].material;
				// On a later enable the Image already holds a copy from the list, so it is
				// recoloured instead of copied again.
				if (!m_ownMaterials.Contains(m))
				{
					m = new Material(m);
					sprites[i].material = m;
					m_ownMaterials.Add(m);
				}
				if (m.HasProperty("_Color"))
				{
					m.SetColor("_Color", trailColour);
					m.SetFloat("_FrameOffset", Random.value);
				}
			}
		}
	}
}
