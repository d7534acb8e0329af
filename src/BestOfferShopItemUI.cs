/*
 * Fills the labels of one shop offer from a ShopItem, finding each Text by child name.
 */
using UnityEngine;
using UnityEngine.UI;

public class BestOfferShopItemUI : MonoBehaviour 
{
	//--------------------------------------
	//
	// sets information to the subscription in coins shop 
	//
	//----------------------------------------
	public void setItemInfo(ShopItem si)
	{
		transform.Find("costLabel").GetComponent<Text>().text = Saves.getCost(si.inapp_id);
		transform.Find("saleLabel").GetComponent<Text>().text = si.item_badge_text_id;
		transform.Find("countLabel").GetComponent<Text>().text = si.item_number.ToString();
		// The days are the text after the last underscore, so an id ending in _30 gives 30; an id
		// with no underscore gives the whole id.
		transform.Find("daysLabel").GetComponent<Text>().text = si.item_id.Substring(si.item_id.LastIndexOf("_") + 1);
	}
}
