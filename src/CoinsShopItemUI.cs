/*
 * Fills one coins-shop entry from a ShopItem. The cost comes from Saves by the in-app id, and the
 * badge and count labels are set on children found by name.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinsShopItemUI : MonoBehaviour 
{
	public CoinsShopItemUI()
	{
		
	}

	//--------------------------------------
	//
	// sets information to the item in coins shop 
	//
	//----------------------------------------
	public void setItemInfo(ShopItem si)
	{
		Text costLabel = transform.Find("costLabel").GetComponent<Text>();
		costLabel.text = Saves.getCost(si.inapp_id);


		Text saleLabel = transform.Find("saleLabel").GetComponent<Text>();
		saleLabel.text = si.item_badge_text_id;

		Text countLabel = transform.Find("countLabel").GetComponent<Text>();
		countLabel.text = si.item_number.ToString();
	}

}
