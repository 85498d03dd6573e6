using System;
using UnityEngine;

/// <summary>
/// One cosmetic item of a truck: a hub, mascot or paint job, built from a CustomisationSet row by its GetHub,
/// GetMascot or GetPaintJob. The three items of a row share the set GUID, name, asset, price and multiplier.
/// </summary>
[Serializable]
public class CustomisationItem
{
	public enum Category
	{
		None,
		Mascots,
		PaintJobs,
		Hubs
	}

	public string m_name;
	public string m_setGUID;
	public string m_itemGUID;
	public string m_assetID;
	public int m_multiplier;
	public int m_price;
	public int m_saleValue;
	public bool m_purchaseable;
	public bool m_visible;
	public Category m_category = Category.None;

	private Sprite m_thumbnailSprite;

	/// <summary>
	/// The item's picture, "[Asset]_[Category]_Thumb", loaded on first read: the row builders do not set it.
	/// </summary>
	public Sprite m_thumbnail
	{
		get
		{
			if (m_thumbnailSprite == null && !string.IsNullOrEmpty(m_assetID))
			{
				m_thumbnailSprite = ResourceManager.LoadResource<Sprite>(m_assetID + "_" + m_category + "_Thumb", true);
			}
			return m_thumbnailSprite;
		}
	}

	public string LocalisedName
	{
		get { return ZalnoviaCore.Localise(m_name); }
	}
}
