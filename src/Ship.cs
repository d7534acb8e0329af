/*
 * Game-field monster. init builds its view from the shop item and sets HP, shield points for
 * shield items and a travel distance for moving items. updatePosition sweeps the monster back and
 * forth around its home position, and CollideTriger reverses it in place. Damage is applied in two
 * stages: damage changes HP or shield and remembers the amount, then visualiseDamage shows texts
 * and effects for it and clears that memory.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------
//
// base class, which correspondenses the game element
//
//----------------------------------------

public class Ship: Item, ItemColliderDel {

	int _hp = 0;
	int _shieldHP = 0;

	VirtualShopItemUI vsiUI = null; 
	bool dirPositive = true;
	/// <summary>
	/// Travel distance in field units for moving monsters, centred on the home position.
	/// </summary>
	float step;
	/// <summary>
	/// Fraction of the current sweep, 0..1, read forward or backward according to dirPositive.
	/// </summary>
	float T = 0;
	bool isShieldShow = false;
	int tmpDamage = 0;

	public Ship()
	{
	}

	public override ItemUI getUI()
	{
		return vsiUI;
	}

	public int hp
	{
		get{ return _hp;}
		private set{_hp = value;}
	}
	public int shieldHP
	{
		get{ return _shieldHP; }
		private set{_shieldHP = value;}
	}

	public void init(Vector2 _fieldSize, string id, Vector2 pos)
	{
		fieldSize = _fieldSize;
		info = ConfigManager.instance.getVirtualItemForId(id);

		shieldHP = 0;
		hp = info.item_strenght;

		// The monster is square, with its side derived from item_diameter and the field height.
		_size.x = _size.y = GameManager.fieldItemSize(info.item_diameter, fieldSize.y);
		type = info.type;
		rt = gameObject.AddComponent<RectTransform>();
		rt.sizeDelta = new Vector2(0, 0);
		rt.anchorMin = new Vector2(0, 1);
		rt.anchorMax = new Vector2(0, 1);


		positionOnFieldReal = pos;
		positionOnFieldStatic = pos;
	
		GameObject itemPrefab = (GameObject)Resources.Load("Prefabs/elements/ItemPrefab");
		GameObject itemImage = GameObject.Instantiate(itemPrefab);
		itemImage.transform.SetParent(transform, false);
		itemImage.GetComponent<Image>().rectTransform.anchoredPosition = new Vector2(0, 0);
		vsiUI = itemImage.GetComponent<VirtualShopItemUI>();
		vsiUI.setItemInfo(info);
		vsiUI.setForGameField();
		vsiUI.setSize(size);

		// Registers the ship as its view's collision delegate.
		vsiUI.itemColliderDel = this;

		if(info.isShield())
		{
			vsiUI.setBackProgress(1.0f);
			shieldHP = info.feature_number;
		} 
		else if (info.isHorisontalMove()) 
		{
			// feature_number is a distance on the 0..100 field scale, converted to field units.
			step = GameManager.coordToFieldPos(new Vector2(info.feature_number, 0), fieldSize).x;
		} 
		else if (info.isVerticalMove())
		{
			step = GameManager.coordToFieldPos(new Vector2(0, info.feature_number), fieldSize).y;
		}
		vsiUI.setHealth(hp);
	}


	public void CollideTriger()
	{
		if (info.isHorisontalMove())
		{
			dirPositive = !dirPositive;
			// Recomputes T from the current position, so the reversed sweep continues from where
			// the monster is. Home x 500, step 200 and x 450 give 0.25; with the new direction
			// negative, T becomes 0.75, which Lerp maps back to 450.
			T = (positionOnFieldReal.x - (_positionOnFieldStatic.x - step / 2)) / step;
			T = dirPositive ? T : 1 - T;
		}
		else if (info.isVerticalMove())
		{
			dirPositive = !dirPositive;
			T = (positionOnFieldReal.y - (_positionOnFieldStatic.y - step / 2)) / step;
			T = dirPositive ? T : 1 - T;
		}
	}

	public void updatePosition()
	{
		
		// One sweep across the full step takes 2 seconds, after which the direction flips and T
		// restarts.
		T += Time.deltaTime / 2.0f;
		if (T >= 1)
		{
			dirPositive = !dirPositive;
			T = 0;
		}
		
		if (info.isHorisontalMove()) 
		{
			positionOnFieldReal = Vector2.Lerp(new Vector2(_positionOnFieldStatic.x - step / 2, _positionOnFieldStatic.y), new Vector2(_positionOnFieldStatic.x + step / 2, _positionOnFieldStatic.y), dirPositive ? T : (1 - T));
		} 
		else if (info.isVerticalMove())
		{
			positionOnFieldReal = Vector2.Lerp(new Vector2(_positionOnFieldStatic.x, _positionOnFieldStatic.y - step / 2), new Vector2(_positionOnFieldStatic.x, _positionOnFieldStatic.y + step / 2), dirPositive ? T : (1 - T));
		}
	}

    public override float intersect(Vector2 position, float r)
    {
		RectTransform rt = GetComponent<RectTransform>();
        float distance = (rt.anchoredPosition - position).magnitude;
        // The same overlap fraction as for a bomb circle: 1 inside, 0 apart, linear in between.
        float halfSize = (size.x) / 2;
        float fullSize = halfSize + r;
        if (distance <= halfSize - r)
        {
			return 1.0f;
        }
        else if(distance < fullSize)
        {
            return (halfSize + r - distance) / (2 * r);
        }
        return 0.0f;
    }

	public void setHPandShield(int _hp, int _shp)
	{
		shieldHP = _shp;
		hp = _hp;

		if(info.isShield())
		{
			vsiUI.setBackProgress((float)shieldHP / info.feature_number);
			vsiUI.setFitchaValue(shieldHP);
		}


		if (info.isStels())
		{
			// Stealth monsters fade with lost HP, so half HP gives half opacity.
			Utils.setOpacity((float)hp / info.item_strenght , vsiUI.transform);
		}



		vsiUI.setHealth(hp);

	}

	public int damage(int d)
	{
		tmpDamage = d;
		// A shield takes the whole hit without spilling into HP, and the amount returned and later
		// shown is only what the shield absorbed.
		if(shieldHP > 0)
		{
			tmpDamage = Utils.Min(shieldHP, d);
			shieldHP -= d;
			if(shieldHP < 0) 
			{
				shieldHP = 0;
			}
			isShieldShow = true;
			return tmpDamage;
		}

		if(hp < d) 
		{
			// Damage beyond the remaining HP is not counted, so a hit of 80 on 50 HP reports 50.
			tmpDamage = hp;
		}

		hp -= d;
		if(hp < 0) {
			hp = 0;
		}

		return tmpDamage;
	}

	public bool isHaveAnimation()
	{
		return vsiUI.isHaveAnimation();
	}

	public void visualiseDamage()
	{
		// visualiseDamage must follow damage, since it shows and then clears the stored amount and
		// the shield flag.
		if (hp <= 0)
		{
			vsiUI.dieAnimation();
		}

		if (tmpDamage > 0)
		{
			TextElem.CreateTextElem(transform.parent.gameObject, "-" + tmpDamage.ToString(), TextElemApearType.Bulk)
				.setColor(new Color(1, 0, 0))
					.setFontSize(42)
						.setPosition(rt.anchoredPosition + new Vector2(-fieldSize.x / 2, fieldSize.y / 2)).setAnimTime(1.5f);

			if (isShieldShow)
			{
				TextElem.CreateTextElem(transform.parent.gameObject, Localization.localize("str_shield_field_text"), TextElemApearType.MoveUp)
					.setColor(new Color(1, 1, 0)).setFontSize(56).setBorderColor(new Color(1, 0, 0), 2);
				GameObject shield = (GameObject)Resources.Load("SpineAnimation/EXPLODE/ShieldPrefab");
				GameObject go = GameObject.Instantiate(shield);
				go.transform.SetParent(transform.parent, false);
				go.transform.localPosition = transform.localPosition;
				float radus = size.x / 2.0f;

				// The shield effect is scaled in proportion to the ship's radius.
				go.transform.localScale = new Vector3((0.5f * radus / 61), (0.5f * radus / 61), (0.5f * radus / 61));
			}
			else if (hp == 0)
			{
				TextElem.CreateTextElem(transform.parent.gameObject, Localization.localize("str_dead_field_text"), TextElemApearType.MoveUp)
					.setColor(new Color(1, 1, 0)).setFontSize(56).setBorderColor(new Color(1, 0, 0), 2);
			}
			else
			{
				TextElem.CreateTextElem(transform.parent.gameObject, Localization.localize("str_injured_field_text"), TextElemApearType.MoveUp)
					.setColor(new Color(1, 1, 0)).setFontSize(56).setBorderColor(new Color(1, 0, 0), 2);
			}
		}

		tmpDamage = 0;
		isShieldShow = false;

		// The shield bar, opacity and health are refreshed after each hit the same way as in
		// setHPandShield.
		if(info.isShield())
		{
			vsiUI.setBackProgress((float)shieldHP / info.feature_number);
			vsiUI.setFitchaValue(shieldHP);
		}

		if (info.isStels())
		{
			Utils.setOpacity((float)hp / info.item_strenght , vsiUI.transform);
		}

		vsiUI.setHealth(hp);

	}
}
