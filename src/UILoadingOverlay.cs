/// <summary>
/// The overlay shown while the game waits for a load or the server: Show turns it on and refuses
/// button presses, Hide turns it off and lets them through again. The overlay object sits under the UI
/// root; without one only the input is held.
/// </summary>
public class UILoadingOverlay : ZalnoviaScreenBase
{
	private static UILoadingOverlay s_instance;

	protected override void Awake()
	{
		base.Awake();
		s_instance = this;
		EnableCanvas(false);
	}

	protected override void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
		base.OnDestroy();
	}

	public static void Show()
	{
		GestureController.EnableInput(false);
		if (s_instance != null && !s_instance.IsOpen)
		{
			s_instance.Open();
		}
	}

	/// <summary>
	/// Hides the overlay however many times it was shown.
	/// </summary>
	public static void Hide()
	{
		GestureController.EnableInput(true);
		if (s_instance != null)
		{
			s_instance.Close();
		}
	}
}
