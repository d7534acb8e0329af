/*
 * Runs the shop window with four tabs (monsters, bombs, obstacles, coins); setType picks a tab and
 * rebuilds the scroll content for it. On item tabs, fillItems lays out slots from ConfigManager's
 * virtual items, and buyVirtualBtnClicked spends in-game coins. On the coins tab, fillCoins lays
 * out subscription offers and coin packs that are paid through Store.PayPack. The prefabs, slots,
 * shopItems and virtualShopItems fields hold the current tab's content, and the click handlers
 * look entries up in them by id. After a purchase, active() is rerun to refresh the coin counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopWin : Window
{
    public Text      title;
    public Image     scroll;

    public Text      itemsInfo;

    public Text      monstersLabel;
    public Text      bombsLabel;
    public Text      obstacleLabel;
    public Text      coinsLabel;
    public Text      coinsValueLabel;

    public Image monstersImage;
    public Image bombsImage;
    public Image obstacleImage;
    public Image coinsImage;

    public Image monstersHiderImage;
    public Image bombsHiderImage;
    public Image obstacleHiderImage;
    public Image coinsHiderImage;

    public Image monstersBackImage;
    public Image bombsBackImage;
    public Image obstacleBackImage;
    public Image coinsBackImage;

    public Image backBtn;

    /// <summary>
    /// Keyed by inapp_id and filled only by fillCoins, so buySubscriptionBtnClicked and
    /// buyBtnClicked rely on the coins tab having been built.
    /// </summary>
    private Dictionary<string, ShopItem>        shopItems = new Dictionary<string, ShopItem>();
    /// <summary>
    /// Optional callback set through setBuyVirtualItemDel; it receives the granted item after a
    /// successful virtual purchase or subscription.
    /// </summary>
    private VirtualItemBuyDel                   virtualItemBuyDel;
    /// <summary>
    /// Holds only the item slot roots from fillItems, in layout order; getSecondtemPosition reads
    /// index 1 from it.
    /// </summary>
    private List<GameObject>                    slots = new List<GameObject>();
    private Dictionary<string, VirtualShopItem> virtualShopItems;
    /// <summary>
    /// Every object taken from PrefabWorkController for the current tab, including ItemUI overlays,
    /// so setType can hand them all back before rebuilding.
    /// </summary>
    private List<GameObject>                    prefabs = new List<GameObject>();

    string                                      shopType;

    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());
        winType                     = WinType.WinTypeShop;

        title.text                  = Localization.localize("str_shop");
        monstersLabel.text          = Localization.localize("str_shop_monsters");
        bombsLabel.text             = Localization.localize("str_shop_bombs");
        coinsLabel.text             = Localization.localize("str_shop_coins");
        obstacleLabel.text          = Localization.localize("str_shop_obstacle");

        Analitycs.senEvent("Shop_opened", string.Empty, string.Empty);
    }

    public override IEnumerator active()
    {
        yield return StartCoroutine(base.active());
        coinsValueLabel.text        = Saves.instance.getCoins().ToString();

        // Tutorial step 9 moves on to step 10 when the shop becomes active; other steps are left
        // as they are.
        if (Saves.instance.getTutorialState() == 9)
        {
            Tutorial.ShowTutorialState(10, gameObject);
        }
        yield return 1;
    }

    public Vector3 getBackBtnPosition()
    {
        return backBtn.transform.position;
    }

    /// <summary>
    /// Needs at least two item slots built by fillItems, since index 1 is read directly.
    /// </summary>
    public Vector3 getSecondtemPosition()
    {
        return slots[1].transform.position;
    }

    /// <summary>
    /// Defaults to "ship", the monsters tab. An unknown type still resets every tab and falls into
    /// the item branch further down.
    /// </summary>
    public void setType(string type = "ship")
    {
        SoundManager.instanse.clickSound();
        shopType = type;

        // Every tab is first reset to its unselected look, and then the matching branch below
        // highlights one; resetting first keeps the previous tab from staying highlighted.
        monstersImage.color         = new Color(0x01/255.0f, 0x92/255.0f, 0x91/255.0f);
        bombsImage.color            = new Color(0x01/255.0f, 0x92/255.0f, 0x91/255.0f);
        coinsImage.color            = new Color(0x01/255.0f, 0x92/255.0f, 0x91/255.0f);
        obstacleImage.color         = new Color(0x01/255.0f, 0x92/255.0f, 0x91/255.0f);

        monstersHiderImage.gameObject.SetActive(false);
        bombsHiderImage.gameObject.SetActive(false);
        coinsHiderImage.gameObject.SetActive(false);
        obstacleHiderImage.gameObject.SetActive(false);

        monstersBackImage.color     = new Color(1, 1, 1, 0);
        bombsBackImage.color        = new Color(1, 1, 1, 0);
        coinsBackImage.color        = new Color(1, 1, 1, 0);
        obstacleBackImage.color     = new Color(1, 1, 1, 0);

        monstersLabel.color         = new Color(1, 1, 1);
        bombsLabel.color            = new Color(1, 1, 1);
        coinsLabel.color            = new Color(1, 1, 1);
        obstacleLabel.color         = new Color(1, 1, 1);

        if (type.Equals("ship"))
        {
            monstersHiderImage.gameObject.SetActive(true);
            monstersImage.color     = new Color(0xF7/255.0f, 0xF7/255.0f, 0x94/255.0f);
            monstersBackImage.color = new Color(1, 1, 1, 1);
            monstersLabel.color     = new Color(0x81/255.0f, 0x13/255.0f, 0x7F/255.0f);
        }
        else if (type.Equals("bomb"))
        {
            bombsHiderImage.gameObject.SetActive(true);
            bombsImage.color        = new Color(0xF7/255.0f, 0xF7/255.0f, 0x94/255.0f);
            bombsBackImage.color    = new Color(1, 1, 1, 1);
            bombsLabel.color        = new Color(0x81/255.0f, 0x13/255.0f, 0x7F/255.0f);
        }
        else if (type.Equals("obstacle"))
        {
            obstacleHiderImage.gameObject.SetActive(true);
            obstacleImage.color     = new Color(0xF7/255.0f, 0xF7/255.0f, 0x94/255.0f);
            obstacleBackImage.color = new Color(1, 1, 1, 1);
            obstacleLabel.color     = new Color(0x81/255.0f, 0x13/255.0f, 0x7F/255.0f);
        }
        else if (type.Equals("coins"))
        {
            coinsHiderImage.gameObject.SetActive(true);
            coinsImage.color        = new Color(0xF7/255.0f, 0xF7/255.0f, 0x94/255.0f);
            coinsBackImage.color    = new Color(1, 1, 1, 1);
            coinsLabel.color        = new Color(0x81/255.0f, 0x13/255.0f, 0x7F/255.0f);
        }

        // Returns the previous tab's objects to the pool before the lists are cleared, so the
        // handlers can no longer reach stale entries.
        foreach(GameObject go in prefabs)
        {
            PrefabWorkController.Push(go);
        }
        prefabs.Clear();
        slots.Clear();

        // Unity defers Destroy to the end of the frame, so childCount and the indices stay stable
        // while this loop runs. itemsInfo is kept because the obstacle tab reuses it.
        for(int i = 0;i < scroll.transform.childCount;i++)
        {
            if(scroll.transform.GetChild(i).gameObject != itemsInfo.gameObject) 
            Destroy(scroll.transform.GetChild(i).gameObject);
        }

        if(type.Equals("coins"))  
        {
            itemsInfo.gameObject.SetActive(false);
            fillCoins();
        }
        else if(type.Equals("obstacle"))
        {
            itemsInfo.gameObject.SetActive(true);
            itemsInfo.text = Localization.localize("str_set_obstacles_to_battlefield");
            fillItems(type);
        } 
        else         
        {
            // Monsters, bombs and any other type end up here, with the info text hidden.
            itemsInfo.gameObject.SetActive(false);
            fillItems(type);
        }
    }

    public void fillItems(string type)
    {
        // Replaces the dictionary that buyVirtualBtnClicked indexes by key.
        virtualShopItems        = ConfigManager.instance.getVirtualItemsForType(type, true, 1);

        int cnt                 = 0;
        int lastPosY            = 0;
        foreach(KeyValuePair<string, VirtualShopItem> kv in virtualShopItems)
        {
            GameObject go       = PrefabWorkController.Instantiate("Prefabs/elements/shopItemSlot");
            slots.Add(go);
            prefabs.Add(go);
            go.transform.SetParent( scroll.gameObject.transform, false);

            Button btn          = go.GetComponent<Button>();
            // Copied into a local so each listener captures its own key.
            string itId         = kv.Key;
            btn.onClick.RemoveAllListeners();
            // An item whose item_condition is above the player's level gets a listener that only
            // shows the locked popup; the same test shows the lock overlay further down.
            if(Saves.instance.getLevel() >= kv.Value.item_condition)
                btn.onClick.AddListener( () => { buyVirtualBtnClicked(itId);} );
            else
                btn.onClick.AddListener( () => { lockItmBtnClicked(itId);} );

            // Four-column grid: posX runs from -2 to 1, so (posX + 0.5) * 152 gives x = -228, -76,
            // 76, 228; rows step 250 down from -400. For cnt = 5, posY = 1 and posX = -1, which
            // places the slot at (-76, -650).
            int posY        = cnt / 4;
            int posX        = cnt % 4 - 2;
            lastPosY        = posY;
            Vector2 pos     = new Vector2( (posX + 0.5f) * 152.0f, -posY * 250.0f - 400.0f);
            btn.image.rectTransform.anchoredPosition = pos;

            ItemUI iui                                  = ItemUI.addItemUIToSlot(go, kv.Value);
            // The overlay also comes from the pool, so it is tracked for return in setType.
            prefabs.Add(iui.rt.gameObject);
            go.transform.FindChild("costLabel").GetComponent<Text>().text  = kv.Value.item_price.ToString();
            go.transform.FindChild("nameLabel").GetComponent<Text>().text  = iui.getLocalizedName();


            go.transform.FindChild("lock").gameObject.SetActive(Saves.instance.getLevel() < kv.Value.item_condition);
            // Rewritten on every iteration, so the last item's row sets the height: three rows
            // (posY = 2) give 5 * 250 = 1250.
            scroll.rectTransform.sizeDelta              = new Vector2(scroll.rectTransform.rect.width, (posY + 3.0f) * 250.0f);
            cnt++;
        }

        // Places the info text below the last row, e.g. lastPosY = 1 gives y = -800. With no
        // items, lastPosY stays 0 and the text sits at -550.
        itemsInfo.rectTransform.anchoredPosition        = new Vector2(itemsInfo.rectTransform.anchoredPosition.x, -(lastPosY + 2.2f) * 250.0f);
    }

    public void fillCoins()
    {
        // Cleared here because Add below throws on a key that is already present; the same
        // inapp_id appearing in both lists would still throw.
        shopItems.Clear();

        List<ShopItem> sList    = ConfigManager.instance.getShopItemsForType("subs_coins");
        int cnt                 = 0;
        foreach(ShopItem si in sList)
        {
            GameObject go       = PrefabWorkController.Instantiate("Prefabs/elements/BestOfferShopItem");
            prefabs.Add(go);
            go.transform.SetParent( scroll.gameObject.transform, false);

            Button btn          = go.GetComponent<Button>();
            string itId         = si.inapp_id;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener( () => { buySubscriptionBtnClicked(itId);} );

            // Subscription offers use two columns at x = -145 and 145, with rows 300 apart
            // starting at -380.
            int posY            = cnt / 2;
            int posX            = cnt % 2;
            Vector2 pos         = new Vector2( (posX - 0.5f) * 290.0f, -posY * 300.0f - 380.0f);
            btn.image.rectTransform.anchoredPosition = pos;
            go.GetComponent<BestOfferShopItemUI>().setItemInfo(si);

            shopItems.Add(si.inapp_id, si);
            cnt++;
        }


        sList                   = ConfigManager.instance.getShopItemsForType("coins");
        int y                   = 0;
        foreach(ShopItem si in sList)
        {
            GameObject go       = PrefabWorkController.Instantiate("Prefabs/elements/CoinsShopItem");
            prefabs.Add(go);
            go.transform.SetParent( scroll.gameObject.transform, false);

            Button btn          = go.GetComponent<Button>();
            string itId         = si.inapp_id;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener( () => { buyBtnClicked(itId);} );

            // Coin packs use three columns at x = -198, 0, 198 and are pushed down past the
            // subscription rows. (cnt + 1) / 2 is the number of those rows by integer division,
            // e.g. cnt = 3 gives 2 rows and a 620 offset.
            int posY            = y / 3;
            int posX            = y % 3 - 1;
            Vector2 pos         = new Vector2( (posX) * 198.0f, -posY * 280.0f - 380.0f - (cnt + 1) / 2 * 310 );
            btn.image.rectTransform.anchoredPosition = pos;
            go.GetComponent<CoinsShopItemUI>().setItemInfo(si);

            shopItems.Add(si.inapp_id, si);
            // The height covers the coin rows plus 300 per subscription row. With 3 subscriptions
            // and 4 packs the last posY is 1, so (1 + 2.5) * 280 + 2 * 300 = 1580. If there are no
            // coin packs this line never runs and the height keeps its previous value.
            scroll.rectTransform.sizeDelta              = new Vector2(scroll.rectTransform.rect.width, (posY + 2.5f) * 280.0f + (cnt + 1) / 2 * 300);
            y++;
        }
    }

    public void setBuyVirtualItemDel(VirtualItemBuyDel _del)
    {
        virtualItemBuyDel = _del;
    }

    public void helpBtnClicked(int i)
    {
    }

    public void lockItmBtnClicked(string id)
    {
        SoundManager.instanse.clickSound();
        TextPopUp.CreateTextPopup(this, Localization.localize("str_item_locked_info"), Localization.localize("str_item_locked_title"));
    }

    public void buyVirtualBtnClicked(string id)
    {
        SoundManager.instanse.clickSound();

        // Coins are checked and deducted before the item is added. The add result picks the popup:
        // 2 shows the received item and notifies virtualItemBuyDel, 3 shows the no-slots popup,
        // and any other value shows neither.
        if (Saves.instance.getCoins() >= virtualShopItems[id].item_price)
        {
            Saves.instance.addCoins(-virtualShopItems[id].item_price); 
            int addResult = Saves.instance.addVirtualShopItem(virtualShopItems[id], virtualShopItems[id].item_number);

            if(addResult == 2)
            {
                WinManager.instance.PushWin("Prefabs/Popups/getItem", eTranslation.TranslationBottom, 0, true, false).GetComponent<GetItem>().setItemId(virtualShopItems[id].item_id);
                if (virtualItemBuyDel != null)
                {
                    virtualItemBuyDel(virtualShopItems[id]);
                }
            }
            else if(addResult == 3)
            {
                WinManager.instance.PushWin("Prefabs/Popups/noSlots", eTranslation.TranslationBottom, 0, true, false).GetComponent<NoSlots>().setItemId(virtualShopItems[id].item_id);
            }

            // The event name follows the item type: ships report bought_monster, bombs report
            // bought_bomb and every other type reports bought_obstacle. Each event goes to both
            // analytics channels.
            if(virtualShopItems[id].type == VirtualShopItemType.VirtualShopItemTypeShip)
            {
                Analitycs.senEvent("bought_monster", "item_id", id);

                string eventName                       = "bought_monster";
                var parameters                         = new Dictionary<string, object>();
                parameters.Add("item_id", virtualShopItems[id].item_id);
                Analitycs.senEventToPayementAnalitics(eventName, parameters);
            }
            else if(virtualShopItems[id].type == VirtualShopItemType.VirtualShopItemTypeBomb)
            {
                Analitycs.senEvent("bought_bomb", "item_id", id);

                string eventName                       = "bought_bomb";
                var parameters                         = new Dictionary<string, object>();
                parameters.Add("item_id", virtualShopItems[id].item_id);
                Analitycs.senEventToPayementAnalitics(eventName, parameters);
            }
            else
            {
                Analitycs.senEvent("bought_obstacle", "item_id", id);

                string eventName                       = "bought_obstacle";
                var parameters                         = new Dictionary<string, object>();
                parameters.Add("item_id", virtualShopItems[id].item_id);
                Analitycs.senEventToPayementAnalitics(eventName, parameters);
            }
            // Reruns active() to refresh the coin label after the deduction; this also rechecks
            // the tutorial step.
            StartCoroutine(active());
        }
        else
        {
            // Not enough coins, so nothing is deducted.
            WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom, 0, true, false);
        }
    }

    public void buySubscriptionBtnClicked(string id)
    {
        SoundManager.instanse.clickSound();


        // Only one subscription may exist at a time. Tapping the owned one collects the day's
        // coins if it is ready and otherwise does nothing. Tapping a different one shows a refusal
        // popup. With none owned, the purchase goes through the store.
        SubscriptionCoinsInfo curSub            = Saves.instance.getCurrentSubscription();
        if(curSub != null)
        {
            if(curSub.inapp_id.Equals(id))
            {
                if(curSub.isReadyToGetCoins())
                {
                    Analitycs.senEvent("subscription_get_coins_tap", string.Empty, string.Empty);

                    // When getCoins returns false the subscription is cleared, but the popup still
                    // shows coinsAtDay for this collection.
                    if(!curSub.getCoins())
                    {
                        Saves.instance.setCurrentSubscription(null);
                    }
                    WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0, true, false).GetComponent<GetCoins>().setCoinsCount(curSub.coinsAtDay);
                    // Rebuilds the current tab so the offer cards reflect the new subscription
                    // state.
                    setType(shopType);
                }
            }
            else
            {
                TextPopUp.CreateTextPopup(this, Localization.localize("str_cant_buy_two_subscription"), Localization.localize("str_cant_buy_two_subscription_title"));
            }
        }
        else
        {
            WinManager.showLoader();
            // The loader stays up until one of the two callbacks hides it; the second callback is
            // the failure path and only hides it.
            Store.instance.PayPack(shopItems[id].inapp_id,

                (string itemId) =>
                {
                    WinManager.hideLoader();

                    Analitycs.senEvent("subscription_bought", "inapp_id", shopItems[id].inapp_id);

                    string eventName                        = "subscription_bought";
                    var parameters                          = new Dictionary<string, object> ();
                    parameters.Add("inapp_id", shopItems[id].inapp_id);
                    Analitycs.senEventToPayementAnalitics(eventName, parameters);

                    Saves.instance.addPurchaseCount(1);
                    // A new subscription pays its first day right away and is then stored as the
                    // current one.
                    SubscriptionCoinsInfo nSub              = new SubscriptionCoinsInfo(shopItems[id]);
                    nSub.getCoins();
                    Saves.instance.setCurrentSubscription(nSub);
                    WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0, true).GetComponent<GetCoins>().setCoinsCount(nSub.coinsAtDay);
                    // The bonus virtual item is the one whose id equals the offer's item_icon. It
                    // is granted, shown in a popup and passed to virtualItemBuyDel.
                    Saves.instance.addVirtualShopItem(ConfigManager.instance.getVirtualItemForId(shopItems[id].item_icon), 1);
                    WinManager.instance.PushWin("Prefabs/Popups/getItem", eTranslation.TranslationBottom, 0, true).GetComponent<GetItem>().setItemId(shopItems[id].item_icon);
                    if (virtualItemBuyDel != null)
                    {
                        virtualItemBuyDel(ConfigManager.instance.getVirtualItemForId(shopItems[id].item_icon));
                    }
                    setType(shopType);
                }, 

                () =>
                {
                    WinManager.hideLoader();
                }
            );
        }
    }

    public void buyBtnClicked(string id)
    {
        SoundManager.instanse.clickSound();
        WinManager.showLoader();
        Store.instance.PayPack(shopItems[id].inapp_id,

        (string itemId) =>
        {
            WinManager.hideLoader();
            Saves.instance.addPurchaseCount(1);

            Debug.Log("itemId = " + itemId);

            // Looks the item up by the id the store returned, not by the tapped id.
            ShopItem item                           = ConfigManager.instance.getShopItemForId(itemId);


            Debug.Log("shopItem = " + item.ToString());

            string eventName                        = "coins_buy";
            var parameters                          = new Dictionary<string, object> ();
            parameters.Add("inapp_id", item.inapp_id);
            Analitycs.senEventToPayementAnalitics(eventName, parameters);

            // Coin packs show the GetCoins popup with item_number; any other type is added to
            // saves through addShopItem with that count.
            if (item.item_type.Equals("coins"))
            {
                WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0, true).GetComponent<GetCoins>().setCoinsCount(item.item_number);
            }
            else
            {
                Saves.instance.addShopItem(item, item.item_number);
            }

            Analitycs.senEvent("Coins_bought", "inapp_id", item.inapp_id);
            StartCoroutine(active());
        },

        () =>
        {
            WinManager.hideLoader();
        }

        );
    }


    public void coinsCountClicked()
    {
        setType("coins");
    }
    public void itemsInfoClicked()
    {
        WinManager.instance.PushWin(WinType.WinTypeItemsInfo, 0, false);
    }

    public override void backClicked()
    {
        SoundManager.instanse.clickSound();
        // PullWin returns the window it removed; when that was this shop, a second pull also
        // closes the window beneath it.
        if(WinManager.instance.PullWin(true, true) == gameObject)
        {
            WinManager.instance.PullWin(true, true);
        }
    }
}
