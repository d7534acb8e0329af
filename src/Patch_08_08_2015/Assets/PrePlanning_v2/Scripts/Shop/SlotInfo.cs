/*
 * Wraps an inventory slot prefab with cached references to its images, button and held item.
 * create builds an empty slot with the plus and squared frame shown, name and lock hidden, and
 * click listeners cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotInfo {
	public GameObject go;
	public Image itemSlotSquared,
	itemSlot;
	public Image plus;
	public RectTransform rt;
	public Button btn;
	public ItemUI item;
	public SlotInfo () {

	}

	public static SlotInfo create () {
		SlotInfo sInfo = new SlotInfo ();

		sInfo.go = PrefabWorkController.Instantiate ("Prefabs/elements/InventorySlot");
		sInfo.rt = sInfo.go.GetComponent<RectTransform> ();
		sInfo.plus = sInfo.go.transform.FindChild ("plus").GetComponent<Image> ();
		sInfo.itemSlotSquared = sInfo.go.transform.FindChild ("itemSlotSquared").GetComponent<Image> ();
		sInfo.itemSlot = sInfo.go.transform.FindChild ("itemSlot").GetComponent<Image> ();
		sInfo.rt.anchoredPosition = new Vector2 (0, 0);
		sInfo.plus.gameObject.SetActive (true);
		sInfo.itemSlotSquared.gameObject.SetActive(true);
		sInfo.go.transform.FindChild ("nameLabel").gameObject.SetActive (false);
		sInfo.go.transform.FindChild ("locked").gameObject.SetActive (false);
		sInfo.btn = sInfo.go.GetComponent<Button> ();
		sInfo.btn.onClick.RemoveAllListeners ();

		return sInfo;
	}

	public void SetItem (ItemUI _item) {
		// The previous item is destroyed first, so a slot holds at most one; the plus shows only
		// while the slot is empty.
		destroyItem ();
		item = _item;
		plus.gameObject.SetActive (false);
	}

	public void destroyItem () {
		if (item != null) {
			// Destroys the item's whole GameObject, not just the ItemUI component.
			Object.Destroy (item.gameObject);
		}
		item = null;
		plus.gameObject.SetActive (true);
	}
}
