/*
 * Popup shown when an inventory type has no free slots: it shows one item's card and lets the
 * player buy more slots for coins. setItemId must be called before Start runs, because Start looks
 * up that item to fill the card and the labels. Start also fixes the price. buyClicked then either
 * charges that price, opens slots for the item's type and raises the saved purchase count, or
 * opens the not-enough-coins popup.
 */
using UnityEngine;
using UnityEngine.UI;


public class NoSlots : Popup
{
    public Text title;
    public Text infoLabel;
    public Text nameLabel;
    public Text costLabel;
    public Text lockLabel;
    public Text availableLevelLabel;
    public Text sizeLabel;
    public Text damageLabel;
    public Text fitchaLabel;
    public Text availableLevelValueLabel;
    public Text sizeValueLabel;
    public Text damageValueLabel;
    public Text fitchaValueLabel;

    public GameObject virtualItemBack;


    private VirtualShopItemUI vsiUI;
    /// <summary>
    /// Price computed once in Start. It is not refreshed while the popup is open, so buyClicked
    /// charges this stored value.
    /// </summary>
    private int cost;
    private string itemId;



    public override void Start()
    {
        base.Start();

        VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(itemId);


        title.text = Localization.localize("str_no_slots_title");
        infoLabel.text = string.Format(Localization.localize("str_no_slots"), ConfigManager.getSlotBuyCount()); ;

        // The price grows linearly with the saved purchase count: a base cost of 50 and a saved
        // count of 3 give 150.
        cost = ConfigManager.getSlotBuyCost() * Saves.instance.getSlotBuyCount();
        costLabel.text = cost.ToString() + " " + Localization.localize("str_buy");
        lockLabel.text = Localization.localize("str_lock_item");

        // Builds a plain inventory slot as the card's frame. The plus sign, name and lock overlays
        // are hidden so only the item added by ItemUI shows.
        GameObject slot = PrefabWorkController.Instantiate("Prefabs/elements/InventorySlot");
        slot.transform.SetParent(virtualItemBack.transform, false);
        slot.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        slot.transform.FindChild("plus").gameObject.SetActive(false);
        slot.transform.FindChild("nameLabel").gameObject.SetActive(false);
        slot.transform.FindChild("locked").gameObject.SetActive(false);


        ItemUI iui = ItemUI.addItemUIToSlot(slot, vsi);

        nameLabel.text = iui.getLocalizedName();
        availableLevelLabel.text = Localization.localize("str_availible_level") + ":";
        sizeLabel.text = Localization.localize("str_size") + ":";
        // Bombs get a damage caption and every other type a life caption. Below, obstacles put
        // their name in the size field and a dash in the strength field.
        damageLabel.text = Localization.localize(vsi.item_type.Equals("bomb") ? "str_damage" : "str_life") + ":";
        fitchaLabel.text = Localization.localize("str_fitcha") + ":";


        availableLevelValueLabel.text = vsi.item_condition.ToString();
        sizeValueLabel.text = vsi.item_type.Equals("obstacle") ? iui.getLocalizedName() : vsi.item_diameter.ToString();
        damageValueLabel.text = vsi.item_type.Equals("obstacle") ? "-" : vsi.item_strenght.ToString();
        fitchaValueLabel.text =  vsi.getLocalizedNameForFitcha();
    }

    public void setItemId(string id)
    {
        itemId = id;
    }

    public void OkClicked()
    {

        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);

    }
    public void buyClicked()
    {
        SoundManager.instanse.clickSound();



        if (Saves.instance.getCoins() >= cost)
        {
            VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(itemId);


            // The event carries the purchase count before it is raised.
            Analitycs.senEvent("Slot_bought", "number_of_bought", Saves.instance.getSlotBuyCount().ToString());
            Saves.instance.addCoins(-cost);
            Saves.instance.addInventoryOpenSlot(vsi.item_type, ConfigManager.getSlotBuyCount());
            // Raising the count after granting the slots makes the price higher the next time this
            // popup opens.
            Saves.instance.addSlotBuyCount(1);


            hideSelf(eTranslation.TranslationBottom);
        }
        else
        {
            WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom, 0, true, false);
        }
    }



}
