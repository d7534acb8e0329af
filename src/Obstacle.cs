/*
 * Field-side obstacle. init places it by its anchored position and attaches an ObstaclePref view
 * sized for the field, and intersect reports whether a bomb circle touches it. Lakes are tested
 * against the view's full rectangle, while borders are tested as 2-unit-wide strips along their
 * length.
 */
using UnityEngine;
using UnityEngine.UI;

public class Obstacle : Item {
	ObstacleUI itemUI;
	public Obstacle()
	{
		
	}

	public override ItemUI getUI()
	{
		return itemUI;
	}

	public void init(Vector2 _fieldSize, string id, Vector2 pos)
	{
		fieldSize = _fieldSize;
		info = ConfigManager.instance.getVirtualItemForId(id);
		type = info.type;
		rt = gameObject.AddComponent<RectTransform>();
		// Zero size with both anchors at the top-left corner makes anchoredPosition the obstacle's
		// point measured from that corner.
		rt.sizeDelta = new Vector2(0, 0);
		rt.anchorMin = new Vector2(0, 1);
		rt.anchorMax = new Vector2(0, 1);

		positionOnFieldReal = pos;
		positionOnFieldStatic = pos;

		GameObject obs = PrefabWorkController.Instantiate("Prefabs/elements/ObstaclePref");
		obs.transform.SetParent(transform, false);

		itemUI   = obs.GetComponent<ObstacleUI>();
		// setItemInfo must run before setFieldSize, which reads the percentages and collider that
		// setItemInfo sets up.
		itemUI.setItemInfo(info);
		itemUI.setFieldSize(fieldSize);
		itemUI.rt.anchoredPosition = new Vector2(0, 0);
		// size is copied once here, so later changes to the view's size are not reflected.
		_size = itemUI.size;
	}

	public override float intersect(Vector2 position, float r)
	{
		// Gives 1 or 0 with nothing in between, unlike the overlap fraction of a ship.
		return isTouch(position, r) ? 1 : 0;
	}
		
	bool isTouch(Vector2 position, float r)
	{
		
		switch (type)
		{
		case VirtualShopItemType.VirtualShopItemTypeObstacleLike: 
			return Utils.circleIntersectRectangle(rt.anchoredPosition.x - itemUI.rt.rect.width / 2, rt.anchoredPosition.y - itemUI.rt.rect.height / 2, 
				                                      rt.anchoredPosition.x + itemUI.rt.rect.width / 2, rt.anchoredPosition.y + itemUI.rt.rect.height / 2, 
				                                            position.x, position.y, r);

		case VirtualShopItemType.VirtualShopItemTypeObstacleVert: 
			return Utils.circleIntersectRectangle(rt.anchoredPosition.x - 1, rt.anchoredPosition.y - itemUI.rt.rect.height / 2, 
				                                        rt.anchoredPosition.x + 1, rt.anchoredPosition.y + itemUI.rt.rect.height / 2, 
				                                            position.x, position.y, r);

		case VirtualShopItemType.VirtualShopItemTypeObstacleHor: 
			return Utils.circleIntersectRectangle(rt.anchoredPosition.x - itemUI.rt.rect.width / 2, rt.anchoredPosition.y - 1, 
				                                    rt.anchoredPosition.x + itemUI.rt.rect.width / 2, rt.anchoredPosition.y + 1, 
				                                        position.x, position.y, r);
		}
		// Types other than the three obstacle kinds count as touched.
		return true;
	}
}
