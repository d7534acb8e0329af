/*
 * Level-up popup that shows the player's new level and the bomb and ship items it makes available,
 * then may offer the rate-me popup when it closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelUp : Popup {
	public Text levelUpLabel;
	public Text awsomeLabel;
	public Text levelValueLabel;
	public Text okLabel;

	public Text avalibleNewItemsLabel;

	public GridLayoutGroup itemsGrid;

	public override void Start(){
		base.Start();

		levelUpLabel.text = Localization.localize("str_levelup");
		awsomeLabel.text = Localization.localize("str_levelup_text");
		okLabel.text = Localization.localize("str_ok");

		levelValueLabel.text = Saves.instance.getLevel().ToString();

		// Asks the config for items in the "bomb" and "ship" categories at the saved level; the
		// header and grid below depend on whether any come back.
		Dictionary<string, VirtualShopItem> availibleItems = ConfigManager.instance.getVirtualItemsForLevl(Saves.instance.getLevel(), true, new List<string>(){"bomb", "ship"});

		if(availibleItems.Count > 0){
			avalibleNewItemsLabel.text = Localization.localize("str_availible_new_items");
			foreach (KeyValuePair<string, VirtualShopItem> pair in availibleItems) {			
				GameObject slot = PrefabWorkController.Instantiate("Prefabs/elements/InventorySlot");
				slot.transform.SetParent(itemsGrid.gameObject.transform, false);

				// These slots are display-only: the plus and locked markers are hidden and the
				// button listeners are cleared, so tapping a slot does nothing.
				slot.transform.Find("plus").gameObject.SetActive(false);
				slot.transform.Find("nameLabel").gameObject.SetActive(false);
				slot.transform.Find("locked").gameObject.SetActive(false);

				slot.GetComponent<Button>().onClick.RemoveAllListeners();

				ItemUI itemUI = ItemUI.addItemUIToSlot(slot, pair.Value);
				// The name text is filled in even though nameLabel was deactivated above, so it
				// stays hidden.
				slot.transform.Find("nameLabel").GetComponent<Text>().text = itemUI.getLocalizedName();
			}
		}
		else{
			// With no items, the "new items" header is hidden and the grid stays empty.
			avalibleNewItemsLabel.gameObject.SetActive(false);
		}
	}

	public void okBtnClicked(){
		hideSelf(eTranslation.TranslationBottom);
		// The rate-me popup is pushed only while the server connection is OK and the player has
		// not yet clicked rate.
		if(ServerConnectManager.instance.isConnectionOk && !Saves.instance.getRateMeClicked()){
			WinManager.instance.PushWin("Prefabs/Popups/RaitMePopup", eTranslation.TranslationBottom);
		}
	}
}
