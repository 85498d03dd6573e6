/*
 * Tests three level pieces built by hand. A loop section switches a lane between states A and B as
 * a truck on that lane passes. A car-crushing section shows one stack chosen by index. A platform
 * bridge places its start, middle and end pieces and its ground edge from a length. The helpers
 * make child objects and colliders tagged and layered as player or opponent trucks.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Level pieces: the loop that swaps a lane's state, the car-crushing stacks, the platform bridge's layout.</summary>
public class LevelPieceTests : SceneTest
{
	static GameObject Child(GameObject parent, string name)
	{
		// The child is set with worldPositionStays false, so its local position starts at zero
		// under the parent.
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// <summary>
	/// The layer name decides which lane's state the loop swaps: "Player Near" swaps the player's
	/// lane and "Opponent Far" the opponent's.
	/// </summary>
	static Collider2D Truck(string layer)
	{
		BoxCollider2D collider = Make<BoxCollider2D>("Truck");
		collider.tag = "TruckCollider";
		collider.gameObject.layer = LayerMask.NameToLayer(layer);
		return collider;
	}

	[Fact]
	public void LoopSwapsALanesStateWhenItsTruckPasses()
	{
		// Built inactive and then woken, as a section prefab is instantiated with its references set.
		GameObject root = new GameObject("Loop");
		root.SetActive(false);
		LoopSection loop = root.AddComponent<LoopSection>();
		loop.m_playerStateA = Child(root, "PlayerA");
		loop.m_playerStateB = Child(root, "PlayerB");
		loop.m_opponentStateA = Child(root, "OpponentA");
		loop.m_opponentStateB = Child(root, "OpponentB");
		root.SetActive(true);
		// On waking, the player's lane shows state A only.
		Assert.True(loop.m_playerStateA.activeSelf);
		Assert.False(loop.m_playerStateB.activeSelf);

		Collider2D player = Truck("Player Near");
		root.SendMessage("OnTriggerEnter2D", player);
		Assert.Equal(LoopSection.State.B, loop.PlayerState);
		Assert.False(loop.m_playerStateA.activeSelf);
		Assert.True(loop.m_playerStateB.activeSelf);
		// The player's pass leaves the opponent's lane in state A.
		Assert.True(loop.m_opponentStateA.activeSelf);

		// The same pass keeps touching the trigger: no swap back until the 1.5 s reset has run out.
		root.SendMessage("OnTriggerStay2D", player);
		// Sixty frames are still short of the reset, so touching again keeps state B. The forty
		// frames that follow pass the reset, and the next touch swaps back to A.
		Frames(60);
		root.SendMessage("OnTriggerStay2D", player);
		Assert.Equal(LoopSection.State.B, loop.PlayerState);
		Frames(40);
		root.SendMessage("OnTriggerStay2D", player);
		Assert.Equal(LoopSection.State.A, loop.PlayerState);

		root.SendMessage("OnTriggerEnter2D", Truck("Opponent Far"));
		Assert.Equal(LoopSection.State.B, loop.OpponentState);
		Assert.True(loop.m_opponentStateB.activeSelf);
		// The opponent's pass swaps only the opponent's state, and the player's lane stays in A.
		Assert.Equal(LoopSection.State.A, loop.PlayerState);
	}

	[Fact]
	public void CarCrushingShowsOneStackAndFallsBackToTheLast()
	{
		CarCrushingSection section = Make<CarCrushingSection>();
		List<GameObject> stacks = new List<GameObject>();
		for (int i = 0; i < 3; ++i)
		{
			stacks.Add(Child(section.gameObject, "Stack" + i));
			section.m_configurations.Add(new CarCrushingSection.Configuration { m_gameObject = stacks[i] });
		}

		section.SetConfiguration(1);
		Assert.Equal(new[] { false, true, false }, stacks.ConvertAll(s => s.activeSelf));
		// Index 7 is past the three configurations, so the last stack is shown and the others are
		// hidden.
		section.SetConfiguration(7);
		Assert.Equal(new[] { false, false, true }, stacks.ConvertAll(s => s.activeSelf));

		section.m_configurations.Clear();
		// With no configurations, the call logs a warning instead of throwing.
		section.SetConfiguration(0);
		Assert.Contains("Warning: No car crushing configurations found on CarCrushingSection", m_log);
	}

	[Fact]
	public void PlatformBridgeLaysOutItsPiecesAndGround()
	{
		PlatformBridgeSection bridge = Make<PlatformBridgeSection>();
		EdgeCollider2D ground = bridge.gameObject.AddComponent<EdgeCollider2D>();
		bridge.m_start = Child(bridge.gameObject, "Start");
		bridge.m_middle = Child(bridge.gameObject, "Middle");
		bridge.m_end = Child(bridge.gameObject, "End");

		// With length 10, start sits at 0.15 and end at 10 − 0.15 = 9.85. The middle begins where
		// start does and is scaled to 9.85 − 0.15 = 9.7. The ground edge runs from (0, −100) up to
		// (0, 0), across to (10, 0) and down to (10, −100).
		bridge.SetLength(10f);
		Assert.Equal(new Vector3(0.15f, 0f, 0f), bridge.m_start.transform.localPosition);
		Assert.Equal(new Vector3(9.85f, 0f, 0f), bridge.m_end.transform.localPosition);
		Assert.Equal(new Vector3(0.15f, 0f, 0f), bridge.m_middle.transform.localPosition);
		Assert.Equal(9.7f, bridge.m_middle.transform.localScale.x, 4);
		Assert.Equal(new[] { new Vector2(0f, -100f), Vector2.zero, new Vector2(10f, 0f), new Vector2(10f, -100f) }, ground.points);
	}
}
