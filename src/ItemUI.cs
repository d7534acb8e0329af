/*
 * Base for the views of shop and field items. It holds the collider, RectTransform, count badge
 * and shadow, which subclasses such as ObstacleUI set up in setItemInfo. Its static
 * addItemUIToSlot builds the right view for a slot, choosing between the obstacle prefab and the
 * item prefab.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------
//
// base class to implement object in shopZone UI
//
//----------------------------------------

public class ItemUI : MonoBehaviour {

	public ItemColliderDel itemColliderDel { protected get; set; }

	public Collider2D baseCollider;
	public VirtualShopItem vsi;
	public RectTransform rt;
	public DragHandeler dragHanadler;


	protected GameObject countZoneObj;
	protected Text countLabel;
	protected Image shadow;
	public int count;


	public virtual void setItemInfo(VirtualShopItem _vsi)
	{
	
	}

	/// <summary>
	/// countLabel and countZoneObj are assigned in a subclass's setItemInfo, so that call must come
	/// first. Setting a count also shows the badge.
	/// </summary>
	public virtual void setCount (int _count)
	{
		count = _count;
		countLabel.text = count.ToString();
		countZoneObj.SetActive(true);
	}
		
	public void addCount(int c)
	{
		count += c;
		// The count never goes below zero: 2 plus -5 gives 0.
		if (count <= 0) 
		{
			count = 0;
		}
		setCount(count);
	}

	public virtual string getLocalizedName()
	{
		return string.Empty;
	}

	public virtual void showUpdateBage()
	{
	}

	public virtual void setForGameField()
	{
	}


	public virtual void setSize(Vector2 v)
	{

	}

	public virtual void showAnimation()
	{

	}

	public virtual void hideAnimation()
	{

	}

	public virtual void setSlotSize (float slotSize)
	{

	}

	//--------------------------------------
	//
	// shows itemUi (shadow only) in transparent mode
	//
	//----------------------------------------
	public virtual void setItMask()
	{
	}

	//--------------------------------------
	//
	// adds the item UI to the slot
	//
	//----------------------------------------
	public static ItemUI addItemUIToSlot(GameObject slotGO, VirtualShopItem _vsi)
	{
		GameObject go = null;
		ItemUI iUI = null;
		if(_vsi.isObstacle) //If it is a decor element, then show as a shadow, and not itemUI
		{
			go = PrefabWorkController.Instantiate("Prefabs/elements/ObstaclePref");
			RectTransform tr = slotGO.transform.FindChild("itemSlotSquared").GetComponent<RectTransform>();
			tr.gameObject.SetActive(true);
			go.transform.SetParent(tr.transform, false);
			// Only one of the two child slots stays active: the squared one for obstacles, the
			// plain one for items.
			slotGO.transform.FindChild("itemSlot").gameObject.SetActive(false);
			iUI = go.GetComponent<ObstacleUI>();
			iUI.setItemInfo(_vsi);
			// Places the obstacle in the middle of the squared slot, half its width across and
			// half its height down.
			iUI.rt.anchoredPosition = new Vector2(tr.sizeDelta.x / 2, -tr.sizeDelta.y / 2);
			// setSlotSize runs after setItemInfo because it reads the type that call stores.
			iUI.setSlotSize(tr.sizeDelta.x);
		}
		else //it is item
		{
			go = PrefabWorkController.Instantiate("Prefabs/elements/ItemPrefab");
			Transform tr = slotGO.transform.FindChild("itemSlot");
			tr.gameObject.SetActive(true);
			go.transform.SetParent(tr, false);
			slotGO.transform.FindChild("itemSlotSquared").gameObject.SetActive(false);
			iUI = go.GetComponent<VirtualShopItemUI>();
			iUI.setItemInfo(_vsi);
			iUI.rt.anchoredPosition = new Vector2(0, 0);
			go.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		}
		return iUI;
	}
}
