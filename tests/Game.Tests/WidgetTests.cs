/*
 * Tests for the scroll list, its rows, the animated UI and the first-time-user spotlight.
 * MakeScrollRect builds a list whose content and row prefab are set before ItemCount is assigned,
 * and setting ItemCount is what builds and places the rows. IndexedRow and Cell stand in for real
 * rows and only record the indices the list hands them, so the assertions can read them back. The
 * spotlight test hides its overlay while choosing a target, then shows it to start placement and
 * the fade.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WidgetTests : SceneTest
{
	/// <summary>
	/// Keeps every index it is handed, in order. A repeated index therefore shows up as a second
	/// entry, as when the count drops from three to one.
	/// </summary>
	public class IndexedRow : ZalnoviaScrollerItem
	{
		public List<int> m_indices = new List<int>();

		protected override void OnIndexChanged(int index)
		{
			m_indices.Add(index);
		}
	}

	/// <summary>
	/// Keeps only the latest index. The -1 means no index has been handed yet.
	/// </summary>
	public class Cell : ZalnoviaScrollRectRow.RowItem
	{
		public int m_index = -1;

		public override void OnIndexChanged(int index)
		{
			m_index = index;
		}
	}

	/// <summary>
	/// The prefab's 50 height sets the row spacing. With three rows the content is 150 tall and the
	/// rows sit at y 0, -50 and -100.
	/// </summary>
	static ZalnoviaScrollRect MakeScrollRect(ZalnoviaScrollerItem rowPrefab)
	{
		ZalnoviaScrollRect scrollRect = Make<ZalnoviaScrollRect>("List");
		RectTransform content = new GameObject("Content").AddComponent<RectTransform>();
		content.SetParent(scrollRect.transform, false);
		scrollRect.content = content;
		((RectTransform)rowPrefab.transform).sizeDelta = new Vector2(200f, 50f);
		ScreenTests.SetField(scrollRect, "m_rowPrefab", rowPrefab);
		return scrollRect;
	}

	/// <summary>
	/// Passing false to SetParent keeps the child's local values, so it sits at its parent's
	/// origin.
	/// </summary>
	static T MakeChild<T>(Component parent, string name) where T : Component
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child.AddComponent<T>();
	}

	[Fact]
	public void ScrollRectMakesItsRowsAndHandsEachItsIndex()
	{
		ZalnoviaScrollRect scrollRect = MakeScrollRect(Make<IndexedRow>("Row"));

		scrollRect.ItemCount = 3;

		IndexedRow[] rows = scrollRect.content.GetComponentsInChildren<IndexedRow>();
		Assert.Equal(new[] { 0, 1, 2 }, rows.Select(r => r.Index));
		Assert.Equal(new[] { 0, 1, 2 }, rows.Select(r => r.m_indices.Single()));
		Assert.Equal(new[] { 0f, -50f, -100f }, rows.Select(r => ((RectTransform)r.transform).anchoredPosition.y));
		Assert.Equal(150f, scrollRect.content.sizeDelta.y);

		scrollRect.ItemCount = 1;
		// The surplus rows are deactivated rather than destroyed, so the array from before still
		// holds all three.
		Assert.Equal(new[] { true, false, false }, rows.Select(r => r.gameObject.activeSelf));
		Assert.Equal(new[] { 0, 0 }, rows[0].m_indices);
	}

	[Fact]
	public void ScrollRectRowsHandTheirItemsConsecutiveIndicesAndSnapStopsAtTheEnd()
	{
		ZalnoviaScrollRectRow row = Make<ZalnoviaScrollRectRow>("Row");
		// With two items a row, three items need two rows, and the cells get 0 to 3, one of them
		// past the item count.
		ScreenTests.SetField(row, "m_items", new ZalnoviaScrollRectRow.RowItem[] { MakeChild<Cell>(row, "Left"), MakeChild<Cell>(row, "Right") });
		ZalnoviaScrollRect scrollRect = MakeScrollRect(row);

		scrollRect.ItemCount = 3;

		Assert.Equal(new[] { 0, 1, 2, 3 }, scrollRect.content.GetComponentsInChildren<Cell>().Select(c => c.m_index));
		// Two rows of 50 in a view of 100 cannot scroll.
		scrollRect.Snap(2);
		Assert.Equal(0f, scrollRect.content.anchoredPosition.y);

		scrollRect.ItemCount = 8;
		// Eight items make four rows, 200 tall in a view of 100. Item 6 is in row 3 at offset 150,
		// but the snap stops at the 100 the view can reach, which is normalized position 0.
		scrollRect.Snap(6);
		Assert.Equal(100f, scrollRect.content.anchoredPosition.y);
		Assert.Equal(0f, scrollRect.verticalNormalizedPosition);
		// Another of the caller's lists starts at its first row.
		scrollRect.ItemViewIndex = 3;
		Assert.Equal(0f, scrollRect.content.anchoredPosition.y);
	}

	[Fact]
	public void AnimatedUIFiresATriggerAndCallsBackWhenTheClipEndsThenSleeps()
	{
		ZalnoviaAnimatedUI animatedUI = Make<ZalnoviaAnimatedUI>("Gas");
		Animator animator = animatedUI.GetComponent<Animator>();
		animator.runtimeAnimatorController = new RuntimeAnimatorController();
		bool finished = false;

		animatedUI.SetTrigger("Pressed", () => finished = true);
		Assert.True(animator.GetBool("Pressed"));
		// Sixty frames are not yet enough for the callback. It comes within the next thirty, after
		// which both the animator and the component are switched off.
		Frames(60);
		Assert.False(finished);

		Assert.True(FramesUntil(() => finished, 30));
		Assert.False(animator.enabled);
		Assert.False(animatedUI.enabled);

		// A callback that sets another trigger plays that animation in turn.
		bool chained = false;
		animatedUI.SetTrigger("Pressed", () => animatedUI.SetTrigger("Released", () => chained = true));
		Assert.True(FramesUntil(() => chained, 200));

		// Without a controller nothing can play, so the callback runs at once.
		bool atOnce = false;
		Make<ZalnoviaAnimatedUI>("Brake").SetTrigger("Pressed", () => atOnce = true);
		Assert.True(atOnce);
	}

	[Fact]
	public void FtueInputBlockerFindsItsTargetByTagAndFadesTheSpotlightInAndOut()
	{
		ZalnoviaScreenBase garage = Make<ZalnoviaScreenBase>("Garage");
		RectTransform target = MakeChild<RectTransform>(garage, "PlayButton");
		target.tag = "PlayButton";
		target.sizeDelta = new Vector2(100f, 50f);
		target.position = new Vector3(512f, 384f, 0f);

		ZalnoviaScreenBase overlay = Make<ZalnoviaScreenBase>("FTUE");
		overlay.EnableCanvas(false);
		FTUEInputBlocker blocker = MakeChild<FTUEInputBlocker>(overlay, "Spotlight");
		ZalnoviaImage image = MakeChild<ZalnoviaImage>(blocker, "Dim");
		ScreenTests.SetField(blocker, "m_images", new[] { image });
		blocker.ChangeTarget(new UITagNamesClass(UITagNames.Custom), "PlayButton");

		overlay.EnableCanvas(true);
		Frames(1);
		RectTransform spotlight = (RectTransform)blocker.transform;
		// The 100 by 50 button centred at (512, 384) spans 462 to 562 across and 359 to 409 up.
		// Dividing by the 1024 by 768 screen gives the anchors.
		Assert.Equal(new Vector2(462f / 1024f, 359f / 768f), spotlight.anchorMin);
		Assert.Equal(new Vector2(562f / 1024f, 409f / 768f), spotlight.anchorMax);
		Assert.True(image.color.a < 0.1f);
		Frames(30);
		Assert.Equal(0.5f, image.color.a, 3);

		// Hiding and showing the overlay again replays the fade. The alpha dips near zero before
		// the last frame and ends back at 0.5.
		overlay.EnableCanvas(false);
		overlay.EnableCanvas(true);
		List<float> alphas = new List<float>();
		for (int i = 0; i < 60; ++i)
		{
			Frames(1);
			alphas.Add(image.color.a);
		}
		Assert.True(alphas.Min() < 0.05f);
		Assert.True(alphas.IndexOf(alphas.Min()) < alphas.Count - 1);
		Assert.Equal(0.5f, alphas.Last(), 3);
	}
}
