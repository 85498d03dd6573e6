/*
 * Spreads the characters of a UI Text apart by shifting each character's quad horizontally.
 * ModifyMesh pulls the triangle stream, offsets it in ModifyVertices, then rebuilds the helper
 * from it. ModifyVertices assumes six consecutive vertices per character, in text order, with one
 * extra slot between lines. It shifts each line according to the Text's horizontal alignment.
 */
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
				// Vertices are marked dirty only on a real change, which triggers a mesh rebuild
				// that runs ModifyMesh again.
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
				// The helper is cleared and refilled from the modified triangle stream, six
				// vertices per character quad.
				vh.Clear();
				vh.AddUIVertexTriangleStream(list);
			}
		}

		public void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}
			Text textComponent = GetComponent<Text>();
			if (textComponent == null)
			{
				Debug.LogWarning("LetterSpacing: Missing Text component");
				return;
			}
			string[] lines = textComponent.text.Split('\n');
			Vector3 offset = default(Vector3);
			// The step scales with font size. For example, spacing 10 at font size 40 adds 4 units
			// per character.
			float letterStep = spacing * (float)textComponent.fontSize / 100f;
			float alignmentFactor = 0f;
			int charIndex = 0;
			// Left alignment shifts nothing, centre shifts back half of the added width, and right
			// alignment shifts back all of it.
			switch (textComponent.alignment)
			{
			case TextAnchor.UpperLeft:
			case TextAnchor.MiddleLeft:
			case TextAnchor.LowerLeft:
				alignmentFactor = 0f;
				break;
			case TextAnchor.UpperCenter:
			case TextAnchor.MiddleCenter:
			case TextAnchor.LowerCenter:
				alignmentFactor = 0.5f;
				break;
			case TextAnchor.UpperRight:
			case TextAnchor.MiddleRight:
			case TextAnchor.LowerRight:
				alignmentFactor = 1f;
				break;
			}
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				// For example, a five-character centred line with step 4 gets lineShift 8. Its
				// characters then move by -8, -4, 0, 4 and 8.
				float lineShift = (float)(line.Length - 1) * letterStep * alignmentFactor;
				for (int j = 0; j < line.Length; j++)
				{
					int vertexIndex0 = charIndex * 6;
					int vertexIndex1 = charIndex * 6 + 1;
					int vertexIndex2 = charIndex * 6 + 2;
					int vertexIndex3 = charIndex * 6 + 3;
					int vertexIndex4 = charIndex * 6 + 4;
					int vertexIndex5 = charIndex * 6 + 5;
					// The pass stops once the stream runs out of vertices for the current
					// character.
					if (vertexIndex5 > verts.Count - 1)
					{
						return;
					}
					UIVertex vertex0 = verts[vertexIndex0];
					UIVertex vertex1 = verts[vertexIndex1];
					UIVertex vertex2 = verts[vertexIndex2];
					UIVertex vertex3 = verts[vertexIndex3];
					UIVertex vertex4 = verts[vertexIndex4];
					UIVertex vertex5 = verts[vertexIndex5];
					offset = Vector3.right * (letterStep * (float)j - lineShift);
					vertex0.position += offset;
					vertex1.position += offset;
					vertex2.position += offset;
					vertex3.position += offset;
					vertex4.position += offset;
					vertex5.position += offset;
					verts[vertexIndex0] = vertex0;
					verts[vertexIndex1] = vertex1;
					verts[vertexIndex2] = vertex2;
					verts[vertexIndex3] = vertex3;
					verts[vertexIndex4] = vertex4;
					verts[vertexIndex5] = vertex5;
					charIndex++;
				}
				// This skips the slot the code counts for the newline between lines.
				charIndex++;
			}
		}
	}
}
