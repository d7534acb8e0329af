/*
 * Lets the player convert an inventory item into its next-level version at a rate of five to one,
 * for a coin price. The caller must pass the source item through setFromVSI before Start runs,
 * because Start calls updateInfo, which reads it. updateInfo finds the next-level item and fills
 * both preview slots. It also computes two prices: one for converting every full group of five and
 * one for converting a single group. The two click handlers pay the price and swap the items in
 * Saves, open a follow-up popup chosen by the result of adding the item, and report analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class Evolution : Popup
{
    public Text title;
    public Text infoLabel;
    public Text createLabel;
    public Text createOneLabel;
    public GameObject leftOperand;
    public GameObject rightOperand;
    public Text leftName;
    public Text rightName;

    /// <summary>
    /// firstCount is how many source items will be used up and secondCount is how many next-level
    /// items they make; both are set in updateInfo.
    /// </summary>
    private int firstCount = 0;
    private int secondCount = 0;
    private VirtualShopItem firstItem;
    private VirtualShopItem secondItem;
    private VirtualShopItemUI firstItemUI;
    private VirtualShopItemUI secondItemUI;
    /// <summary>
    /// cost pays for converting every full group of five, and costOne pays for converting one
    /// group; both are truncated to an int.
    /// </summary>
    private int cost;
    private int costOne;

    public override void Start()
    {
        base.Start();

        title.text = Localization.localize("str_evolution_title");
        infoLabel.text = Localization.localize("str_evolution_info");

        // The same slot prefab is used twice, once under each operand. SetParent with false keeps
        // the prefab's local layout, and the zero anchored position centres the slot in its
        // parent.
        GameObject prefab = (GameObject)Resources.Load("Prefabs/elements/ItemPrefab");

        GameObject itemL = Instantiate(prefab) as GameObject;
        itemL.transform.SetParent(leftOperand.transform, false);
        firstItemUI = itemL.GetComponent<VirtualShopItemUI>();
        itemL.GetComponent<Image>().rectTransform.anchoredPosition = new Vector2(0, 0);

        GameObject itemR = Instantiate(prefab) as GameObject;
        itemR.transform.SetParent(rightOperand.transform, false);
        secondItemUI = itemR.GetComponent<VirtualShopItemUI>();
        itemR.GetComponent<Image>().rectTransform.anchoredPosition = new Vector2(0, 0);

        updateInfo();
    }

    protected override void endTranslation()
    {
        base.endTranslation();
        // Tutorial state 14 moves on to 15 only after the slide-in animation has finished.
        if (Saves.instance.getTutorialState() == 14)
        {
            // Invoke looks the method up by its name string, so renaming tutorialStepHack would
            // silently stop this step from running.
            Invoke("tutorialStepHack", 0.1f);
        }
    }

    public void tutorialStepHack()
    {
        Tutorial.ShowTutorialState(15, gameObject);
    }

    /// <summary>
    /// This returns the world position of the single-create label, not the position of a button.
    /// </summary>
    public Vector3 getOkBtnPosition()
    {
        return createOneLabel.transform.position;
    }

    public void updateInfo()
    {
        firstItemUI.setItemInfo(firstItem);
        // The target item is the configured next level of the source item's id.
        secondItem = ConfigManager.instance.getNextLevelVirtualItem(firstItem.item_id);
        secondItemUI.setItemInfo(secondItem);
        // Integer division drops any leftovers. For example, 13 items give firstCount = 10 and
        // secondCount = 2, so 3 items are left untouched.
        firstCount = (firstItem.item_number / 5) * 5;
        secondCount = firstItem.item_number / 5;

        leftName.text = Localization.localize("str_item_name_" + firstItem.item_id);
        rightName.text = Localization.localize("str_item_name_" + secondItem.item_id);

        // The percent is applied to the combined price of both items. For example, with source
        // price 100, next-level price 300, 13 items and 50%: (300*2 + 100*10)*50/100 = 800. For
        // the same items, costOne is (300 + 500)*50/100 = 400.
        cost = (int)(((float)(secondItem.item_price * secondCount + firstItem.item_price * firstCount) * ConfigManager.getEvolutionCostPercent()) / 100.0f);
        costOne = (int)(((float)(secondItem.item_price + firstItem.item_price * 5) * ConfigManager.getEvolutionCostPercent()) / 100.0f);       

        createLabel.text = Localization.localize("str_create") + " " + cost.ToString();
        createOneLabel.text = Localization.localize("str_create_one") + " " + costOne.ToString();

        firstItemUI.setCount(firstCount);
        secondItemUI.setCount(secondCount);
    }

    /// <summary>
    /// This only stores the item. Start reads it through updateInfo, so it must be called before
    /// Start.
    /// </summary>
    public void setFromVSI(VirtualShopItem _firstItem)
    {
        firstItem = _firstItem;
    }

    public void createClicked()
    {   		
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);        

        // The check is against the full cost of converting every group.
        if (Saves.instance.getCoins() < cost)
        {
            WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom, 0.0f, true);
            return;
        }

        // With fewer than 5 source items, secondCount is 0 and nothing is charged or exchanged.
        if (secondCount > 0)
        {
            Saves.instance.addCoins(-cost);
            Saves.instance.addVirtualShopItem(firstItem, -firstCount);
            // The return value chooses the follow-up popup: 2 opens getItem and 3 opens noSlots,
            // both for the new item.
            int getFlag = Saves.instance.addVirtualShopItem(secondItem, secondCount);

            if (firstItem.item_type.Equals("ship"))
            {
            }
            else if (firstItem.item_type.Equals("bomb"))
            {
                Analitycs.senEvent("bomb_mission_recived", "item_id", firstItem.item_id);
            }

            if (getFlag == 2)
            {
                WinManager.instance.PushWin("Prefabs/Popups/getItem", eTranslation.TranslationBottom, 0.0f, true).GetComponent<GetItem>().setItemId(secondItem.item_id);
            }
            else if (getFlag == 3)
            {
                WinManager.instance.PushWin("Prefabs/Popups/noSlots", eTranslation.TranslationBottom, 0.0f, true).GetComponent<NoSlots>().setItemId(secondItem.item_id);
            }

            // Any type other than "ship" is reported under the bomb event names.
            if (firstItem.item_type.Equals("ship"))
            {
                Analitycs.senEvent("monster_upgraded", "item_id", firstItem.item_id);
                string event_tag = "monster_evolution";	            
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData.Add("item_id", firstItem.item_id);
                Analitycs.senEventToPayementAnalitics(event_tag, eventData);
            }
            else
            {
                Analitycs.senEvent("bomb_upgraded", "item_id", firstItem.item_id);
                string event_tag = "bomb_evolution";	            
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData.Add("item_id", firstItem.item_id);
                Analitycs.senEventToPayementAnalitics(event_tag, eventData);
            }
        }
    }

    public void createOneClicked()
    {
        SoundManager.instanse.clickSound();

        // Unlike createClicked, this popup stays open when coins are short and hides only once an
        // exchange actually happens.
        if (Saves.instance.getCoins() < costOne)
        {
            WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom, 0.0f, true);
            return;
        }

        if (secondCount > 0)
        {
            hideSelf(eTranslation.TranslationBottom);        
            Saves.instance.addCoins(-costOne);
            // Exactly one group is used: 5 source items are removed and 1 next-level item is
            // added.
            Saves.instance.addVirtualShopItem(firstItem, -5);
            int getFlag = Saves.instance.addVirtualShopItem(secondItem, 1);

            if (getFlag == 2)
            {
                WinManager.instance.PushWin("Prefabs/Popups/getItem", eTranslation.TranslationBottom, 0.0f, true).GetComponent<GetItem>().setItemId(secondItem.item_id);
            }
            else if (getFlag == 3)
            {
                WinManager.instance.PushWin("Prefabs/Popups/noSlots", eTranslation.TranslationBottom, 0.0f, true).GetComponent<NoSlots>().setItemId(secondItem.item_id);
            }

            if (firstItem.item_type.Equals("ship"))
            {
                Analitycs.senEvent("monster_upgraded", "item_id", firstItem.item_id);
                string event_tag = "monster_evolution";	            
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData.Add("item_id", firstItem.item_id);
                Analitycs.senEventToPayementAnalitics(event_tag, eventData);
            }
            else
            {
                Analitycs.senEvent("bomb_upgraded", "item_id", firstItem.item_id);
                string event_tag = "bomb_evolution";	            
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData.Add("item_id", firstItem.item_id);
                Analitycs.senEventToPayementAnalitics(event_tag, eventData);
            }
        }
    }

    public void closeClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }
}
