using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The garage's cosmetics: which hub, mascot and paint job each truck wears, which items the player owns, the item
/// picked in the garage for a look before it is bought or worn, buying with Workshop currency through the server,
/// the wear changes still to be sent, and the multipliers that worn items and complete sets give.
/// </summary>
public class CustomisationManager : MonoBehaviour
{
	#region Constants

	/// <summary>The player prefs key of the owned items, a comma-separated list of item GUIDs.</summary>
	public const string k_unlockedItemsKey = "CustomisationUnlockedItems";
	public const string k_workshopCurrency = "Workshop";
	private const string k_buyEndPoint = "api/game/customisations/buy";
	private const string k_equipEndPoint = "api/game/customisations/equip";
	private const string k_defaultItemID = "Default";

	private static readonly CustomisationItem.Category[] s_categories =
	{
		CustomisationItem.Category.Hubs,
		CustomisationItem.Category.Mascots,
		CustomisationItem.Category.PaintJobs
	};

	#endregion

	#region Inspector

	public TruckLibrary m_truckLibrary;
	public CustomisationData m_data;

	#endregion

	#region Fields

	private HashSet<string> m_unlockedItems;
	private readonly Dictionary<CustomisationItem.Category, CustomisationItem> m_selectedItems = new Dictionary<CustomisationItem.Category, CustomisationItem>();
	private Truck m_selectionTruck;
	private readonly List<Truck> m_unsentTrucks = new List<Truck>();

	#endregion

	#region Ownership

	private HashSet<string> UnlockedItems
	{
		get
		{
			if (m_unlockedItems == null)
			{
				m_unlockedItems = new HashSet<string>();
				string saved = PlayerPrefs.GetString(k_unlockedItemsKey, string.Empty);
				foreach (string guid in saved.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					m_unlockedItems.Add(guid);
				}
			}
			return m_unlockedItems;
		}
	}

	/// <summary>Free items (the trucks' own looks) are owned from the start; the rest once bought or awarded.</summary>
	public bool IsItemUnlocked(CustomisationItem item)
	{
		if (item == null)
		{
			return false;
		}

		return item.m_price <= 0 || UnlockedItems.Contains(item.m_itemGUID);
	}

