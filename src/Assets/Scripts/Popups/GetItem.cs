/*
 * Announces a newly gained item and shows its stats. The caller must call setItemId before Start,
 * because Start looks the item up by that id. Start chooses titles and the destination button text
 * from the item type ("bomb", "ship", or anything else treated as an obstacle). It then builds a
 * slot preview and fills the stat labels. The animation hook and OkClicked move the tutorial
 * forward through fixed state numbers. OkClicked finally calls the caller's btnDelegate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GetItem : Popup
{
    public Text title;
    public Text infoLabel;
    public Text nameLabel;
    public Text availableLevelLabel;
    public Text sizeLabel;
    public Text damageLabel;
    public Text fitchaLabel;

    public Text availableLevelValueLabel;
    public Text sizeValueLabel;
    public Text damageValueLabel;
    public Text fitchaValueLabel;

    public Text toDisposalBtnLabel;

    public GameObject virtualItemBack;
    private VirtualShopItemUI vsiUI;
    private VirtualShopItem vsi;

    public Image okBtn;
    public Image toBtn;
    public Image toRadBage;

    private string itemId;

    public override void Start()
    {
        base.Start();

        vsi = ConfigManager.instance.getVirtualItemForId(itemId);

        title.text = Localization.localize(vsi.item_type.Equals("bomb") ? "str_get_bomb_title" : "str_get_ship_title");
        infoLabel.text = Localization.localize(vsi.item_type.Equals("bomb") ? "str_get_bomb" : "str_get_ship");

        // The branches below overwrite the title and info text set just above, so the final text
        // depends on which branch runs.
        if (vsi.item_type.Equals("bomb"))
        {
            title.text = Localization.localize("str_get_bomb_title");
            infoLabel.text = Localization.localize("str_get_bomb");
            toDisposalBtnLabel.text = Localization.localize("str_to_inventory");
            toRadBage.gameObject.SetActive(false);
            Dictionary<string, VirtualShopItem> vsiBombs = Saves.instance.getVirtualShopItemsForType("bomb");
            // The badge appears if any owned bomb has 5 or more copies, the same count Evolution
            // needs for one exchange.
            foreach (KeyValuePair<string, VirtualShopItem> item in vsiBombs)
            {
                if (item.Value.item_number >= 5)
                {
                    toRadBage.gameObject.SetActive(true);
                }
            }
        }
        else if (vsi.item_type.Equals("ship"))
        {
            title.text = Localization.localize("str_get_ship_title");
            infoLabel.text = Localization.localize("str_get_ship");
            toDisposalBtnLabel.text = Localization.localize("str_to_disposal");
            toRadBage.gameObject.SetActive(false);
        }
        else
        {
            title.text = Localization.localize("str_get_obstacle_title");
            infoLabel.text = Localization.localize("str_get_obstacle");
            toDisposalBtnLabel.text = Localization.localize("str_to_disposal");
            toRadBage.gameObject.SetActive(false);
        }

        // These children of the slot prefab are hidden so the slot shows only the item image.
        GameObject newVirtualItemBack = PrefabWorkController.Instantiate("Prefabs/elements/InventorySlot");
        newVirtualItemBack.transform.SetParent(virtualItemBack.transform, false);
        newVirtualItemBack.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        newVirtualItemBack.transform.FindChild("plus").gameObject.SetActive(false);
        newVirtualItemBack.transform.FindChild("nameLabel").gameObject.SetActive(false);
        newVirtualItemBack.transform.FindChild("locked").gameObject.SetActive(false);

        ItemUI itemUI = ItemUI.addItemUIToSlot(newVirtualItemBack, vsi);

        nameLabel.text = itemUI.getLocalizedName();
        availableLevelLabel.text = Localization.localize("str_availible_level") + ":";
        sizeLabel.text = Localization.localize("str_size") + ":";
        damageLabel.text = Localization.localize(vsi.item_type.Equals("bomb") ? "str_damage" : "str_life") + ":";
        fitchaLabel.text = Localization.localize("str_fitcha") + ":";

        availableLevelValueLabel.text = vsi.item_condition.ToString();
        // Obstacles have no diameter or strength, so their size field shows the item name and
        // their damage field shows "-".
        sizeValueLabel.text = vsi.item_type.Equals("obstacle") ? itemUI.getLocalizedName() : vsi.item_diameter.ToString();
        damageValueLabel.text = vsi.item_type.Equals("obstacle") ? "-" : vsi.item_strenght.ToString();
        fitchaValueLabel.text = vsi.getLocalizedNameForFitcha();

        // Before tutorial state 12 the second button is hidden and OK is moved to the centre, so
        // the only choice is OK.
        if (Saves.instance.getTutorialState() < 12)
        {
            okBtn.rectTransform.anchoredPosition = new Vector2(0, okBtn.rectTransform.anchoredPosition.y);
            toBtn.gameObject.SetActive(false);
        }
    }

    protected override void endTranslation()
    {
        base.endTranslation();
        // The tutorial moves from 10 to 11 and from 15 to 16 after the slide-in ends. Invoke finds
        // these methods by name.
        if (Saves.instance.getTutorialState() == 10)
        {
            Invoke("tutorialStepHack1", 0.1f);
        }
        if (Saves.instance.getTutorialState() == 15)
        {
            Invoke("tutorialStepHack2", 0.1f);
        }
    }

    public void tutorialStepHack1()
    {
        Tutorial.ShowTutorialState(11, gameObject);
    }

    public void tutorialStepHack2()
    {
        Tutorial.ShowTutorialState(16, gameObject);
    }

    /// <summary>
    /// This gives the world position of the OK button.
    /// </summary>
    public Vector3 getOkBtnPosition()
    {
        return okBtn.transform.position;
    }

    public void setItemId(string id)
    {
        itemId = id;
    }

    public void toDisposalClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);

        // Bombs go to the inventory window, and every other type goes to the battlefield window.
        if (vsi.item_type.Equals("bomb"))
        {
            WinManager.instance.PushWin(WinType.WinTypeInventory);
        }
        else
        {
            WinManager.instance.PushWin(WinType.WinTypeMyBattlefield);
        }
    }

    public void OkClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);

        // Each check reads the state fresh, so moving from 11 to 12 cannot also match 16 in the
        // same call unless ShowTutorialState sets that state.
        if (Saves.instance.getTutorialState() == 11)
        {
            Tutorial.ShowTutorialState(12, WinManager.instance.GetWinType(WinType.WinTypeShop).gameObject);
        }
        if (Saves.instance.getTutorialState() == 16)
        {
            Tutorial.ShowTutorialState(17, WinManager.instance.GetWinType(WinType.WinTypeInventory).gameObject);
            // The inventory window is made active so the step-17 tutorial is shown on a visible
            // window.
            WinManager.instance.ActiveWin(WinManager.instance.GetWinType(WinType.WinTypeInventory));
        }

        // The optional callback runs last, after the popup has started hiding and the tutorial has
        // moved on.
        if (btnDelegate != null) btnDelegate();
    }
}
