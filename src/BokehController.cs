using UnityEngine;

/// <summary>
/// A light point that the blur camera draws as an out-of-focus disc: it makes its own quad object, which
/// BlurZalnovia sizes, places and shows each frame, and signs up with the BlurZalnovia it finds.
/// </summary>
public class BokehController : MonoBehaviour
{
	/// <summary>With m_overrideGlobalValues, the disc grows from m_startSize to m_endSize instead of the blur's sizes.</summary>
	public bool m_overrideGlobalValues;
	public float m_startSize = 0.0f;
	public float m_endSize = 50.0f;

	[SerializeField] private Color32 m_color = new Color32(255, 255, 255, 255);

	private GameObject m_bokehObject;
	private Mesh m_bokehMesh;
	private readonly Vector3[] m_verts = new Vector3[4];
	private readonly Vector2[] m_uvs = new Vector2[4];
	private readonly Color32[] m_colors = new Color32[4];
	private readonly int[] m_triangles = new int[6];

	public GameObject BokehObject { get { return m_bokehObject; } }
	public Transform BokehTransform { get { return transform; } }
	public Mesh BokehMesh { get { return m_bokehMesh; } }
	public Vector3[] Verts { get { return m_verts; } }
	public Vector2[] UVs { get { return m_uvs; } }
	public Color32[] Colors { get { return m_colors; } }
	public int[] Triangles { get { return m_triangles; } }
	public Color32 BokehColor { get { return m_color; } }

	void Start()
	{
		BlurZalnovia blur = FindObjectOfType<BlurZalnovia>();
		if (blur == null)
		{
			enabled = false;
			return;
		}

		m_bokehMesh = new Mesh();
		m_bokehObject = new GameObject(name + "Bokeh", typeof(MeshFilter), typeof(MeshRenderer));
		m_bokehObject.GetComponent<MeshFilter>().sharedMesh = m_bokehMesh;
		m_bokehObject.GetComponent<MeshRenderer>().sharedMaterial = blur.m_bokehMaterial;
		m_bokehObject.SetActive(false);

		blur.AddBokehController(this);
	}

	void OnDestroy()
	{
		if (m_bokehObject)
		{
			Destroy(m_bokehObject);
		}
	}
}
