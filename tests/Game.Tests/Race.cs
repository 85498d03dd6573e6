using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Races as a player does: boots the game, opens the race HUD from the screen system, holds and releases its pedals,
/// clicks the buttons of the screens that the race opens. The physics stand-in moves no body, so the truck is put
/// where physics would have taken it.
/// </summary>
public static class Race
{
	public static TruckController Truck
	{
		get { return Game.Player.LoadedTruck.TruckController; }
	}

	public static bool Until(Func<bool> condition, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames && !condition(); ++i)
		{
			Engine.Step(1f / 60f);
		}
		return condition();
	}

	/// <summary>Loads the stage of the given index, as the garage's race button does.</summary>
	public static Level Load(int stage)
	{
		bool loaded = false;
		Action<bool> onLoaded = isNew => loaded = true;
		Game.OnLevelLoaded += onLoaded;
		ZalnoviaSingleton<Game>.Get.LoadStage(Game.SetLibrary.Stages[stage]);
		Until(() => loaded);
		Game.OnLevelLoaded -= onLoaded;
		Assert.True(loaded);
		return Game.Level;
	}

	/// <summary>Boots the game (on the stage of the given index, after setup) and goes to the race HUD.</summary>
	public static UIRaceScreen Open(int stage = 0, Action setup = null)
	{
		Boot.Start();
		// The first launch asks for Facebook: the player says no.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Assert.False(Game.ScreenManager.IsAnyPopupOpen());
		if (stage > 0)
		{
			Load(stage);
		}
		if (setup != null)
		{
			setup();
		}
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
		Assert.True(Until(() => Game.ScreenManager.CurrentScreen is UIRaceScreen && !GestureController.WaitingForScreens));
		return (UIRaceScreen)Game.ScreenManager.CurrentScreen;
	}

	/// <summary>Holds down (or lets go of) a pedal or the turbo of the HUD.</summary>
	public static void Hold(Component screen, string button, bool down = true)
	{
		ZalnoviaRapidActionButton pedal = screen.transform.Find(button).GetComponent<ZalnoviaRapidActionButton>();
		if (down)
		{
			pedal.OnPointerDown(new PointerEventData(EventSystem.current));
		}
		else
		{
			pedal.OnPointerUp(new PointerEventData(EventSystem.current));
		}
	}

	/// <summary>Clicks a button of the open screen or popup once the press gate lets it through.</summary>
	public static void Click(Component screen, string button)
	{
		Until(() => false, 20);
		((IPointerClickHandler)screen.transform.Find(button).GetComponent<Selectable>()).OnPointerClick(new PointerEventData(EventSystem.current));
	}

	public static T Popup<T>() where T : ZalnoviaScreenBase
	{
		T popup = null;
		Assert.True(Until(() => (popup = UnityEngine.Object.FindObjectOfType<T>()) != null && popup.IsOpen && !GestureController.WaitingForScreens));
		return popup;
	}

	/// <summary>
	/// Puts the device on line with a server that signs the player in, links Facebook and answers each other request
	/// with answer(request) (null: refused). SignOut puts the server stand-in back.
	/// </summary>
	public static void SignIn(Func<RESTAPIRequest, Dictionary<string, object>> answer)
	{
		ZalnoviaBackend.Handler = request =>
		{
			Dictionary<string, object> reply = request.EndPoint.StartsWith("api/user/") ? new Dictionary<string, object> { { "userId", "player" } } : answer(request);
			if (reply != null)
			{
				request.Succeed(reply);
			}
			else
			{
				request.Fail(404, "Not found");
			}
		};
		ZalnoviaBackend.Connected = true;
		Game.LoginManager.SyncServer();
		Game.LoginManager.Associate(ZalnoviaSocial.ESocialProvider.k_eFacebook, "code");
	}

	public static void SignOut()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
	}

	/// <summary>Blows the truck up, as a blast's death trigger reaching its chassis does.</summary>
	public static void Explode()
	{
		CircleCollider2D blast = new GameObject("Blast").AddComponent<CircleCollider2D>();
		blast.tag = "ExplosionDeathTrigger";
		Truck.TransformNear.SendMessage("OnTriggerEnter2D", blast);
	}

	/// <summary>Crashes the truck at x and goes from the respawn popup to the results.</summary>
	public static UIResultsSP CrashAt(Component hud, float x)
	{
		Hold(hud, "Gas");
		DriveTo(x);
		Until(() => false, 2);
		Hold(hud, "Gas", false);
		Explode();
		Popup<UIRespawn>();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Assert.True(Until(() => Game.ScreenManager.CurrentScreen is UIResultsSP && !GestureController.WaitingForScreens));
		return (UIResultsSP)Game.ScreenManager.CurrentScreen;
	}

	/// <summary>Puts the truck's chassis at x on the ground, as the physics would have driven it there.</summary>
	public static void DriveTo(float x)
	{
		Transform chassis = Truck.TransformNear;
		chassis.position = new Vector3(x, 1f + GroundHeight(x), chassis.position.z);
	}

	static float GroundHeight(float x)
	{
		int index = Game.Level.GetSectionIndexFromPosition(x);
		return index < 0 ? 0f : Game.Level.LevelSections[index].GetHeight(x);
	}
}
