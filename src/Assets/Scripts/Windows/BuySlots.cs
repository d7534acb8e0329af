/*
 * Confirmation window for buying more inventory slots of one type. Initialize computes the price
 * once. buyClicked spends the coins, opens the configured number of slots for the type given by
 * setSlotType, and counts the purchase; if coins are short, it shows the not-enough-coins popup
 * instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BuySlots : Window
{

    public Text titleLabel = null;
    public Text infoLabel = null;
    public Text costLabel = null;

    private int cost = 0;
    private string slotType = null;

    public override System.Collections.IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());
        titleLabel.text = Localization.localize("str_buy_slot_title");
        infoLabel.text = string.Format(Localization.localize("str_buy_slot_info"), ConfigManager.getSlotBuyCount());
        // The price grows with past purchases: a base cost of 50 and a saved count of 2 gives 100.
        // It is not recomputed while the window stays open.
        cost = ConfigManager.getSlotBuyCost() * Saves.instance.getSlotBuyCount();
        costLabel.text = cost + " " + Localization.localize("str_buy");
        yield return null;
    }

    public void closeClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }

    public void setSlotType(string _slotType)
    {
        slotType = _slotType;
    }

    public void buyClicked()
    {
        SoundManager.instanse.clickSound();
        if (Saves.instance.getCoins() >= cost)
        {
            Saves.instance.addCoins(-cost);
            Saves.instance.addInventoryOpenSlot(slotType, ConfigManager.getSlotBuyCount());
            // Raising the saved count makes the next opening of this window show a higher price.
            Saves.instance.addSlotBuyCount(1);
            hideSelf(eTranslation.TranslationBottom);
        }
        else
        {
            WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom);
        }
    }
}
