/*
 * Replaces the referenced Text's authored content with its localised form once, on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocaliseTextOnCreate : MonoBehaviour
{
	[SerializeField]
	private Text textToLocalise;

	public void Awake()
	{
		textToLocalise.text = ZalnoviaCore.Localise(textToLocalise.text);
	}
}
