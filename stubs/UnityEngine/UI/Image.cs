// Stand-in for UnityEngine.UI.Image and RawImage (Unity UI): the sprite or texture shown, the fill and the UV rectangle; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField]
		Sprite m_Sprite;
		[SerializeField]
		float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				m_Sprite = value;
				SetVerticesDirty();
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				m_FillAmount = Mathf.Clamp01(value);
				SetVerticesDirty();
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField]
		Texture m_Texture;
		[SerializeField]
		Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture
		{
			get { return m_Texture; }
			set
			{
				m_Texture = value;
				SetVerticesDirty();
			}
		}

		public Rect uvRect
		{
			get { return m_UVRect; }
			set
			{
				m_UVRect = value;
				SetVerticesDirty();
			}
		}
	}
}
