using System;
using UnityEngine.UI;

/// <summary>
/// A toggle that also raises OnToggled with the new state each time isOn changes, whether by a click
/// or from code.
/// </summary>
public class ZalnoviaToggle : Toggle
{
	public event Action<bool> OnToggled;

	protected override void Awake()
	{
		base.Awake();
		onValueChanged.AddListener(RaiseToggled);
	}

	private void RaiseToggled(bool state)
	{
		if (OnToggled != null)
		{
			OnToggled(state);
		}
	}
}
