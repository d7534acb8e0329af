/*
 * Drives an inventory window with four tabs keyed by the strings "ship", "bomb", "obstacle" and
 * "userInfo". The item tabs fill a scroll grid of slots with saved items, and the userInfo tab
 * shows the player name, level, PvP rings and the sound and notification settings. The current tab
 * lives in shopType, and each tab change runs updateTabState to restyle the tab buttons and then
 * updateItems to rebuild the content, so both must follow any change to shopType. When a chooser
 * delegate is set through setChoiseElementMode, the window switches to a picking mode: items come
 * from the passed dictionary instead of saves, unrelated tabs are hidden, and tapping an item
 * closes the window and reports the choice to the delegate. Without a delegate, tapping an item
 * opens an evolution popup and tapping a closed slot opens a slot purchase popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class InventoryWin : Window {
    public Text title;

    public Image scroll;

    public Text monstersLabel;
    public Text bombsLabel;
    public Text userInfoLabel;
    public Text obstacleLabel;

    public Image monstersImage;
    public Image bombsImage;
    public Image userInfoImage;
    public Image obstacleImage;

    public Image monstersHiderImage;
    public Image bombsHiderImage;
    public Image userInfoHiderImage;
    public Image obstacleHiderImage;

    public Image monstersBackImage;
    public Image bombsBackImage;
    public Image userInfoBackImage;
    public Image obstacleBackImage;

    public Button monstersButton;
    public Button bombsButton;
    public Button userInfoButton;
    public Button obstacleButton;

    public Image radCircleBomb;
    public Image radCircleMonstr;
    public Image radCircleObstacle;

    public Image userInfoHolder;
    public Text playerNameLabel;
    public Text changeAvatarLabel;
    public Text changeNickLabel;

    public Text settingsLabel;
    public Text soundLabel;
    public Text notifyLabel;
    public Text restoreLabel;
    public Text mailLabel;
    public Text versionLabel;

    public Image restoreBtn;
    public Image mailBtn;

    public Image soundOn;
    public Image soundOff;
    public Image notifyOn;
    public Image notifyOff;

    public Image playerIcon;
    public Image playerIconBack;

    public Text levelValueLabel;
    public Text pvpOreolLabel;
    public Text pvpOreolButtlesLabel;

    public Image backBtn;
    public Button infoBtn;

    /// <summary>
    /// Items the chooser may pick from; only read in picking mode, where fillScroll filters it by
    /// item_type against shopType.
    /// </summary>
    Dictionary<string, VirtualShopItem> availibleItems;

    /// <summary>
    /// Items shown in the current grid, keyed by item id; rebuilt by fillScroll on every item-tab
    /// refresh and read again by itemTap and setItForImpruve.
    /// </summary>
    Dictionary<string, VirtualShopItem> shopItems;
    /// <summary>
    /// Locked items for the current type from saves; only refreshed outside picking mode, so in
    /// picking mode it keeps whatever an earlier normal fill left.
    /// </summary>
    Dictionary<string,VirtualShopItem> shopItemsLocked;
    /// <summary>
    /// Slot objects in grid order, so slots[0] is the top-left slot used by getFirstMonstrPosition.
    /// </summary>
    List<GameObject> slots = new List<GameObject>();
    /// <summary>
    /// Every pooled object created for the grid (slots and their item views), returned to
    /// PrefabWorkController at the start of the next updateItems.
    /// </summary>
    List<GameObject> prefabs = new List<GameObject>();

    /// <summary>
    /// Chooser delegate; null means normal inventory mode, non-null switches tabs, item sources and
    /// tap handling to picking mode.
    /// </summary>
    IInventoryWinChoise del;

    string typeForChoise = string.Empty;
    /// <summary>
    /// Current tab key; empty until Initialize restores the last saved tab or setChoiseElementMode
    /// or setType sets it.
    /// </summary>
    string shopType = string.Empty;

    public override IEnumerator Initialize() {

        yield return StartCoroutine(base.Initialize());

        this.winType = WinType.WinTypeInventory;

        this.title.text = Localization.localize("str_inventory");

        this.monstersLabel.text = Localization.localize("str_shop_monsters");
        this.bombsLabel.text    = Localization.localize("str_shop_bombs");
        this.obstacleLabel.text = Localization.localize("str_shop_obstacle");
        this.userInfoLabel.text = Localization.localize("str_user_info");

        // Only restores the saved tab when nothing set shopType earlier, so a setChoiseElementMode
        // call made before Initialize keeps its type.
        if (shopType.Length == 0) {
            shopType = Saves.getInventoryLastInset();
        }
        updateTabState();
    }


    /// <summary>
    /// Needs at least one slot built by fillScroll; with an empty slots list, indexing slots[0]
    /// throws.
    /// </summary>
    public Vector3 getFirstMonstrPosition() {
        return slots[0].transform.position;
    }

    public Vector3 getBackBtnPosition() {
        return this.backBtn.transform.position;
    }
        
    /// <summary>
    /// Refreshes tab styling and content each time the window becomes active, so changes made in
    /// other windows (bought slots, evolved items) show up; tutorial step 13 advances to step 14
    /// here.
    /// </summary>
    public override IEnumerator active()
    {
        yield return StartCoroutine(base.active());

        this.updateTabState();

        this.updateItems();
        if(Saves.instance.getTutorialState () == 13)
        {
            Tutorial.ShowTutorialState(14,gameObject);
        }

        yield return null;
    }

    /// <summary>
    /// Enters picking mode for one item type: the type becomes the open tab, the delegate receives
    /// the pick, and only items of that type from _availibleItems are listed.
    /// </summary>
    public void setChoiseElementMode(string type, IInventoryWinChoise _del, Dictionary<string, VirtualShopItem> _availibleItems)
    {
        this.typeForChoise = type;
        this.shopType = type;
        this.del = _del;
        this.availibleItems = _availibleItems;
        this.updateTabState();
        this.updateItems();
      
    }

    public void setTypeClick(string type)
    {
        setType(type);
    }

    /// <summary>
    /// Switches tab, remembers it as the last opened tab in saves, and clears the new-content badge
    /// for the ship or bomb tab; returns this for chaining.
    /// </summary>
    public InventoryWin setType(string type)
    {
        this.shopType = type;
        SoundManager.instanse.clickSound();
        this.updateTabState();
        this.updateItems();
        Saves.setInventoryLastInset(type);
        if (shopType.Equals("ship"))
        {
            Saves.setShipBageOn(false);
        }
        else if (shopType.Equals("bomb"))
        {
            Saves.setBombBageOn(false);
        }
        return this;
    }

    /// <summary>
    /// Shows a popup pointing to the shop's bomb tab when no listed item has a count of 5 or more,
    /// the same threshold fillScroll uses for the upgrade badge; relies on shopItems having been
    /// filled by fillScroll for the current tab.
    /// </summary>
    public InventoryWin setItForImpruve()
    {
        bool needShow = true;

        foreach(var pair in shopItems)
        {
            if (pair.Value.item_number >= 5)
            {
                needShow = false;
            }
        }

        if (needShow)
        {
            TextPopUp tp = TextPopUp.CreateTextPopup(this, Localization.localize("str_nothing_to_impruve_text"), Localization.localize("str_nothing_to_impruve_title"));
            tp.setBtnInfo(Localization.localize("str_to_shop"), new btnCalback(() => {
                ShopWin win = WinManager.instance.PushWin(WinType.WinTypeShop, 0).GetComponent<ShopWin>();
                win.setType("bomb");
            }));
        }
        return this;
    }

    /// <summary>
    /// Normal mode shows all four tabs, resets them to the unselected look (tint 1,146,145,
    /// transparent back, white label), then highlights the selected one (tint 247,247,148, opaque
    /// back, label 129,19,127); the info button is shown for item tabs and hidden on userInfo.
    /// </summary>
    void updateTabState()
    {
        // Badges only appear in normal mode; the obstacle badge is always off.
        if (this.del == null)
        {
            this.monstersButton.gameObject.SetActive(true);
            this.bombsButton.gameObject.SetActive(true);
            this.userInfoButton.gameObject.SetActive(true);
            this.obstacleButton.gameObject.SetActive(true);

            this.radCircleMonstr.gameObject.SetActive(Saves.isShipBageOn());
            this.radCircleBomb.gameObject.SetActive(Saves.isBombBageOn());
            this.radCircleObstacle.gameObject.SetActive(false);

            this.monstersButton.interactable = true;
            this.bombsButton.interactable = true;
            this.userInfoButton.interactable = true;
            this.obstacleButton.interactable = true;

            this.monstersImage.color = new Color(1.0f / 255.0f, 146.0f / 255.0f, 145.0f / 255.0f);
            this.bombsImage.color = new Color(1.0f / 255.0f, 146.0f / 255.0f, 145.0f / 255.0f);
            this.userInfoImage.color = new Color(1.0f / 255.0f, 146.0f / 255.0f, 145.0f / 255.0f);
            this.obstacleImage.color = new Color(1.0f / 255.0f, 146.0f / 255.0f, 145.0f / 255.0f);

            this.monstersHiderImage.gameObject.SetActive(false);
            this.bombsHiderImage.gameObject.SetActive(false);
            this.userInfoHiderImage.gameObject.SetActive(false);
            this.obstacleHiderImage.gameObject.SetActive(false);

            this.monstersBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 0);
            this.bombsBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 0);
            this.userInfoBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 0);
            this.obstacleBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 0);

            this.monstersLabel.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
            this.bombsLabel.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
            this.userInfoLabel.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
            this.obstacleLabel.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

            if (this.shopType.Equals("ship"))
            {
                this.monstersHiderImage.gameObject.SetActive(true);
                this.monstersImage.color = new Color(247.0f / 255.0f, 247.0f / 255.0f, 148.0f / 255.0f);
                this.monstersBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
                this.monstersLabel.color = new Color(129.0f / 255.0f, 19.0f / 255.0f, 127.0f / 255.0f);

                this.infoBtn.gameObject.SetActive(true);
            }
            else if (this.shopType.Equals("bomb"))
            {
                this.bombsHiderImage.gameObject.SetActive(true);
                this.bombsImage.color = new Color(247.0f / 255.0f, 247.0f / 255.0f, 148.0f / 255.0f);
                this.bombsBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
                this.bombsLabel.color = new Color(129.0f / 255.0f, 19.0f / 255.0f, 127.0f / 255.0f);

                this.infoBtn.gameObject.SetActive(true);
            }
            else if (this.shopType.Equals("obstacle"))
            {
                this.obstacleHiderImage.gameObject.SetActive(true);
                this.obstacleImage.color = new Color(247.0f / 255.0f, 247.0f / 255.0f, 148.0f / 255.0f);
                this.obstacleBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
                this.obstacleLabel.color = new Color(129.0f / 255.0f, 19.0f / 255.0f, 127.0f / 255.0f);

                this.infoBtn.gameObject.SetActive(true);
            }
            else if (this.shopType.Equals("userInfo"))
            {
                this.userInfoHiderImage.gameObject.SetActive(true);
                this.userInfoImage.color = new Color(247.0f / 255.0f, 247.0f / 255.0f, 148.0f / 255.0f);
                this.userInfoBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
                this.userInfoLabel.color = new Color(129.0f / 255.0f, 19.0f / 255.0f, 127.0f / 255.0f);

                this.infoBtn.gameObject.SetActive(false);
            }
        }
        else
        {
            this.monstersButton.interactable = false;
            this.bombsButton.interactable = false;
            this.userInfoButton.interactable = false;
            this.obstacleButton.interactable = false;

            if (shopType.Equals("ship"))
            {
                this.monstersButton.interactable = true;
                this.obstacleButton.interactable = true;

                this.monstersHiderImage.gameObject.SetActive(true);
                this.monstersImage.color = new Color(247.0f / 255.0f, 247.0f / 255.0f, 148.0f / 255.0f);
                this.monstersBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

                this.obstacleHiderImage.gameObject.SetActive(false);
                this.obstacleImage.color = new Color(1.0f / 255.0f, 146.0f / 255.0f, 145.0f / 255.0f);
                this.obstacleBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

                this.monstersButton.gameObject.SetActive(true);
                this.bombsButton.gameObject.SetActive(false);
                this.userInfoButton.gameObject.SetActive(false);
                this.obstacleButton.gameObject.SetActive(true);
            }
            else if (shopType.Equals("obstacle"))
            {
                this.monstersButton.interactable = true;
                this.obstacleButton.interactable = true;

                this.obstacleHiderImage.gameObject.SetActive(true);
                this.obstacleImage.color = new Color(247.0f / 255.0f, 247.0f / 255.0f, 148.0f / 255.0f);
                this.obstacleBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

                this.monstersHiderImage.gameObject.SetActive(false);
                this.monstersImage.color = new Color(1.0f / 255.0f, 146.0f / 255.0f, 145.0f / 255.0f);
                this.monstersBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

                this.monstersButton.gameObject.SetActive(true);
                this.bombsButton.gameObject.SetActive(false);
                this.userInfoButton.gameObject.SetActive(false);
                this.obstacleButton.gameObject.SetActive(true);
            }
            else if (this.shopType.Equals("bomb"))
            {
                this.bombsHiderImage.gameObject.SetActive(true);
                this.bombsImage.color = new Color(247.0f / 255.0f, 247.0f / 255.0f, 148.0f / 255.0f);
                this.bombsBackImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);

                this.monstersButton.gameObject.SetActive(false);
                this.bombsButton.gameObject.SetActive(true);
                this.userInfoButton.gameObject.SetActive(false);
                this.obstacleButton.gameObject.SetActive(false);

            }

        }
    }

    /// <summary>
    /// Returns last build's pooled objects, destroys whatever is still under the scroll, then fills
    /// either the user info panel or the item grid.
    /// </summary>
    public void updateItems() {
        slots.Clear ();
        foreach (var prefab in prefabs) {
            PrefabWorkController.Push (prefab);
        }
        prefabs.Clear ();

        for (int i = 0; i < scroll.transform.childCount; ++i) {
            Destroy (scroll.transform.GetChild (i).gameObject);
        }

        if(shopType.Equals ("userInfo")){
            scroll.transform.parent.gameObject.SetActive (false);
            this.fillUserInfo ();
        }
        else{
            this.fillScroll ();
        }
    }


    /// <summary>
    /// Clears the user info badge, hides the grid and shows the info panel; the version text gets
    /// the A/B config id appended when saves holds a non-empty one.
    /// </summary>
    private void fillUserInfo(){
        Saves.setUserInfoBageOn (false);
        userInfoHolder.gameObject.SetActive (true);
        scroll.transform.parent.gameObject.SetActive (false);

        this.playerNameLabel.text = Saves.instance.getPlayerName ();
        this.changeAvatarLabel.text = Localization.localize("str_change_avatar");
        this.changeNickLabel.text = Localization.localize("str_change_name");

        this.settingsLabel.text = Localization.localize("str_options");
        this.soundLabel.text = Localization.localize("str_sound");
        this.notifyLabel.text = Localization.localize("str_notification");
        this.restoreLabel.text = Localization.localize("str_restore_purchases");
        this.mailLabel.text = Localization.localize("str_email");

        this.levelValueLabel.text = Saves.instance.getLevel().ToString();

        if (Saves.instance.getABConfigId().Length > 0)
        {
            this.versionLabel.text = LoadAppMediator.instance.version + " " + Saves.instance.getABConfigId();
        }
        else
        {
            this.versionLabel.text = LoadAppMediator.instance.version;
        }

        // The restore button is hidden and the mail button is moved to x = 0 to center it in the
        // freed space.
        this.restoreBtn.gameObject.SetActive(false);
        this.mailBtn.rectTransform.anchoredPosition = new Vector2(0, this.mailBtn.rectTransform.anchoredPosition.y);

        this.setUI ();

        this.setPvPOreols ();

        this.playerIcon.sprite = WinManager.instance.getSprite (Saves.instance.getPlayerAvatar (), "userInfoPvpOrelIcon");
    }


    /// <summary>
    /// Grid size is open slots + locked items + the configured count of extra locked slots.
    /// Example: 6 open, 2 locked items, config 4 gives 12 slots; with 3 owned items, slots 0-2 hold
    /// items, 3-5 are empty open slots, 6-7 show dimmed locked items, and 8-11 show a plus.
    /// </summary>
    private void fillScroll(){
        userInfoHolder.gameObject.SetActive (false);
        scroll.transform.parent.gameObject.SetActive (true);

        List<string> lockedItemsKeys = new List<string>();

        // Normal mode reads owned and locked items from saves; picking mode keeps lockedItemsKeys
        // empty, so no locked-item slots are built.
        if (this.del == null) {
            shopItems = Saves.instance.getVirtualShopItemsForType (shopType);
            shopItemsLocked = Saves.instance.getVirtualShopItemsLockedForType (shopType);
            lockedItemsKeys = new List<string> (shopItemsLocked.Keys);
        }
        else {
            shopItems = new Dictionary<string, VirtualShopItem> ();
            foreach (var pair in availibleItems)
            {
                if (pair.Value.item_type.Equals (shopType))
                {
                    shopItems.Add (pair.Key, pair.Value);
                }
            }
        }

        List<string> itemsKeys = new List<string> (shopItems.Keys);

        int maxSlotsCounts = ((Saves.instance.getInventoryOpenSlot (shopType) + lockedItemsKeys.Count + ConfigManager.getInventoryLockedSlotsCount ()));
        for(int i = 0; i < maxSlotsCounts; ++i){
            GameObject slot = PrefabWorkController.Instantiate ("Prefabs/elements/InventorySlot");
            slots.Add (slot);
            prefabs.Add (slot);
            slot.transform.SetParent (scroll.gameObject.transform, false);

            Button slotBtn = slot.GetComponent<Button> ();
            // Pooled slots may keep listeners from an earlier use, so they are cleared before new
            // ones are added.
            slotBtn.onClick.RemoveAllListeners ();
            int line = i / 4;
            int column = (i % 4) - 2;
            Vector2 pos = new Vector2 ((column + 0.5f)*152, -line*240 - 400);
            slotBtn.image.rectTransform.anchoredPosition = pos;


            VirtualShopItem currentItem = null;
            ItemUI itemUI = null;


            Image plus = slot.transform.FindChild ("plus").GetComponent<Image> (); 


            Image slotImage = null;
            // Obstacles use the square slot frame and every other type uses the round one; the
            // unused frame is hidden so a reused pooled slot shows only one.
            if (shopType.Equals("obstacle"))
            {
                slotImage = slot.transform.FindChild("itemSlotSquared").GetComponent<Image>();
                slot.transform.FindChild("itemSlot").gameObject.SetActive(false);
                slotImage.gameObject.SetActive(true);
            }
            else
            {
                slotImage = slot.transform.FindChild("itemSlot").GetComponent<Image>();
                slot.transform.FindChild("itemSlotSquared").gameObject.SetActive(false);
                slotImage.gameObject.SetActive(true);
            }

            // Item slots come first: slot i shows the i-th owned item, in the dictionary's key
            // order.
            if (i < itemsKeys.Count) {
                currentItem = shopItems[itemsKeys[i]];
                string itId = itemsKeys[i];
                slotBtn.onClick.AddListener (() => {
                    this.itemTap (itId);
                });
                itemUI = ItemUI.addItemUIToSlot (slot, currentItem);
                prefabs.Add (itemUI.gameObject);
                itemUI.setCount (currentItem.item_number);

                // A count of 5 or more marks the item as ready to upgrade.
                if (currentItem.item_number >= 5)
                {
                    itemUI.showUpdateBage();
                }

                Text nameLabel = slot.transform.FindChild("nameLabel").GetComponent<Text>();
                nameLabel.text = itemUI.getLocalizedName();
            }
            else if (i - Saves.instance.getInventoryOpenSlot (shopType) < lockedItemsKeys.Count && i >= Saves.instance.getInventoryOpenSlot (shopType)) {
                currentItem = shopItemsLocked [lockedItemsKeys [i - Saves.instance.getInventoryOpenSlot (shopType)]];

                itemUI = ItemUI.addItemUIToSlot (slot, currentItem);
                prefabs.Add (itemUI.gameObject);
                itemUI.rt.SetSiblingIndex (0);
                itemUI.setCount (currentItem.item_number);

                Text nameLabel = slot.transform.FindChild("nameLabel").GetComponent<Text>();
                nameLabel.text = itemUI.getLocalizedName();

                slotImage.color = new Color (0, 0, 0, 0.4f);
            }
            else {
                Text nameLabel = slot.transform.FindChild("nameLabel").GetComponent<Text>();
                nameLabel.text = string.Empty;
            }

            Image lockImage = slot.transform.FindChild ("locked").GetComponent<Image> ();
            // Open slots show neither lock nor plus; past them, locked items show a lock and
            // masked view, and the remaining slots show a plus. Every slot at or past the open
            // count opens the slot purchase popup when tapped.
            if (i < Saves.instance.getInventoryOpenSlot (shopType)) {
                lockImage.gameObject.SetActive (false);
                plus.gameObject.SetActive (false);
            }
            else {
                if (i - Saves.instance.getInventoryOpenSlot (shopType) < lockedItemsKeys.Count) {
                    lockImage.gameObject.SetActive (true);
                    plus.gameObject.SetActive (false);
                    if (itemUI != null)
                    {
                        itemUI.setItMask();
                    }
                }
                else {
                    lockImage.gameObject.SetActive (false);
                    plus.gameObject.SetActive (true);
                }
                slotBtn.onClick.AddListener (() => {
                    this.closedSlotTap ();
                });
            }

            scroll.rectTransform.sizeDelta = new Vector2 (scroll.rectTransform.rect.width, (line + 2.5f)*240);
        }
    }


    /// <summary>
    /// Walks the six ring entries named pvpOreolsImg1 to pvpOreolsImg6, writing each one's required
    /// win count from config; only the entry matching the saved ring id gets the player avatar at
    /// full white, and the icon back takes that ring's color.
    /// </summary>
    private void setPvPOreols(){
        var currentOreolId = Saves.instance.getOreolId ();

        this.pvpOreolLabel.text = Localization.localize ("str_userInfo_oreols");
        this.pvpOreolButtlesLabel.text = Saves.instance.getPvPVins ().ToString();

        GameObject pvpOreolsHolder = this.userInfoHolder.transform.FindChild ("pvpOreols").gameObject;

        for (int i = 1; i <= 6; i++) {
            var pvpImg = pvpOreolsHolder.transform.FindChild ("pvpOreolsImg" + i.ToString ()).gameObject;

            if (currentOreolId == i) {
                var avatar = pvpImg.transform.FindChild ("avatar").GetComponent<Image> ();
                avatar.sprite = WinManager.instance.getSprite (Saves.instance.getPlayerAvatar (), "userInfoPvpOrelIcon");
                avatar.color = new Color (1.0f, 1.0f, 1.0f);
            }

            int needVins = ConfigManager.getOreolVins (i);

            pvpImg.transform.FindChild ("Text").GetComponent<Text> ().text = needVins.ToString () + " " + Localization.localize ("str_userInfo_victores");
        }

        this.playerIconBack.color = ConfigManager.getOreolColor (currentOreolId);
    }

    public void avatarClicked(){
        SoundManager.instanse.clickSound ();
        WinManager.instance.PushWin (WinType.WinTypeAvatarChoise, 0);
    }

    public void nameClicked(){
        SoundManager.instanse.clickSound ();
        WinManager.instance.PushWin ("Prefabs/Popups/ChoiseName", eTranslation.TranslationTop, 0.0f);
    }

    /// <summary>
    /// Each setting has an on and an off image, and exactly one of the pair is visible, following
    /// the saved flag.
    /// </summary>
    private void setUI()
    {
        if (Saves.instance.getSoundOn())
        {
            this.soundOn.gameObject.SetActive(true);
            this.soundOff.gameObject.SetActive(false);
        }
        else
        {
            this.soundOn.gameObject.SetActive(false);
            this.soundOff.gameObject.SetActive(true);
        }

        if (Saves.instance.getNotifyOn())
        {
            this.notifyOn.gameObject.SetActive(true);
            this.notifyOff.gameObject.SetActive(false);
        }
        else
        {
            this.notifyOn.gameObject.SetActive(false);
            this.notifyOff.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Normal mode opens the evolution popup for the owned item, or a max-level popup when config
    /// has no next level. Picking mode closes this window first and then hands the id and its
    /// configured type to the delegate.
    /// </summary>
    public void itemTap(string id) {
        SoundManager.instanse.clickSound ();
        if (this.del == null)
        {
            VirtualShopItem nextLevelItem = ConfigManager.instance.getNextLevelVirtualItem(id);
            if (nextLevelItem == null)
            {
                TextPopUp.CreateTextPopup(this, Localization.localize("str_max_level_item"), Localization.localize("str_max_level_item_title"));
                return;
            }

            Evolution win = WinManager.instance.PushWin("Prefabs/Popups/Evolution", eTranslation.TranslationBottom, 0).GetComponent<Evolution>();
            win.setFromVSI(this.shopItems[id]);
        }
        else
        {
            VirtualShopItem currentItem = ConfigManager.instance.getVirtualItemForId(id);
            this.backClicked();
            this.del.elementChoisen(id, currentItem.item_type);
        }
    }

    /// <summary>
    /// The purchase popup is told the current tab type, so slots are bought for that type only.
    /// </summary>
    public void closedSlotTap(){
        BuySlots win = WinManager.instance.PushWin ("Prefabs/Popups/BuySlots", eTranslation.TranslationBottom, 0).GetComponent<BuySlots> ();
        win.setSlotType (this.shopType);
    }

    /// <summary>
    /// Flips the saved flag, refreshes the icons, then starts or stops background music to match
    /// the new value.
    /// </summary>
    public void soundBtnClicked(){

        Saves.instance.setSoundOn (!Saves.instance.getSoundOn());
        this.setUI ();
        if (Saves.instance.getSoundOn ())
        {
            SoundManager.instanse.startBackSound();
        }
        else
        {
            SoundManager.instanse.stopBackSound();
        }
        SoundManager.instanse.clickSound ();
    }

    public void notifyBtnClicked(){

        Saves.instance.setNotifyOn(!Saves.instance.getNotifyOn());
        this.setUI ();

        SoundManager.instanse.clickSound ();
    }

    public void mailBtnClicked(){
        
        SoundManager.instanse.clickSound ();
        Application.OpenURL ("mailto:support@mail.example?subject=" + WWW.EscapeURL(Localization.localize ("str_game_name")));
    }

    /// <summary>
    /// Shows a loader while the store restores; each restored id is looked up in config and added
    /// to saves with that item's item_number, and the loader is hidden when the restore ends or
    /// fails.
    /// </summary>
    public void restoreBtnClicked()
    {
        SoundManager.instanse.clickSound();
        
        WinManager.showLoader();
        Store.instance.RestorePurchases(
          new purchaseCompliteDelegate((string itemId) => {
              ShopItem restoredItem = ConfigManager.instance.getShopItemForId(itemId);
              Saves.instance.addShopItem(restoredItem, restoredItem.item_number);
          }),
          new purchaseErrorDelegate(() => { WinManager.hideLoader(); }),
          new restoreEndDelegate(() => { WinManager.hideLoader(); })
        );
    }



    public void itemsInfoClicked()
    {
        WinManager.instance.PushWin(WinType.WinTypeItemsInfo, 0);
    }

    /// <summary>
    /// Pops the top window; when the popped window is this one, a second pull also removes the
    /// window beneath it.
    /// </summary>
    public override void backClicked ()
    {
        SoundManager.instanse.clickSound ();
        if (WinManager.instance.PullWin (true) == this.gameObject) {
            WinManager.instance.PullWin (true);
        }
    }

}
