using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes each vertex's position within the mesh bounds into uv1, so a material can map across the
/// whole element.
/// </summary>
public class UIElementUV2 : BaseMeshEffect
{
	public bool forceSquare;

	public override void ModifyMesh(VertexHelper helper)
	{
		if (IsActive() && helper.currentVertCount != 0)
		{
			List<UIVertex> list = new List<UIVertex>();
			helper.GetUIVertexStream(list);
			float x;
			UIVertex uIVertex = list[0];
			x = uIVertex.position.x;
			float x2;
			UIVertex uIVertex2 = list[0];
			x2 = uIVertex2.position.x;
			float x3;
			UIVertex uIVertex3 = list[0];
			x3 = uIVertex3.position.x;
			float y;
			UIVertex uIVertex4 = list[0];
			y = uIVertex4.position.y;
			float y2;
			UIVertex uIVertex5 = list[0];
			y2 = uIVertex5.position.y;
			float y3;
			UIVertex uIVertex6 = list[0];
			y3 = uIVertex6.position.y;
			for (int i = 1; i < list.Count; i++)
			{
				UIVertex uIVertex7 = list[i];
				float x4 = uIVertex7.position.x;
				if (x4 > x2)
				{
					x2 = x4;
				}
				else if (x4 < x)
				{
					x = x4;
				}
				UIVertex uIVertex8 = list[i];
				float y4 = uIVertex8.position.y;
				if (y4 > y2)
				{
					y2 = y4;
				}
				else if (y4 < y)
				{
					y = y4;
				}
			}
			float num = x2 - x;
			float num2 = y2 - y;
			x3 = x + num / 2f;
			y3 = y + num2 / 2f;
			// Both divisors become the larger extent. With width 100 and height 200,
			// both divisors become 200, and x spans uv 0.25 to 0.75.
			if (forceSquare)
			{
				num = (num2 = Mathf.Max(num, num2));
			}
			UIVertex vertex = default(UIVertex);
			for (int j = 0; j < helper.currentVertCount; j++)
			{
				helper.PopulateUIVertex(ref vertex, j);
				if (forceSquare)
				{
					// Measured from the centre, so with equal divisors the shorter axis stays
					// centred on 0.5.
					vertex.uv1.x = (vertex.position.x - x3) / num + 0.5f;
					vertex.uv1.y = (vertex.position.y - y3) / num2 + 0.5f;
				}
				else
				{
					// Each axis is stretched independently to cover 0 to 1.
					vertex.uv1.x = (vertex.position.x - x) / num;
					vertex.uv1.y = (vertex.position.y - y) / num2;
				}
				helper.SetUIVertex(vertex, j);
			}
		}
	}
}