	public void UnlockItem(CustomisationItem item)
	{
		if (item == null || !UnlockedItems.Add(item.m_itemGUID))
		{
			return;
		}

		PlayerPrefs.SetString(k_unlockedItemsKey, string.Join(",", UnlockedItems));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// True when the hub, mascot and paint job of the set are all owned; with includeSelected, the items picked in
	/// the garage count as owned too.
	/// </summary>
	public bool IsSetComplete(CustomisationSet set, bool includeSelected)
	{
		if (set == null)
		{
			return false;
		}

		foreach (CustomisationItem.Category category in s_categories)
		{
			CustomisationItem item = set.GetItem(category);
			bool owned = IsItemUnlocked(item);
			if (!owned && includeSelected)
			{
				CustomisationItem selected = SelectedFor(Game.Player.LastPreviewedTruck, category);
				owned = selected != null && selected.m_itemGUID == item.m_itemGUID;
			}
			if (!owned)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>The truck whose sheet holds the item, or "" when none does.</summary>
	public string GetTruckName(string itemGUID)
	{
		CustomisationList list = m_data.GetListOfItem(itemGUID);
		return list != null ? list.TruckName : string.Empty;
	}

	#endregion

	#region Worn items

	/// <summary>The item the truck wears in that category; "Default" is the first row of its sheet.</summary>
	private CustomisationItem GetEquippedItem(Truck truck, CustomisationItem.Category category)
	{
		if (truck == null)
		{
			return null;
		}

		string itemID;
		switch (category)
		{
			case CustomisationItem.Category.Hubs:
				itemID = truck.EquippedHubID;
				break;
			case CustomisationItem.Category.Mascots:
				itemID = truck.EquippedMascotID;
				break;
			case CustomisationItem.Category.PaintJobs:
				itemID = truck.EquippedPaintJobID;
				break;
			default:
				return null;
		}

		CustomisationItem item = itemID == k_defaultItemID ? null : m_data.GetItem(itemID);
		if (item == null)
		{
			CustomisationList list = m_data.GetList(truck.Name);
			if (list != null && list.Items.Count > 0)
			{
				item = list.Items[0].GetItem(category);
			}
		}
		return item;
	}

	/// <summary>
	/// Picks the item on the previewed truck and shows it. An owned item is also worn: it goes into the truck's save,
	/// onto its controller if it has one, and into the changes to send.
	/// </summary>
	public void EquipItem(CustomisationItem item)
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		if (item == null || truck == null)
		{
			return;
		}

		Select(truck, item.m_category, item);

		if (IsItemUnlocked(item))
		{
			Wear(truck, item);
		}

		ShowSelection();
	}

	private void Wear(Truck truck, CustomisationItem item)
	{
		string current = null;
		switch (item.m_category)
		{
			case CustomisationItem.Category.Hubs:
				current = truck.EquippedHubID;
				truck.EquippedHubID = item.m_itemGUID;
				break;
			case CustomisationItem.Category.Mascots:
				current = truck.EquippedMascotID;
				truck.EquippedMascotID = item.m_itemGUID;
				break;
			case CustomisationItem.Category.PaintJobs:
				current = truck.EquippedPaintJobID;
				truck.EquippedPaintJobID = item.m_itemGUID;
				break;
		}

		if (current == item.m_itemGUID)
		{
			return;
		}

		if (!m_unsentTrucks.Contains(truck))
		{
			m_unsentTrucks.Add(truck);
		}

		ZalnoviaSaveManager<Save>.SaveLocal();

		if (truck.TruckController != null)
		{
			truck.ApplyItemToController(item);
		}
	}

	public bool HasUnsentCustomisationChanges()
	{
		return m_unsentTrucks.Count > 0;
	}

	/// <summary>
	/// Sends what each changed truck wears. The changes count as sent once asked for, whatever the answer: the save
	/// keeps them, and onComplete runs when the server has answered, or at once when there is nothing to send or no
	/// connection.
	/// </summary>
	public void SendCustomisationChanges(Action onComplete)
	{
		if (m_unsentTrucks.Count == 0)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}

		List<object> vehicles = new List<object>();
		foreach (Truck truck in m_unsentTrucks)
		{
			vehicles.Add(new Dictionary<string, object>
			{
				{ "vehicle", truck.Type.ToString() },
				{ "hubId", truck.EquippedHubID },
				{ "mascotId", truck.EquippedMascotID },
				{ "paintJobId", truck.EquippedPaintJobID }
			});
		}
		m_unsentTrucks.Clear();

		Dictionary<string, object> payload = new Dictionary<string, object> { { "vehicles", vehicles } };
		bool sent = Game.NetworkRequest(k_equipEndPoint, payload,
			response =>
			{
				if (onComplete != null)
				{
					onComplete();
				}
			},
			(statusCode, message) =>
			{
				Debug.LogError("[CustomisationManager] - Sending the customisation changes failed: " + statusCode + " " + message);
				if (onComplete != null)
				{
					onComplete();
				}
			});

		if (!sent && onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Buys the item with Workshop currency: the server is asked first, and only its yes unlocks the item, takes the
	/// price and puts the item on the truck. onComplete gets false when the player cannot afford it, is offline or the
	/// server refuses.
	/// </summary>
	public void BuyItem(CustomisationItem item, string truckName, Action<bool> onComplete)
	{
		if (item == null)
		{
			Complete(onComplete, false);
			return;
		}

		if (IsItemUnlocked(item))
		{
			Complete(onComplete, true);
			return;
		}

		Currency.Amount cost = new Currency.Amount(k_workshopCurrency, item.m_price);
		if (!Game.Currency.CanAfford(cost))
		{
			Complete(onComplete, false);
			return;
		}

		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			{ "vehicle", truckName },
			{ "customisationId", item.m_itemGUID }
		};

		bool sent = Game.NetworkRequest(k_buyEndPoint, payload,
			response =>
			{
				UnlockItem(item);
				Game.Currency.SpendOfflineCurrency(cost, Currency.PurchaseType.Customisation, item.m_itemGUID);

				Truck truck = m_truckLibrary.GetTruck(truckName);
				if (truck != null)
				{
					Wear(truck, item);
				}
				ShowSelection();
				Complete(onComplete, true);
			},
			(statusCode, message) =>
			{
				Debug.LogError("[CustomisationManager] - Buying " + item.m_itemGUID + " failed: " + statusCode + " " + message);
				Complete(onComplete, false);
			});

		if (!sent)
		{
			Complete(onComplete, false);
		}
	}

	private static void Complete(Action<bool> onComplete, bool success)
	{
		if (onComplete != null)
		{
			onComplete(success);
		}
	}

	#endregion

	#region Garage selection

	private void Select(Truck truck, CustomisationItem.Category category, CustomisationItem item)
	{
		if (m_selectionTruck != truck)
		{
			m_selectedItems.Clear();
			m_selectionTruck = truck;
		}
		m_selectedItems[category] = item;
	}

	/// <summary>The item picked for the truck in that category, or what it wears when nothing is picked.</summary>
	private CustomisationItem SelectedFor(Truck truck, CustomisationItem.Category category)
	{
		CustomisationItem item;
		if (truck != null && truck == m_selectionTruck && m_selectedItems.TryGetValue(category, out item))
		{
			return item;
		}
		return GetEquippedItem(truck, category);
	}

	public CustomisationItem GetSelectedItem(CustomisationItem.Category category)
	{
		return SelectedFor(Game.Player.LastPreviewedTruck, category);
	}

	/// <summary>The row of the previewed truck's sheet that holds the picked item, or -1.</summary>
	public int GetSelectedItemIndex(CustomisationItem.Category category)
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		CustomisationItem selected = SelectedFor(truck, category);
		CustomisationList list = truck != null ? m_data.GetList(truck.Name) : null;
		if (selected == null || list == null)
		{
			return -1;
		}

		for (int i = 0; i < list.Items.Count; ++i)
		{
			CustomisationSet set = list.Items[i];
			if (set != null && set.GetItem(category).m_itemGUID == selected.m_itemGUID)
			{
				return i;
			}
		}
		return -1;
	}

	public bool IsSelectedItemUnlocked(CustomisationItem.Category category)
	{
		return IsItemUnlocked(GetSelectedItem(category));
	}

	/// <summary>Picks what the previewed truck wears, in every category, and shows it.</summary>
	public void SelectEquippedItems()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		m_selectedItems.Clear();
		m_selectionTruck = truck;
		foreach (CustomisationItem.Category category in s_categories)
		{
			CustomisationItem item = GetEquippedItem(truck, category);
			if (item != null)
			{
				m_selectedItems[category] = item;
			}
		}
		ShowSelection();
	}

