/*
 * Places a bomb item on the game field as a UI element and shows the effect when it lands. init
 * anchors the bomb and spawns the item prefab whose VirtualShopItemUI handles display and
 * collision. setItemTypeId then loads the item's config, sizes it and sets its damage; it relies
 * on vsiUI and fieldSize from init. enablePhysic switches collisions on or off. showExplosion
 * checks the lake flag first, then the target, splash, vertical and horizontal types, and
 * otherwise plays a plain explosion. Each effect is moved onto endField.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Spine.Unity;
using UnityStandardAssets.CrossPlatformInput;

public class Bomb : Item
{
	public int damage = 0;
	public Vector2 startPosition;
	public float S = 0;
	public Vector2 endPosition;
	public float sumDamage = 0;

	public RectTransform startField;
	public RectTransform endField;

	public bool itWasMiss = false;

	public bool itWasLake = false;

	public DragHandeler dh;

	private VirtualShopItemUI vsiUI = null;

	public Bomb()
	{

	}

	/// <summary>
	/// Half the RectTransform width. rt is fetched lazily if it was not set.
	/// </summary>
	public float radiusOnField
	{
		get 
		{
			if (rt == null) 
			{
				rt = gameObject.GetComponent<RectTransform>();
			}

			return rt.sizeDelta.x /2;
		}
	}

	public override ItemUI getUI()
	{
		return vsiUI;
	}

	public void init(Vector2 _fieldSize, Vector2 pos)
	{
		fieldSize = _fieldSize;

        // Both anchors sit at the parent's top-left corner, so pos is an offset from that corner.
        // The zero sizeDelta gives the bomb itself no area.
        rt = gameObject.AddComponent<RectTransform>();
		rt.sizeDelta = new Vector2 (0, 0);
		rt.anchorMin = new Vector2 (0, 1);
		rt.anchorMax = new Vector2 (0, 1);

		rt.anchoredPosition = pos;

        GameObject itemImage = PrefabWorkController.Instantiate("Prefabs/elements/ItemPrefab");
		itemImage.transform.SetParent (transform, false);
        itemImage.GetComponent<Image>().rectTransform.anchoredPosition = new Vector2(0, 0);
        vsiUI = itemImage.GetComponent<VirtualShopItemUI>();

	}
	public void enablePhysic(bool enable)
	{
        vsiUI.collider.enabled = enable;
		if (!enable) 
		{
			// Clears the rigidbody's velocity so a disabled bomb stops moving. This assumes the
			// collider has an attached rigidbody.
			vsiUI.collider.attachedRigidbody.velocity = new Vector2(0,0);
		}
	}

	public void setItemTypeId(string id)
	{
		info = ConfigManager.instance.getVirtualItemForId(id);

		// Width and height are equal, derived from the item diameter scaled against the field
		// height.
		_size.x = _size.y = GameManager.fieldItemSize(info.item_diameter, fieldSize.y);  

		vsiUI.setItemInfo(info);
		vsiUI.setForGameField();
		vsiUI.setSize(size);

        damage = info.item_strenght;
    }
    public void hideInfo()
    {
        vsiUI.hideInfoCircle();
    }

    public float splashR()
    {
        // Splash radius grows by feature_number percent over the item radius. For example, size.x
        // 100 and feature_number 50 give 100 * 1.5 / 2 = 75.
        return size.x * (1 + info.feature_number / 100f) / 2;
    }

    public float targetPercent()
    {
        // Percent as a fraction, so feature_number 25 gives 0.25.
        return (float)info.feature_number / 100;
    }

    public static List<string> getAnimationsPrefabList()
    {
        return new List<string> { 
			"SpineAnimation/EXPLODE/TargetPrefab",
			"SpineAnimation/EXPLODE/SplashPrefab",
			"SpineAnimation/EXPLODE/LazerVertPrefab",
			"SpineAnimation/EXPLODE/LazerHorPrefab",
			"SpineAnimation/EXPLODE/ExplosionPrefab",
			"SpineAnimation/EXPLODE/BlobPrefab"
		};
    }
    public void showExplosion()
    {
		// Each effect is first parented beside the bomb to copy its local position. It is then
		// reparented to endField with world position kept, so it stays on the same screen spot.
		GameObject animExplosionCross = (GameObject)Resources.Load("Prefabs/elements/cross");
		GameObject crossEft = GameObject.Instantiate(animExplosionCross) as GameObject;
		crossEft.transform.SetParent(transform.parent, false);
		crossEft.transform.localPosition = transform.localPosition;
		crossEft.transform.SetParent(endField.transform, true);

        if (itWasLake)
        {
            SoundManager.instanse.lakeSound();
            // Resetting the flag keeps the next explosion from repeating the lake branch.
            itWasLake = false;
            
			TextElem.CreateTextElem(endField.gameObject, Localization.localize("str_damage_absorbed_text"), TextElemApearType.MoveUp).setColor(new Color(1,1,0)).setFontSize(56).setBorderColor(new Color(1,0,0),2);

            GameObject animObj = (GameObject)Resources.Load("SpineAnimation/EXPLODE/BlobPrefab");
			GameObject eft = GameObject.Instantiate(animObj) as GameObject;
			eft.transform.SetParent(transform.parent, false);
			eft.transform.localPosition = transform.localPosition;
			eft.transform.SetParent(endField.transform, true);
        }
        else if(info.isTarget())//target
        {
			GameObject eft = PrefabWorkController.Instantiate("SpineAnimation/EXPLODE/TargetPrefab");
			eft.transform.SetParent(transform.parent, false);
			eft.transform.localPosition = transform.localPosition;
			eft.transform.SetParent(endField.transform, true);
        }
        else if (info.isSplash())
        {
			GameObject eft = PrefabWorkController.Instantiate("SpineAnimation/EXPLODE/SplashPrefab");
			eft.transform.SetParent(transform.parent, false);
			eft.transform.localPosition = transform.localPosition;
			eft.transform.SetParent(endField.transform, true);

			float rad = splashR ();
			// Scale grows linearly with the splash radius, so rad 344 gives a scale of 1.
			eft.transform.localScale = new Vector3 (0.5f*rad/172, 0.5f*rad/172, 0.5f*rad/172);
		}
		else if (info.isVerticalDamage())
		{
            SoundManager.instanse.explosionLongSound();
            GameObject eft = PrefabWorkController.Instantiate("Prefabs/elements/LazerRed");
			eft.transform.SetParent(transform.parent, false);
			eft.transform.localPosition = transform.localPosition;
			eft.transform.SetParent(endField.transform, true);

			// Beam lengths measured up and down from the landing point, with y negative below the
			// top edge. For example, endPosition.y -300 on an 800-high field gives 300 up and 500
			// down.
			eft.GetComponent<LazerAnimation> ().setLength(-endPosition.y, fieldSize.y+endPosition.y);
		}
		else if (info.isHorisontalDamage())
		{
            SoundManager.instanse.explosionLongSound();
            GameObject eft = PrefabWorkController.Instantiate("Prefabs/elements/LazerBlue");
			eft.transform.SetParent(transform.parent, false);
			eft.transform.localPosition = transform.localPosition;
			eft.transform.SetParent(endField.transform, true);

			// Beam lengths to the left and right edges. For example, endPosition.x 200 on a
			// 600-wide field gives 200 and 400.
			eft.GetComponent<LazerAnimation> ().setLength(endPosition.x, fieldSize.x-endPosition.x);
		}
		else
		{
            SoundManager.instanse.explosionSound();
            GameObject eft = PrefabWorkController.Instantiate("SpineAnimation/EXPLODE/ExplosionPrefab");
			eft.transform.SetParent (transform.parent, false);
			eft.transform.localPosition = transform.localPosition;
			eft.transform.SetParent (endField.transform, true);
		}
    }
}
