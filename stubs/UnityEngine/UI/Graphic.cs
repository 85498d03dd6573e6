// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, BaseMeshEffect, VertexHelper and UIVertex (Unity UI): a UI element's colour and material, and the vertex stream that mesh effects change.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv1;
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static readonly Material s_defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };

		[SerializeField]
		protected Material m_Material;
		[SerializeField]
		Color m_Color = Color.white;

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				m_Color = value;
				SetVerticesDirty();
			}
		}

		/// <summary>The material set, else the default UI material that all graphics share.</summary>
		public virtual Material material
		{
			get { return m_Material != null ? m_Material : s_defaultMaterial; }
			set { m_Material = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		/// <summary>Marks the mesh for a rebuild; the stand-in draws nothing, so nothing is rebuilt.</summary>
		public virtual void SetVerticesDirty()
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		protected Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}

		public abstract void ModifyMesh(VertexHelper vh);

		protected override void OnEnable()
		{
			graphic?.SetVerticesDirty();
		}

		protected override void OnDisable()
		{
			graphic?.SetVerticesDirty();
		}
	}

	/// <summary>The vertices and triangle indices of a UI mesh being built.</summary>
	public class VertexHelper
	{
		readonly List<UIVertex> m_vertices = new List<UIVertex>();
		readonly List<int> m_indices = new List<int>();

		public int currentVertCount
		{
			get { return m_vertices.Count; }
		}

		public void Clear()
		{
			m_vertices.Clear();
			m_indices.Clear();
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = m_vertices[i];
		}

		public void SetUIVertex(UIVertex vertex, int i)
		{
			m_vertices[i] = vertex;
		}

		/// <summary>Adds four corners as two triangles.</summary>
		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = m_vertices.Count;
			m_vertices.AddRange(verts);
			m_indices.AddRange(new[] { start, start + 1, start + 2, start + 2, start + 3, start });
		}

		/// <summary>Adds a stream of triangles, three vertices each.</summary>
		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			int start = m_vertices.Count;
			m_vertices.AddRange(verts);
			for (int i = 0; i < verts.Count; ++i)
			{
				m_indices.Add(start + i);
			}
		}

		/// <summary>The triangles as a stream: the vertex of each index in turn.</summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int index in m_indices)
			{
				stream.Add(m_vertices[index]);
			}
		}
	}
}
