/*
 * Builds an item reference screen that lists ships, bombs and obstacles as three labelled sections
 * in one scrolling view. Initialize fills a single reused dictionary for each category and hands
 * it to addItems, which lays the entries out in a two-column grid and returns how far down the
 * section ends. That returned offset places the next section's label and becomes the next
 * section's start, so the sections must be built in this order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemsInfo : Window {
	public Text title;
	public Image scroll;
	public Text monstersLabel;
	public Text bombsLabel;
	public Text obstaclesLabel;
	
	/// <summary>
	/// Slot prefab loaded in Initialize; addItems instantiates it, so it has to be loaded before
	/// any section is added.
	/// </summary>
	GameObject infosItemSlotPref;

	public Sprite lakeSprite;
	public Sprite borderVertSprite;

	public override IEnumerator Initialize () {
		yield return StartCoroutine(base.Initialize()); 
			
		monstersLabel.text = Localization.localize("str_shop_monsters");
		bombsLabel.text = Localization.localize("str_shop_bombs");
		obstaclesLabel.text = Localization.localize("str_obstacle");
		title.text = Localization.localize("str_item_infos");

		infosItemSlotPref = (GameObject)Resources.Load("Prefabs/elements/infosItemSlot");
		
		// The monsters header sits at y -150, and the first grid starts at offset 200, just below
		// it.
		monstersLabel.rectTransform.anchoredPosition = new Vector2(0, -150);
			
		Dictionary<string, VirtualShopItem> items = new Dictionary<string, VirtualShopItem>();

		fillShipTypes(items);
		int displasement = addItems(items, 200);

		// Each header goes 90 units below the previous section's end, and its grid starts 130
		// units down, which leaves 40 below the header.
		bombsLabel.rectTransform.anchoredPosition = new Vector2(0, -displasement-90);
		
		fillBombTypes(items);
		displasement = addItems(items, displasement + 130);

		obstaclesLabel.rectTransform.anchoredPosition = new Vector2(0, -displasement-90);

		fillObstaclesTypes(items);
		displasement = addItems(items, displasement + 130);

		yield return null;
	}


	/// <summary>
	/// Each fill method clears the shared dictionary first, so a section holds only its own
	/// entries, and a repeated key would make Add throw.
	/// </summary>
	void fillShipTypes(Dictionary<string, VirtualShopItem> items){
		items.Clear();
		
		items.Add("ship1_1", ConfigManager.instance.getVirtualItemForId("ship1_1"));
		items.Add("ship2_1", ConfigManager.instance.getVirtualItemForId("ship2_1"));
		items.Add("ship3_1", ConfigManager.instance.getVirtualItemForId("ship3_1"));
		items.Add("ship4_1", ConfigManager.instance.getVirtualItemForId("ship4_1"));
		items.Add("ship5_1", ConfigManager.instance.getVirtualItemForId("ship5_1"));
	}


	void fillBombTypes(Dictionary<string, VirtualShopItem> items){
		items.Clear();
		
		items.Add("bomb1_1", ConfigManager.instance.getVirtualItemForId("bomb1_1"));
		items.Add("bomb2_1", ConfigManager.instance.getVirtualItemForId("bomb2_1"));
		items.Add("bomb3_1", ConfigManager.instance.getVirtualItemForId("bomb3_1"));
		items.Add("bomb4_1", ConfigManager.instance.getVirtualItemForId("bomb4_1"));
		items.Add("bomb5_1", ConfigManager.instance.getVirtualItemForId("bomb5_1"));
	}


	void fillObstaclesTypes(Dictionary<string, VirtualShopItem> items){
		items.Clear();
		
		items.Add("lake4", ConfigManager.instance.getVirtualItemForId("lake4"));
		items.Add("borderVert5", ConfigManager.instance.getVirtualItemForId("borderVert10"));
	}

	

	/// <summary>
	/// Lays the slots out two per row, 120 units apart, starting at the given vertical offset. It
	/// returns the offset where the following section may begin.
	/// </summary>
	int addItems(Dictionary<string, VirtualShopItem> items, int displasement = 0){
		int counter = 0;

		foreach (KeyValuePair<string, VirtualShopItem> pair in items) {
			GameObject slot = Instantiate(infosItemSlotPref);
			slot.transform.SetParent(scroll.gameObject.transform, false);
			RectTransform slotRT = slot.GetComponent<RectTransform>();

			int ind_y = counter / 2;
			// This gives -1 for even counters and 0 for odd ones, so (ind_x + 0.5) * 305 puts them
			// at x -152.5 and 152.5. With counter 3 and displacement 200, ind_y is 1 and the slot
			// lands at (152.5, -360).
			int ind_x = counter % 2 - 1;
			
			Vector2 pos = new Vector2( (ind_x + 0.5f)*305, -(ind_y)*120 - 40 - displasement);
			slotRT.anchoredPosition = pos;

			GameObject item = null;
			RectTransform itemSlotRT = slot.transform.Find("itemSlot").GetComponent<RectTransform>();

			// Obstacles are centred in the slot, sized to its width and drawn at double scale;
			// other items sit at the slot's origin at 0.55 scale.
			if(pair.Value.isObstacle){
				item = PrefabWorkController.Instantiate("Prefabs/elements/ObstaclePref");
				item.transform.SetParent(itemSlotRT.transform, false);
				ObstacleUI itemUI = item.GetComponent<ObstacleUI>();
				itemUI.setItemInfo(pair.Value);

				itemUI.rt.anchoredPosition = new Vector2(itemSlotRT.sizeDelta.x/2, -itemSlotRT.sizeDelta.y/2);
				itemUI.setSlotSize(itemSlotRT.sizeDelta.x);
				item.transform.localScale = new Vector3(2f, 2f, 2f);
			}
			else{
				item = PrefabWorkController.Instantiate("Prefabs/elements/ItemPrefab");
				item.transform.SetParent(itemSlotRT.transform, false);
				VirtualShopItemUI itemUI = item.GetComponent<VirtualShopItemUI>();
				itemUI.setItemInfo(pair.Value);

				itemUI.rt.anchoredPosition = new Vector2(0, 0);
				item.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
			}

			// The description key is built from the item's own item_id, not from the dictionary
			// key.
			slot.transform.Find("infoLabel").GetComponent<Text>().text = Localization.localize("str_item_info_"+pair.Value.item_id);

			// The scroll content is resized after every slot, so its height follows the lowest row
			// so far plus 1.5 rows of margin.
			scroll.rectTransform.sizeDelta = new Vector2(scroll.rectTransform.rect.width, (ind_y+2.5f)*120 + displasement);

			counter ++;
		}

		// For five items starting at 200 this returns 2 * 120 + 80 + 200 = 520; the integer
		// division counts only complete pairs of slots.
		return (counter/2)*120 + 80 + displasement;
	}
}
