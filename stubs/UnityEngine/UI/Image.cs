// Stand-in for UnityEngine.UI.Image, RawImage and Mask (Unity UI): the sprite or texture shown and how; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		public enum FillMethod
		{
			Horizontal,
			Vertical,
			Radial90,
			Radial180,
			Radial360
		}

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
				SetAllDirty();
			}
		}

		public Sprite overrideSprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public bool preserveAspect { get; set; }

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				m_FillAmount = Mathf.Clamp01(value);
				SetVerticesDirty();
			}
		}

		public override Texture mainTexture
		{
			get { return (overrideSprite ?? m_Sprite)?.texture; }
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
				SetAllDirty();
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

		public override Texture mainTexture
		{
			get { return m_Texture; }
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Mask : EventSystems.UIBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;
	}
}