	/// <summary>Puts back what the previewed truck wears in one category, dropping an item only looked at.</summary>
	public void SelectEquippedItem(CustomisationItem.Category category)
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		CustomisationItem item = GetEquippedItem(truck, category);
		if (item != null)
		{
			Select(truck, category, item);
		}
		ShowSelection();
	}

	/// <summary>The garage switched to this category's tab: it keeps a pick for it and shows the truck with its picks.</summary>
	public void UpdatedSelectedItem(CustomisationItem.Category category)
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		CustomisationItem item = SelectedFor(truck, category);
		if (item != null)
		{
			Select(truck, category, item);
		}
		ShowSelection();
	}

	/// <summary>Forgets every pick, as the garage closes.</summary>
	public void RemoveSelectedItems()
	{
		m_selectedItems.Clear();
		m_selectionTruck = null;
	}

	/// <summary>Shows the previewed truck in the garage with the picked items.</summary>
	private void ShowSelection()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		if (truck == null)
		{
			return;
		}

		CustomisationItem paint = SelectedFor(truck, CustomisationItem.Category.PaintJobs);
		CustomisationItem mascot = SelectedFor(truck, CustomisationItem.Category.Mascots);
		CustomisationItem hub = SelectedFor(truck, CustomisationItem.Category.Hubs);
		Game.RenderTextureArea.ShowVehicle(truck.Name, truck.SelectedPrestigeLevel,
			paint != null ? paint.m_itemGUID : truck.EquippedPaintJobID,
			mascot != null ? mascot.m_itemGUID : truck.EquippedMascotID,
			hub != null ? hub.m_itemGUID : truck.EquippedHubID);
	}

	#endregion

	#region Multipliers

	/// <summary>
	/// The multiplier of the truck's hub: the picked one with useSelected, else the worn one; a hub not owned counts
	/// only with includeLocked.
	/// </summary>
	public int GetHubMultiplier(Truck truck, bool useSelected, bool includeLocked)
	{
		return ItemMultiplier(truck, CustomisationItem.Category.Hubs, useSelected, includeLocked);
	}

	public int GetMascotMultiplier(Truck truck, bool useSelected, bool includeLocked)
	{
		return ItemMultiplier(truck, CustomisationItem.Category.Mascots, useSelected, includeLocked);
	}

	public int GetPaintJobMultiplier(Truck truck, bool useSelected, bool includeLocked)
	{
		return ItemMultiplier(truck, CustomisationItem.Category.PaintJobs, useSelected, includeLocked);
	}

	/// <summary>
	/// The set's own multiplier when hub, mascot and paint job all come from one set and that set is complete (with
	/// useSelected, the picked items count, as owned).
	/// </summary>
	public int GetSetCompletionMultiplier(Truck truck, bool useSelected)
	{
		CustomisationItem hub = ItemFor(truck, CustomisationItem.Category.Hubs, useSelected);
		CustomisationItem mascot = ItemFor(truck, CustomisationItem.Category.Mascots, useSelected);
		CustomisationItem paint = ItemFor(truck, CustomisationItem.Category.PaintJobs, useSelected);
		if (hub == null || mascot == null || paint == null || hub.m_setGUID != mascot.m_setGUID || hub.m_setGUID != paint.m_setGUID)
		{
			return 0;
		}

		CustomisationSet set = m_data.GetSet(hub.m_setGUID);
		return IsSetComplete(set, useSelected) ? set.Multiplier : 0;
	}

	/// <summary>What the garage shows: the picked items' multipliers, owned or not, plus the set's.</summary>
	public int GetMultiplierTotalPreview(Truck truck)
	{
		return GetHubMultiplier(truck, true, true) + GetMascotMultiplier(truck, true, true) + GetPaintJobMultiplier(truck, true, true) + GetSetCompletionMultiplier(truck, true);
	}

	private CustomisationItem ItemFor(Truck truck, CustomisationItem.Category category, bool useSelected)
	{
		return useSelected ? SelectedFor(truck, category) : GetEquippedItem(truck, category);
	}

	private int ItemMultiplier(Truck truck, CustomisationItem.Category category, bool useSelected, bool includeLocked)
	{
		CustomisationItem item = ItemFor(truck, category, useSelected);
		if (item == null || (!includeLocked && !IsItemUnlocked(item)))
		{
			return 0;
		}
		return item.m_multiplier;
	}

	#endregion
}
