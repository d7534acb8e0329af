/*
 * View of an obstacle (a lake, or a horizontal or vertical border), used both in shop slots and on
 * the field. setItemInfo caches the child objects and reads the obstacle's size as percentages of
 * the field. setFieldSize or setSlotSize then turns these into pixel sizes: lakes are drawn as
 * three nested tinted layers, and borders as one stretched sprite with a collider. getMaxSize and
 * getLocalizedName report that size in field units and as text.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------
//
// this class correspondenses a desription of decel element
//
//----------------------------------------

public class ObstacleUI : ItemUI 
{
	BoxCollider2D collider;

	public Image layer2;
	public Image layer3;
	public Image layer4;


	public Sprite lakeSprite;
	public Sprite borderVertSprite;
	public Sprite borderHorSprite;
	public Vector2 percentSize;
	Vector2 fieldSize;
	public Vector2 size;
	public VirtualShopItemType type;

	public ObstacleUI()
	{
		
	}
		
	public Vector2 positionOnFieldReal
	{
		get{ return rt.anchoredPosition;}
		set{ rt.anchoredPosition = value;}
	}

	public override void setItMask()
	{
		// The shadow is a black image at about 59 percent opacity, shown only for this masked
		// state.
		shadow.color = new Color(0, 0, 0, 150.0f / 255.0f);
		shadow.gameObject.SetActive(true);
	}


	public override void setItemInfo(VirtualShopItem _vsi)
	{
		vsi = _vsi;
		rt = GetComponent<RectTransform>();
		rt.anchoredPosition = new Vector2();
		collider = GetComponent<BoxCollider2D>();
		baseCollider = collider;

		// The shadow and count zone are looked up only while their fields are empty, so calling
		// this again reuses them.
		if (shadow == null)
		{
			shadow = transform.FindChild("shadow").GetComponent<Image>();
		}

		shadow.gameObject.SetActive(false);

		if (countLabel == null)
		{
			countZoneObj = transform.Find("countZone").gameObject;
		}
		countLabel = countZoneObj.transform.Find("Text").GetComponent<Text>();
		countZoneObj.SetActive(false);

		type = vsi.type;

		// Borders take their length percentage on one axis from item_diameter and enable the
		// collider. Lakes disable the collider and parse width and height percentages from
		// item_feature, so 20,30 gives percentSize (20, 30).
		if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleHor)
		{
			
			percentSize.x = _vsi.item_diameter;
			layer2.sprite = borderHorSprite;
			layer3.gameObject.SetActive(false);
			layer2.color = new Color(1, 1, 1);
			collider.enabled = true;

		}
		else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleVert)
		{
			percentSize.y = _vsi.item_diameter;
			layer2.sprite = borderVertSprite;
			layer3.gameObject.SetActive(false);
			layer2.color = new Color(1, 1, 1);
			collider.enabled = true;
		}
		else
		{
			collider.enabled = false;
			layer2.sprite = lakeSprite;
			layer3.sprite = lakeSprite;
			layer4.sprite = lakeSprite;

			layer2.color = new Color(79.0f / 255.0f, 177.0f / 255.0f, 199.0f / 255.0f);
			layer3.color = new Color(37.0f / 255.0f, 157.0f / 255.0f, 190.0f / 255.0f);
			layer4.color = new Color(23.0f / 255.0f, 97.0f / 255.0f, 166.0f / 255.0f);

			layer3.gameObject.SetActive(true);

			int i = _vsi.item_feature.IndexOf(",");
			int l = _vsi.item_feature.Length;
			percentSize.x = int.Parse(_vsi.item_feature.Substring(0, i));
			percentSize.y = int.Parse(_vsi.item_feature.Substring(i + 1, l - (i + 1)));
		}
	}

	public override void setSize(Vector2 _Size)
	{
		if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleHor)
		{
			size.x = _Size.x;
			// In shop slots, borders are drawn 84 thick. Lake layers step inward: 6 units smaller,
			// then 85 and 65 percent of the size.
			size.y = 84;
			layer2.rectTransform.sizeDelta = size;
		}
		else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleVert)
		{
			size.x = 84;
			size.y = _Size.y;
			layer2.rectTransform.sizeDelta = size;
		}
		else
		{
			size = _Size;
			layer2.rectTransform.sizeDelta = new Vector2(size.x - 6, size.y - 6);
			layer3.rectTransform.sizeDelta = new Vector2(size.x * 0.85f, size.y * 0.85f);
			layer4.rectTransform.sizeDelta = new Vector2(size.x * 0.65f, size.y * 0.65f);
		}
		rt.sizeDelta = size;
	}

	public override void setSlotSize(float slotSize)
	{
		// Borders keep a 0.4 scale on their sprite. Lakes get a scale that fits their longer side
		// to 90 percent of the slot, so a slot 100 wide and a lake 300 across give 0.3.
		float scale = 0.4f;
		if (type == VirtualShopItemType.VirtualShopItemTypeObstacleHor)
		{
			setSize(new Vector2(slotSize * 1.9f, 0));
		}
		else if (type == VirtualShopItemType.VirtualShopItemTypeObstacleVert)
		{
			setSize(new Vector2(0, slotSize * 1.9f));
		}
		if (type == VirtualShopItemType.VirtualShopItemTypeObstacleLike)
		{
			// Lakes are first sized against a field as wide as the window, with a height of 0.592
			// times that width.
			setFieldSize(new Vector2(WinManager.instance.winSize.x, WinManager.instance.winSize.x * 0.592f));
			scale = (slotSize * 0.9f) / getMaxSize();
		}
		layer2.transform.localScale = new Vector3(scale, scale, scale); 
		countZoneObj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		// The count badge is shrunk to half and moved to half the slot size on each axis.
		countZoneObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(slotSize / 2, slotSize / 2);
	}

	public void setFieldSize(Vector2 _fieldSize)
	{
		fieldSize = _fieldSize;
		if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleHor)
		{
			// On the field, borders are 42 thick and item_diameter percent of the field long, so a
			// field 1000 wide and 30 percent give 300.
			size.x = fieldSize.x * percentSize.x / 100;
			size.y = 42;
			collider.size = size;
			// The sprite is laid out twice as long and scaled by 0.5 along that axis, so on screen
			// it spans exactly size, while the collider uses size directly.
			layer2.rectTransform.sizeDelta = new Vector2(size.x * 2, size.y);
			layer2.transform.localScale = new Vector3(0.5f, 1, 1);
		}
		else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleVert)
		{
			size.x = 42;
			size.y = fieldSize.y * percentSize.y / 100;
			collider.size = size;
			layer2.rectTransform.sizeDelta = new Vector2(size.x, size.y * 2);
			layer2.transform.localScale = new Vector3(1, 0.5f, 1);
		}
		else
		{
			// Lakes take both percentages from the field and get no collider sizing; their
			// collider stays disabled from setItemInfo.
			size.x = fieldSize.x * percentSize.x / 100;
			size.y = fieldSize.y * percentSize.y / 100;
			layer2.transform.localScale = new Vector3(1, 1, 1);
			layer2.rectTransform.sizeDelta = new Vector2(size.x, size.y);
			layer3.rectTransform.sizeDelta = new Vector2(size.x * 0.85f, size.y * 0.85f);
			layer4.rectTransform.sizeDelta = new Vector2(size.x * 0.65f, size.y * 0.65f);
		}
		rt.sizeDelta = size;
	}

	public float getMaxSize()
	{
		if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleHor)
		{
			return size.x;
		}
		else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleVert)
		{
			return size.y;
		}
		// For borders only the length counts; for lakes, the larger side.
		return size.x > size.y ? size.x: size.y;
	}

	public override string getLocalizedName()
	{
		if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleHor)
		{
			return vsi.item_diameter.ToString();
		}
		else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleVert)
		{
			return vsi.item_diameter.ToString();
		}
		// Lakes are named by their percentages, so 20,30 reads 20x30; borders use their length
		// percentage alone.
		int i = vsi.item_feature.IndexOf(",");
		int l = vsi.item_feature.Length;

		int x = int.Parse(vsi.item_feature.Substring(0, i));
		int y = int.Parse(vsi.item_feature.Substring(i + 1, l - (i + 1)));

		return x.ToString() + "x" + y.ToString();
	}
}
