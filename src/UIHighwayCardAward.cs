using UnityEngine;

/// <summary>
/// A card of the set-completion popup: one customisation item of the set, with its picture and name, shown unlocked or
/// locked; the item just won plays its award animation.
/// </summary>
public class UIHighwayCardAward : MonoBehaviour
{
	[SerializeField] private Animator m_animator;
	[SerializeField] private ZalnoviaImage m_thumbnail;
	[SerializeField] private ZalnoviaText m_name;
	[SerializeField] private GameObject m_lockedObject;

	public void Setup(CustomisationItem item, bool isNewlyAwarded = false)
	{
		m_thumbnail.sprite = item.m_thumbnail;
		m_name.text = item.LocalisedName;
		m_lockedObject.SetActive(!Game.CustomisationManager.IsItemUnlocked(item));
		if (isNewlyAwarded)
		{
			m_animator.SetTrigger("Award");
		}
	}

	/// <summary>
	/// Back to the card's still state, before a new Setup.
	/// </summary>
	public void ResetAnimation()
	{
		m_animator.ResetTrigger("Award");
		m_animator.SetTrigger("Reset");
	}
}
