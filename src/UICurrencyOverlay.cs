using System;

/// <summary>
/// An overlay that shows the player's currencies; it refreshes its content when the truck whose
/// currency it shows changes.
/// </summary>
public class UICurrencyOverlay : ZalnoviaScreenBase
{
	public enum Events
	{
		ChangeTruckCurrency,
	}

	public override void OnWillTransitionIn()
	{
		SubscribeToEvent(OnChangeTruckCurrency, Events.ChangeTruckCurrency);
		base.OnWillTransitionIn();
	}

	private void OnChangeTruckCurrency(Enum eventCode, object parameter)
	{
		RefreshContent(null);
	}
}
