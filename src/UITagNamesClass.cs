using System;
using UnityEngine;

/// <summary>
/// A UITagNames value held in a serializable class, so that a script can keep it as a field.
/// </summary>
[Serializable]
public class UITagNamesClass
{
	[SerializeField]
	private UITagNames m_value;

	public UITagNamesClass(UITagNames value)
	{
		m_value = value;
	}

	public UITagNames Value
	{
		get { return m_value; }
	}
}
