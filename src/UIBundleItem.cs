using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One item of an offer's bundle in the offer panel: a truck (drawn into the panel's render texture), a customisation
/// item (its picture) or a currency (its icon), with its name or, for more than one, the quantity.
/// </summary>
public class UIBundleItem : MonoBehaviour
{
	[SerializeField] private RawImage m_vehicleImage;
	[SerializeField] private Image m_icon;
	[SerializeField] private ZalnoviaText m_label;

	public void SetItem(OfferBundle.BundleItem item, RenderTextureArea.RenderTarget renderTarget)
	{
		bool isVehicle = item.m_type == OfferBundle.ItemType.Vehicle;
		m_vehicleImage.gameObject.SetActive(isVehicle);
		m_icon.gameObject.SetActive(!isVehicle);

		string name = item.m_name;
		switch (item.m_type)
		{
			case OfferBundle.ItemType.Vehicle:
			{
				Truck truck = Game.TruckLibrary.GetTruck(item.m_name);
				RenderTextureArea area = Game.RenderTextureArea;
				area.ShowVehicle(truck.Name, 0, string.Empty, string.Empty, string.Empty, false, renderTarget);
				m_vehicleImage.texture = renderTarget == RenderTextureArea.RenderTarget.Player ? area.PlayerRenderTexture
					: renderTarget == RenderTextureArea.RenderTarget.Opponent ? area.OpponentRenderTexture : area.PrestigeRenderTexture;
				name = truck.LocalisedNameForPrestigeLevel(0);
				break;
			}
			case OfferBundle.ItemType.Customisation:
			{
				CustomisationItem customisation = Game.CustomisationManager.m_data.GetItem(item.m_name);
				m_icon.sprite = customisation.m_thumbnail;
				name = customisation.LocalisedName;
				break;
			}
			case OfferBundle.ItemType.Currency:
				m_icon.sprite = Currency.GetCurrencyIcon(item.m_name);
				break;
		}

		// More than one of an item shows the quantity instead of the name.
		m_label.text = item.m_quantity > 1 ? item.m_quantity.ToString() : name;
	}
}
