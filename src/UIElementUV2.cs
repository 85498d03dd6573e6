/*
 * Writes a second UV channel (uv1) that maps each vertex's position into the graphic's own
 * bounding box. ModifyMesh first scans the triangle stream for the min and max of x and y, then
 * rewrites uv1 for every vertex in the helper. Without forceSquare, each axis is stretched to 0..1
 * independently. With forceSquare, both axes share the larger extent and are centred on 0.5.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIElementUV2 : BaseMeshEffect
{
	public bool forceSquare;

	public override void ModifyMesh(VertexHelper helper)
	{
		if (IsActive() && helper.currentVertCount != 0)
		{
			List<UIVertex> list = new List<UIVertex>();
			helper.GetUIVertexStream(list);
			float minX = list[0].position.x;
			float maxX = list[0].position.x;
			float centreX = list[0].position.x;
			float minY = list[0].position.y;
			float maxY = list[0].position.y;
			float centreY = list[0].position.y;
			for (int i = 1; i < list.Count; i++)
			{
				float vertexX = list[i].position.x;
				if (vertexX > maxX)
				{
					maxX = vertexX;
				}
				else if (vertexX < minX)
				{
					minX = vertexX;
				}
				float vertexY = list[i].position.y;
				if (vertexY > maxY)
				{
					maxY = vertexY;
				}
				else if (vertexY < minY)
				{
					minY = vertexY;
				}
			}
			// The extents serve as divisors below. For example, with minX -50 and maxX 50, a
			// vertex at x 0 gets uv1.x 0.5.
			float width = maxX - minX;
			float height = maxY - minY;
			centreX = minX + width / 2f;
			centreY = minY + height / 2f;
			// Both divisors become the larger extent. With width 100 and height 200,
			// both divisors become 200, and x spans uv 0.25 to 0.75.
			if (forceSquare)
			{
				width = (height = Mathf.Max(width, height));
			}
			UIVertex vertex = default(UIVertex);
			for (int j = 0; j < helper.currentVertCount; j++)
			{
				helper.PopulateUIVertex(ref vertex, j);
				if (forceSquare)
				{
					// Measuring from the centre keeps the shorter axis symmetric about 0.5 once
					// both divisors are equal.
					vertex.uv1.x = (vertex.position.x - centreX) / width + 0.5f;
					vertex.uv1.y = (vertex.position.y - centreY) / height + 0.5f;
				}
				else
				{
					// Without forceSquare, min maps to 0 and max maps to 1 on each axis
					// separately.
					vertex.uv1.x = (vertex.position.x - minX) / width;
					vertex.uv1.y = (vertex.position.y - minY) / height;
				}
				helper.SetUIVertex(vertex, j);
			}
		}
	}
}
