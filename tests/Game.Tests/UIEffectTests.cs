using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>UI mesh effects that change a graphic's vertex stream, and the scrolling raw image.</summary>
public class UIEffectTests : SceneTest
{
	/// <summary>A mesh of one quad for each rectangle (x, y, width, height), as a graphic builds it.</summary>
	static VertexHelper Quads(params Rect[] rects)
	{
		VertexHelper vh = new VertexHelper();
		foreach (Rect r in rects)
		{
			UIVertex[] quad = new UIVertex[4];
			Vector2[] corners = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
			for (int i = 0; i < 4; ++i)
			{
				quad[i] = UIVertex.simpleVert;
				quad[i].position = corners[i];
			}
			vh.AddUIVertexQuad(quad);
		}
		return vh;
	}

	static List<UIVertex> Vertices(VertexHelper vh)
	{
		List<UIVertex> vertices = new List<UIVertex>();
		UIVertex vertex = default(UIVertex);
		for (int i = 0; i < vh.currentVertCount; ++i)
		{
			vh.PopulateUIVertex(ref vertex, i);
			vertices.Add(vertex);
		}
		return vertices;
	}

	static T Effect<T>() where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.AddComponent<Image>();
		return go.AddComponent<T>();
	}

	[Fact]
	public void GradientTintsFromBottomToTopOrLeftToRight()
	{
		global::Gradient gradient = Effect<global::Gradient>();
		gradient.topColor = new Color32(255, 0, 0, 255);
		gradient.bottomColor = new Color32(0, 0, 255, 255);
		VertexHelper vh = Quads(new Rect(0f, 0f, 10f, 20f));
		gradient.ModifyMesh(vh);
		List<UIVertex> vertices = Vertices(vh);
		Assert.Equal(gradient.bottomColor, vertices[0].color);
		Assert.Equal(gradient.topColor, vertices[1].color);
		Assert.Equal(gradient.topColor, vertices[2].color);

		gradient.m_direction = global::Gradient.Direction.Horizontal;
		vh = Quads(new Rect(0f, 0f, 10f, 20f), new Rect(10f, 0f, 10f, 20f));
		gradient.ModifyMesh(vh);
		vertices = Vertices(vh);
		Assert.Equal(gradient.bottomColor, vertices[0].color);
		Assert.Equal(new Color32(127, 0, 127, 255), vertices[2].color);
		Assert.Equal(gradient.topColor, vertices[6].color);
	}

	[Fact]
	public void GradientKeepsAFlatMeshVisible()
	{
		global::Gradient gradient = Effect<global::Gradient>();
		gradient.bottomColor = new Color32(0, 0, 255, 255);
		VertexHelper vh = Quads(new Rect(0f, 0f, 10f, 0f));
		gradient.ModifyMesh(vh);
		Assert.All(Vertices(vh), v => Assert.Equal(gradient.bottomColor, v.color));
	}

	[Fact]
	public void UIElementUV2MapsTheBoundsIntoTheSecondUVs()
	{
		UIElementUV2 effect = Effect<UIElementUV2>();
		VertexHelper vh = Quads(new Rect(0f, 0f, 100f, 200f));
		effect.ModifyMesh(vh);
		List<UIVertex> vertices = Vertices(vh);
		Assert.Equal(Vector2.zero, vertices[0].uv1);
		Assert.Equal(Vector2.one, vertices[2].uv1);

		// Forced square, the narrow side keeps its aspect about the centre.
		effect.forceSquare = true;
		vh = Quads(new Rect(0f, 0f, 100f, 200f));
		effect.ModifyMesh(vh);
		vertices = Vertices(vh);
		Assert.Equal(new Vector2(0.25f, 0f), vertices[0].uv1);
		Assert.Equal(new Vector2(0.75f, 1f), vertices[2].uv1);
	}

	[Fact]
	public void LetterSpacingSpreadsEachLineAboutItsAlignment()
	{
		GameObject label = new GameObject("Label");
		Text text = label.AddComponent<Text>();
		text.text = "AB\nC";
		text.fontSize = 40;
		text.alignment = TextAnchor.MiddleCenter;
		LetterSpacing spacing = label.AddComponent<LetterSpacing>();
		spacing.spacing = 10f;

		// One quad a character, the line break's included.
		VertexHelper vh = Quads(new Rect(0f, 0f, 10f, 10f), new Rect(10f, 0f, 10f, 10f), new Rect(20f, 0f, 10f, 10f), new Rect(0f, -20f, 10f, 10f));
		spacing.ModifyMesh(vh);
		List<UIVertex> stream = new List<UIVertex>();
		vh.GetUIVertexStream(stream);
		Assert.Equal(24, stream.Count);
		// A step of 4 (10 % of size 40); the two-letter line is centred, so -2 and +2; the break and the one-letter line stay.
		Assert.Equal(-2f, stream[0].position.x, 4);
		Assert.Equal(12f, stream[6].position.x, 4);
		Assert.Equal(20f, stream[12].position.x, 4);
		Assert.Equal(0f, stream[18].position.x, 4);
	}

	[Fact]
	public void RawImageScrollsInRealTimeEvenWhenPaused()
	{
		RawImageUVScroll scroll = Make<RawImageUVScroll>();
		scroll.m_speed = new Vector2(0.5f, 0.25f);
		RawImage image = scroll.GetComponent<RawImage>();
		Frames(30);
		Assert.Equal(0.25f, image.uvRect.x, 4);
		Assert.Equal(0.125f, image.uvRect.y, 4);
		Assert.Equal(1f, image.uvRect.width);

		Time.timeScale = 0f;
		Frames(30);
		Assert.Equal(0.5f, image.uvRect.x, 4);
	}
}
