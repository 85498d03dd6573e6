/*
 * Tints a UI graphic's mesh with a two-colour gradient. ModifyMesh first scans the triangle stream
 * for the bounding box of all vertex positions. It then walks the helper's vertices and blends
 * bottomColor toward topColor by each vertex's normalised position along the chosen axis.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
			float minY = list[0].position.y;
			float maxY = list[0].position.y;
			float minX = list[0].position.x;
			float maxX = list[0].position.x;
			for (int i = 1; i < list.Count; i++)
			{
				float vertexY = list[i].position.y;
				if (vertexY > maxY)
				{
					maxY = vertexY;
				}
				else if (vertexY < minY)
				{
					minY = vertexY;
				}
				float vertexX = list[i].position.x;
				if (vertexX > maxX)
				{
					maxX = vertexX;
				}
				else if (vertexX < minX)
				{
					minX = vertexX;
				}
			}
			// Clamping to Epsilon keeps a flat mesh from dividing by zero. With minY -50 and maxY
			// 50, a vertex at y 0 gets t 0.5 and takes the midpoint colour.
			float height = Mathf.Max(maxY - minY, Mathf.Epsilon);
			float width = Mathf.Max(maxX - minX, Mathf.Epsilon);
			UIVertex vertex = default(UIVertex);
			for (int j = 0; j < helper.currentVertCount; j++)
			{
				helper.PopulateUIVertex(ref vertex, j);
				// Vertical blends from the lowest y to the highest. Horizontal blends from the
				// lowest x (bottomColor) to the highest x (topColor).
				if (m_direction == Direction.Vertical)
				{
					vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - minY) / height);
				}
				else
				{
					vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.x - minX) / width);
				}
				helper.SetUIVertex(vertex, j);
			}
		}
	}
}
