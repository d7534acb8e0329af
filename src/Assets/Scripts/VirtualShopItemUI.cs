/*
 * Fills a shop-item tile from a VirtualShopItem and then lets game code switch its parts on and
 * off. setItemInfo must run first: it finds and caches the child images and labels, sets the
 * layer, colours, icons and badges, and the later methods (setHealth, setFitchaValue, setItMask,
 * setBackProgress and others) only change those cached objects. showAnimation swaps the static
 * product image for a pooled animated prefab placed in the same spot, and hideAnimation returns
 * that prefab to PrefabWorkController; the two share animGO and itemAnimationController. Trigger
 * contacts are passed on to itemColliderDel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VirtualShopItemUI : ItemUI
{
    private Image img;
    private GameObject animGO;

    public Image backImg;
    private Image productImg;
    private Image updateFlag;

    private Image shieldProgress;

    private GameObject fitchaObj;
    private GameObject strengthObj;

    private Text strengthLabel;
    private Text fitchaValueLabel;

    /// <summary>
    /// Set only while an animated prefab is shown; isHaveAnimation and dieAnimation test it for
    /// null.
    /// </summary>
    private ItemAnimationController itemAnimationController;

    public CircleCollider2D collider { get; private set; }

    public override void setItemInfo(VirtualShopItem _vsi)
    {
        // Runs first so a reused tile drops any animated prefab left from earlier; productImg is
        // switched back on further down because hideAnimation leaves it hidden.
        hideAnimation();

        vsi = _vsi;

        rt = GetComponent<RectTransform>();
        transform.localScale = new Vector3(1f, 1f, 1f);

        collider = GetComponent<CircleCollider2D>();
        baseCollider = collider;

        // Each listed item type gets its own layer number; any type not listed falls through to
        // 12.
        if (vsi.type == VirtualShopItemType.VirtualShopItemTypeCoin)
        {
            gameObject.layer = 10;
        }
        else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeShip)
        {
            gameObject.layer = 11;
        }
        else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleLike)
        {
            gameObject.layer = 9;
        }
        else
        {
            gameObject.layer = 12;
        }

        // count panel
        if (countLabel == null)
        {
            countZoneObj = transform.Find("countZone").gameObject;
        }
        countLabel = countZoneObj.transform.Find("Text").GetComponent<Text>();
        countZoneObj.SetActive(false);

        // back img
        if (img == null)
            img = GetComponent<Image>();

        // The child lookups below run only while the cached field is null, so a tile reused for
        // another item keeps its references and only its content and visibility are reset.
        if (backImg == null)
            backImg = transform.Find("backImg").GetComponent<Image>();

        backImg.color = vsi.item_color;

        // shieldProgress is optional: when the prefab has no such child the field is left as it
        // was.
        if (transform.Find("shieldProgress") != null)
        {
            shieldProgress = transform.Find("shieldProgress").GetComponent<Image>();
            shieldProgress.gameObject.SetActive(false);
        }

        if (updateFlag == null)
            updateFlag = transform.Find("updateFlag").GetComponent<Image>();

        updateFlag.gameObject.SetActive(false);

        if (productImg == null)
            productImg = transform.Find("productImg").GetComponent<Image>();

        productImg.gameObject.SetActive(true);

        // The second argument is "item_bomb_temp" for bomb items and "item_monstr_fake" for all
        // others.
        productImg.sprite = WinManager.instance.getSprite(vsi.icon_id, vsi.item_type.Equals("bomb") ? "item_bomb_temp" : "item_monstr_fake");
        
        if (shadow == null)
            shadow = transform.FindChild("shadow").GetComponent<Image>();
        shadow.gameObject.SetActive(false);
        
        if (strengthObj == null)
        {
            strengthObj = transform.Find("strength").gameObject;
        }
        strengthObj.SetActive(true);
        
        if (strengthLabel == null)
            strengthLabel = strengthObj.transform.Find("Text").GetComponent<Text>();

        strengthLabel.text = vsi.item_strenght.ToString();
        
        if (fitchaObj == null)
        {
            fitchaObj = transform.Find("fitcha").gameObject;
        }
        
        // Unlike the other children, the value label is looked up again on every call.
        var fitchaTextGO = fitchaObj.transform.Find("ValueLabel").gameObject;
        fitchaValueLabel = fitchaTextGO.GetComponent<Text>();

        // Three states: no feature badge at all, a badge with a number (feature_number) for
        // shields, or a badge showing only the icon.
        if (vsi.isNoFitcha())
        {
            fitchaObj.SetActive(false);
        }
        else
        {
            fitchaObj.SetActive(true);

            if (vsi.isShield())
            {
                fitchaValueLabel.gameObject.SetActive(true);
                fitchaValueLabel.text = vsi.feature_number.ToString();
            }
            else
            {
                fitchaValueLabel.gameObject.SetActive(false);
            }
            
            fitchaObj.transform.FindChild("Image").GetComponent<Image>().sprite = WinManager.instance.getSprite(vsi.getIconNameForFitcha(), "circle");
        }
        
        // border
        Gradient g = strengthObj.transform.Find("gradientBorder").GetComponent<Gradient>();
        // Ships get the Monster_back tile and one two-colour gradient on the strength ring; every
        // other type gets Bomb_back and a red gradient.
        if (vsi.type == VirtualShopItemType.VirtualShopItemTypeShip)
        {
            img.sprite = WinManager.instance.getSprite("Monster_back", "nullImg");
            g.StartColor = new Color(201 / 255f, 253 / 255f, 0);
            g.EndColor = new Color(7f / 255f, 142f / 255f, 58f / 255f);
        }
        else
        {
            g.StartColor = new Color(1, 0, 0);
            g.EndColor = new Color(194f / 255f, 0, 0);

            img.sprite = WinManager.instance.getSprite("Bomb_back", "nullImg");
        }
        g.ApplyProperties();
    }
    /// <summary>
    /// Forwards any 2D trigger contact to itemColliderDel when one is set; the other collider is
    /// not examined.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (itemColliderDel != null)
            itemColliderDel.CollideTriger();
    }
    public override string getLocalizedName()
    {
        return Localization.localize("str_item_name_" + vsi.item_id);
    }
    public bool isHaveAnimation()
    {
        return itemAnimationController != null;
    }

    public void dieAnimation()
    {
        if (itemAnimationController != null)
            itemAnimationController.dieAnim();
    }

    /// <summary>
    /// Stops the animations before the object goes back to the pool, then clears both references so
    /// isHaveAnimation reports false; productImg is not re-shown here.
    /// </summary>
    public override void hideAnimation()
    {
        if (animGO != null)
        {
            itemAnimationController.stopAllAnimations();
            PrefabWorkController.Push(animGO);
            animGO = null;
            itemAnimationController = null;
        }
    }

    /// <summary>
    /// If the pool returns null nothing changes and the static productImg stays visible. Otherwise
    /// the prefab goes under productImg's parent with the same anchored position and sibling index,
    /// so it draws in the same place and order as the image it replaces.
    /// </summary>
    public override void showAnimation()
    {
        hideAnimation();
        animGO = PrefabWorkController.Instantiate(vsi.getAnimationPrefabName());
        if (animGO != null)
        {
            animGO.transform.SetParent(productImg.transform.parent, false);
            itemAnimationController = animGO.GetComponent<ItemAnimationController>();
            itemAnimationController.initAndStartAnimation();
            
            itemAnimationController.rt.anchoredPosition = productImg.rectTransform.anchoredPosition;
            animGO.transform.SetSiblingIndex(productImg.transform.GetSiblingIndex());

            productImg.gameObject.SetActive(false);
        }
        
    }
    
    /// <summary>
    /// Gives the tile its masked look: badges and strength ring hidden, shadow shown. Needs
    /// setItemInfo to have run so these fields are set.
    /// </summary>
    public override void setItMask()
    {
        fitchaObj.SetActive(false);
        updateFlag.gameObject.SetActive(false);

        strengthObj.SetActive(false);

        shadow.gameObject.SetActive(true);
    }

    public override void showUpdateBage()
    {
        updateFlag.gameObject.SetActive(true);
    }

    public void setHealth(int hp)
    {
        strengthLabel.text = hp.ToString();
    }

    /// <summary>
    /// A value of zero or less hides the whole feature badge; the label text is still updated
    /// first.
    /// </summary>
    public void setFitchaValue(int hp)
    {
        fitchaValueLabel.text = hp.ToString();
        if (hp <= 0)
            fitchaObj.gameObject.SetActive(false);
    }

    public void hideInfoCircle()
    {
        fitchaObj.SetActive(false);
        strengthObj.SetActive(false);
    }

    /// <summary>
    /// t goes straight to Image.fillAmount, which Unity clamps to 0..1.
    /// </summary>
    public void setBackProgress(float t)
    {
        shieldProgress.gameObject.SetActive(true);
        shieldProgress.fillAmount = t;
    }

    public override void setForGameField()
    {
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        
        updateFlag.gameObject.SetActive(false);
        setNotBtn();
    }
    
    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the Button and Animator still exist for the
    /// rest of this one.
    /// </summary>
    public void setNotBtn()
    {
        Destroy(gameObject.GetComponent<Button>());
        Destroy(gameObject.GetComponent<Animator>());
    }

    /// <summary>
    /// Scales uniformly from the width alone: a target width of 60 on a tile whose sizeDelta.x is
    /// 120 gives scale 0.5 on all three axes; v.y is ignored.
    /// </summary>
    public override void setSize(Vector2 v)
    {
        float s = v.x / GetComponent<RectTransform>().sizeDelta.x;
        transform.localScale = new Vector3(s, s, s);
    }
}
