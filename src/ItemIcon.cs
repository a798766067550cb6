using UnityEngine;

/// <summary>
/// The sprite shown for an inventory item (MetagameConfiguration.icons).
/// </summary>
[System.Serializable]
public class ItemIcon {
	public PlayerInventoryItem item;
	public Sprite image;
}
