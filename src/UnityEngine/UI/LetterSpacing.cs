using System.Collections.Generic;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/Letter Spacing", 14)]
	public class LetterSpacing : BaseMeshEffect
	{
		[SerializeField]
		private float m_spacing;

		protected LetterSpacing()
		{
		}

		public float spacing
		{
			get
			{
				return m_spacing;
			}
			set
			{
				if (m_spacing != value)
				{
					m_spacing = value;
					if (this.graphic != null)
					{
						this.graphic.SetVerticesDirty();
					}
				}
			}
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (IsActive())
			{
				List<UIVertex> list = new List<UIVertex>();
				vh.GetUIVertexStream(list);
				ModifyVertices(list);
				vh.Clear();
				// The stream is rebuilt as triangles because ModifyVertices moves the six vertices
				// of each quad in place.
				vh.AddUIVertexTriangleStream(list);
			}
		}

		public void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}
			Text component = GetComponent<Text>();
			if (component == null)
			{
				Debug.LogWarning("LetterSpacing: Missing Text component");
				return;
			}
			string[] array = component.text.Split('\n');
			Vector3 b = default(Vector3);
			// Spacing is in hundredths of the font size. With spacing 10 and size 40, each
			// character moves 4 units further than the one before.
			float num = spacing * (float)component.fontSize / 100f;
			float num2 = 0f;
			int num3 = 0;
			switch (component.alignment)
			{
			case TextAnchor.UpperLeft:
			case TextAnchor.MiddleLeft:
			case TextAnchor.LowerLeft:
				num2 = 0f;
				break;
			case TextAnchor.UpperCenter:
			case TextAnchor.MiddleCenter:
			case TextAnchor.LowerCenter:
				num2 = 0.5f;
				break;
			case TextAnchor.UpperRight:
			case TextAnchor.MiddleRight:
			case TextAnchor.LowerRight:
				num2 = 1f;
				break;
			}
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				// Shifts the line back by a fraction set by alignment, so its anchor stays put. A
				// centred 5-letter line with step 4 gives offsets -8, -4, 0, 4, 8.
				float num4 = (float)(text.Length - 1) * num * num2;
				for (int j = 0; j < text.Length; j++)
				{
					// Assumes six stream vertices (two triangles) per character, in text order.
					int num5 = num3 * 6;
					int num6 = num3 * 6 + 1;
					int num7 = num3 * 6 + 2;
					int num8 = num3 * 6 + 3;
					int num9 = num3 * 6 + 4;
					int num10 = num3 * 6 + 5;
					// Stops quietly when the mesh has fewer quads than the string has characters.
					if (num10 > verts.Count - 1)
					{
						return;
					}
					UIVertex value = verts[num5];
					UIVertex value2 = verts[num6];
					UIVertex value3 = verts[num7];
					UIVertex value4 = verts[num8];
					UIVertex value5 = verts[num9];
					UIVertex value6 = verts[num10];
					b = Vector3.right * (num * (float)j - num4);
					value.position += b;
					value2.position += b;
					value3.position += b;
					value4.position += b;
					value5.position += b;
					value6.position += b;
					verts[num5] = value;
					verts[num6] = value2;
					verts[num7] = value3;
					verts[num8] = value4;
					verts[num9] = value5;
					verts[num10] = value6;
					num3++;
				}
				// Skips the quad taken by the newline that Split removed.
				num3++;
			}
		}
	}
}
