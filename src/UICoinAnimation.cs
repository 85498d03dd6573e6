using UnityEngine;
using UnityEngine.UI;

public class UICoinAnimation : MonoBehaviour
{
	void OnEnable()
	{
		// With no game instance there is no player truck colour, so the sprites keep their default
		// look.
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
				if (m.HasProperty("_Color"))
				{
					m.SetColor("_Color", trailColour);
					// A random offset staggers each coin's animation phase so the coins do not
					// move in step.
					m.SetFloat("_FrameOffset", Random.value);
				}
			}
		}
	}
}
