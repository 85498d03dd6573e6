using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints vertices from bottomColor to topColor across the mesh bounds. In Horizontal mode,
/// bottomColor is on the left and topColor on the right.
/// </summary>
public class Gradient : BaseMeshEffect
{
	public enum Direction
	{
		Vertical,
		Horizontal
	}

	public Direction m_direction;

	public Color32 topColor = Color.white;

	public Color32 bottomColor = Color.black;

	public override void ModifyMesh(VertexHelper helper)
	{
		if (IsActive() && helper.currentVertCount != 0)
		{
			List<UIVertex> list = new List<UIVertex>();
			helper.GetUIVertexStream(list);
			float y;
			UIVertex uIVertex = list[0];
			y = uIVertex.position.y;
			float y2;
			UIVertex uIVertex2 = list[0];
			y2 = uIVertex2.position.y;
			float x;
			UIVertex uIVertex3 = list[0];
			x = uIVertex3.position.x;
			float x2;
			UIVertex uIVertex4 = list[0];
			x2 = uIVertex4.position.x;
			// Finds the bounding box. Every vertex starts at the first one, so the else-if never
			// misses a new minimum.
			for (int i = 1; i < list.Count; i++)
			{
				UIVertex uIVertex5 = list[i];
				float y3 = uIVertex5.position.y;
				if (y3 > y2)
				{
					y2 = y3;
				}
				else if (y3 < y)
				{
					y = y3;
				}
				UIVertex uIVertex6 = list[i];
				float x3 = uIVertex6.position.x;
				if (x3 > x2)
				{
					x2 = x3;
				}
				else if (x3 < x)
				{
					x = x3;
				}
			}
			float num = Mathf.Max(y2 - y, Mathf.Epsilon);
			float num2 = Mathf.Max(x2 - x, Mathf.Epsilon);
			UIVertex vertex = default(UIVertex);
			for (int j = 0; j < helper.currentVertCount; j++)
			{
				helper.PopulateUIVertex(ref vertex, j);
				if (m_direction == Direction.Vertical)
				{
					// t is 0 at the lowest vertex and 1 at the highest, and Color32.Lerp clamps
					// it.
					vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - y) / num);
				}
				else
				{
					vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.x - x) / num2);
				}
				helper.SetUIVertex(vertex, j);
			}
		}
	}
}
