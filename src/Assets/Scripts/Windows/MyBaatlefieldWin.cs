/*
 * Pvp preparation screen where the player arranges ships and obstacles on their own field as the
 * defence layout kept in saves. initializeGameParam builds up to five item buttons from saved
 * inventory, then places the saved layout while taking those items off the buttons, and locks
 * dragging when the field is full. Dropping a button onto the field places an item, and dragging a
 * placed item off returns it. setPreparationEnded writes the layout back, closes the window and
 * runs the callback from setSaveCompletedDel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MyBaatlefieldWin : GameWinPvp
{

    public Text preparationTitleLabel = null;
    public Text preparationInfoLabel = null;

    /// <summary>
    /// Run after the layout is saved and the window removed; it may stay null.
    /// </summary>
    private SaveCompleted saveCompletedDel = null;

    /// <summary>
    /// Derives a square cell size for BombGrid from the window size, then places and scales the
    /// ready button relative to that grid.
    /// </summary>
    protected override void setButtonsGreedParam()
    {
        float shipSize = 40f;
        if (WinManager.isLongScreen)
        {
            // Long screens use a three-column grid about 2.3 cells tall. A window 1000 high with a
            // 300-high bottom field gives (1000 - 600 - 10) * 0.4 = 156 per cell, and a grid (156
            // + 10) * 3 + 20 = 518 wide.
            shipSize = (WinManager.instance.winSize.y - 2 * bottomGameField.rect.height - 10) * 0.4f;
            BombGrid.childAlignment = TextAnchor.UpperCenter;
            BombGrid.spacing = new Vector2(10f,10f);
            BombGrid.GetComponent<RectTransform>().sizeDelta = new Vector2((shipSize + BombGrid.spacing.x) * 3 + 20, shipSize * 2.3f);
            RectTransform rt = BombGrid.GetComponent<RectTransform>();
            Vector2 gridPos = rt.anchoredPosition;
            Vector2 gridSize = rt.rect.size;
            if (readyBtn != null)
            {
                readyBtn.rt.anchoredPosition = new Vector2( 
                    gridPos.x - WinManager.instance.winSize.x / 2  + shipSize + BombGrid.spacing.x,
                    gridPos.y + gridSize.y / 2 - shipSize / 2 + BombGrid.spacing.y/2);
                readyBtn.transform.localScale = new Vector3(shipSize / 75f, shipSize / 75f, 1f);
            }
        }
        else
        {
            // Regular screens use five columns: a window 800 high with a 250-high field gives (800
            // - 500 - 20) * 0.65 = 182.
            shipSize = ((WinManager.instance.winSize.y - 2*bottomGameField.rect.height) - 20) * 0.65f;
            float height = shipSize;
            // The cell is capped when five cells would exceed 60% of the width. At width 1280, 910
            // > 768, so the cell drops to 153.6, while the grid height keeps the uncapped 182 plus
            // 10.
            if (shipSize * 5 > WinManager.instance.winSize.x * 0.6f)
            {
                shipSize = WinManager.instance.winSize.x * 0.12f;
            }
            BombGrid.GetComponent<RectTransform>().sizeDelta = new Vector2((shipSize + BombGrid.spacing.x) * 5 , height + 10);
            if (readyBtn != null)
            {
                readyBtn.transform.localScale = new Vector3(shipSize / 75f, shipSize / 75f, 1f);
                readyBtn.rt.anchoredPosition = new Vector2(-50, BombGrid.GetComponent<RectTransform>().anchoredPosition.y + (height + 10) / 2);
            }
        }
        BombGrid.cellSize = new Vector2(shipSize, shipSize);
    }

    public Vector3 getBottomFieldCentrPosition()
    {
        return bottomGameField.transform.position;
    }

    /// <summary>
    /// Places each saved placement on the field and takes one of that item off the buttons.
    /// removeShipFromBtns returns false both when no button matches and when a button's count stays
    /// above zero. In either case one is also taken from avalibleItems, and the entry is dropped at
    /// zero. Must run after addShipBtnsFromSave, which fills both.
    /// </summary>
    protected void addSelfShipsFromDisposal()
    {
        List<ShipMapData> disposal = Saves.instance.getPvpShipsDisposal();
        for (int i = 0; i < disposal.Count; i++)
        {
            addSelfItem(disposal[i], true);
            if (!removeShipFromBtns(disposal[i].id))
            {
                if (avalibleItems.ContainsKey(disposal[i].id))
                {
                    avalibleItems[disposal[i].id].item_number--;
                    if (avalibleItems[disposal[i].id].item_number <= 0)
                    {
                        avalibleItems.Remove(disposal[i].id);
                    }
                }

            }

        }
    }


    /// <summary>
    /// Decrements every button whose item id matches. Returns true only when one reaches zero: that
    /// slot's plus sign is restored, its drag handler and button are ended and destroyed, and it is
    /// removed from itemBtns. The immediate return means the dictionary is not enumerated again
    /// after the removal.
    /// </summary>
    public bool removeShipFromBtns(string id)
    {
        foreach (KeyValuePair<int, ItemUI> pair in itemBtns)
        {
            if (pair.Value.vsi.item_id.Equals(id))
            {
                pair.Value.addCount(-1);
                if (pair.Value.count == 0)
                {
                    itemSlots[pair.Key].plus.gameObject.SetActive(true);
                    pair.Value.dragHanadler.OnEndDrag(null);
                    Destroy(pair.Value.dragHanadler.gameObject);
                    Destroy(pair.Value.gameObject);
                    itemBtns.Remove(pair.Key);
                    endDrag();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Turns dragging off on every button when locked and back on when not. Callers lock once the
    /// field holds as many items as getCountPlacesInBattlefield allows.
    /// </summary>
    protected void lockShips(bool isLocked = true)
    {
        foreach (KeyValuePair<int, ItemUI> pair in itemBtns)
        {
            pair.Value.dragHanadler.GetComponent<DragHandeler>().isOn = !isLocked;
        }
    }

    /// <summary>
    /// Builds avalibleItems from saved ship and obstacle inventory and shows the first five after
    /// sorting. Dictionary.Add throws if an obstacle id equals a ship id.
    /// </summary>
    protected void addShipBtnsFromSave()
    {
            avalibleItems = new Dictionary<string,VirtualShopItem>(Saves.instance.getVirtualShopItemsForType("ship"));
            Dictionary<string, VirtualShopItem> obstacles = Saves.instance.getVirtualShopItemsForType("obstacle");
            foreach (KeyValuePair<string, VirtualShopItem> pair in obstacles)
            {
                avalibleItems.Add(pair.Key, pair.Value); 
            }
            List<VirtualShopItem> tempList = new List<VirtualShopItem>(avalibleItems.Values);
            // Ships come before obstacles. Ships sort by strength and obstacles by price, highest
            // first in each group, so with ship strengths 3 and 7 the ship with 7 takes slot 0.
            tempList.Sort(delegate(VirtualShopItem x, VirtualShopItem y) {
                if (x.isObstacle && y.isObstacle)
                {
                    if (x.item_price == y.item_price)
                    {
                        return 0;
                    }
                    else if (x.item_price > y.item_price)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }

                }
                else if (x.isObstacle)
                {
                    return 1;
                }
                else if (y.isObstacle)
                {
                    return -1;
                }
                else
                {
                    if (x.item_strenght == y.item_strenght)
                    {
                        return 0;
                    }
                    else if (x.item_strenght > y.item_strenght)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }

                }
            });
            // Items past the fifth get no button and stay reachable through avalibleItems, which
            // slotTap passes to the inventory.
            for (int i = 0; i < Utils.Min<int>(5,tempList.Count); i++)
            {
                addItemBtn(i, tempList[i].item_id, tempList[i].item_number);
            }
    }

    public override void initializeGameParam()
    {
        touchToReplaceLabel.text = Localization.localize("str_touch_ship_to_replace");
        bottomGameFieldRaycaster = bottomGameField.GetComponent<GraphicRaycaster>();
        readyLabel.text = Localization.localize("str_ok");
        preparationTitleLabel.text = Localization.localize("str_battle_prepare_title");
        // The info text depends on whether a layout has already been saved.
        if (Saves.instance.getPvpShipsDisposal().Count == 0)
        {
            preparationInfoLabel.text = Localization.localize("str_battle_prepare");
        }
        else
        {
            preparationInfoLabel.text = Localization.localize("str_battle_change_battle_disposal");
        }
        // Order matters: the buttons must exist before the saved layout takes items from them, and
        // the lock uses the count of items that layout placed.
        addShipBtnsFromSave();
        addSelfShipsFromDisposal();
        lockShips(selfItems.Count >= Saves.instance.getCountPlacesInBattlefield());
    }

    public override IEnumerator active()
    {
        yield return StartCoroutine(base.active());
        // Moves the tutorial on from step 20, which the name popup shows, to step 21.
        if (Saves.instance.getTutorialState() == 20)
        {
            Tutorial.ShowTutorialState(21, gameObject);
        }
        yield return null;
    }

    public Vector3 getFirstShipSlotPosition()
    {
        List<int> keys = new List<int>(itemBtns.Keys);
        return itemBtns[keys[0]].transform.position;
    }

    public void setSaveCompletedDel(SaveCompleted _saveCompletedDel)
    {
        saveCompletedDel = _saveCompletedDel;
    }

    /// <summary>
    /// Converts each placed item into a ShipMapData. The position of its parent cell is turned into
    /// field coordinates, and hit points and shield are copied only for ships. The new list
    /// replaces the stored layout before the window is removed and the callback runs.
    /// </summary>
    public void setPreparationEnded()
    {
        SoundManager.instanse.clickSound();
        List<ShipMapData> disposal = new List<ShipMapData>();
        for (int i = 0; i < selfItems.Count; i++)
        {
            Item item = selfItems[i];
            if (item != null)
            {
                VirtualShopItem vsi = item.info;
                ShipMapData smd = new ShipMapData();
                smd.id = vsi.item_id;
                Vector2 pos =  GameManager.fieldPosToCoord(item.transform.parent.GetComponent<RectTransform>().anchoredPosition, new Vector2(bottomGameField.rect.width, bottomGameField.rect.height));
                smd.x = (int)pos.x;
                smd.y = (int)pos.y;
                if (item.type == VirtualShopItemType.VirtualShopItemTypeShip)
                {
                    Ship ship = (Ship)item;
                    smd.HP = ship.hp;
                    smd.shieldHP = ship.shieldHP;
                }
                disposal.Add(smd);
            }
        }
        Saves.instance.setPvpShipsDisposal(disposal);
        WinManager.instance.RemoveWin(this);
        if (saveCompletedDel != null)
        {
            saveCompletedDel();
        }
        
    }

    protected override void setWinState()
    {
        // The ready button is available only while at least one item is placed.
        readyBtn.setActive(selfItems.Count > 0);
    }

    public override void slotTap(int i)
    {
        SoundManager.instanse.clickSound();
        // Remembers the tapped slot before opening the inventory in choose mode, with the current
        // avalibleItems as the choices.
        slotTappedNumber = i;
        InventoryWin wInvetory = WinManager.instance.PushWin(WinType.WinTypeInventory).GetComponent<InventoryWin>();
        wInvetory.setChoiseElementMode("ship", this,avalibleItems);
    }

    public override void backClicked()
    {
        // Leaving is blocked until some layout has been saved; the check uses the stored layout,
        // not the items currently on the field.
        if (Saves.instance.getPvpShipsDisposal().Count == 0)
        {
            TextPopUp.CreateTextPopup(this, Localization.localize("str_need_save_disposal_text"), Localization.localize("str_need_save_disposal_title"));
        }
        else
        {
            base.backClicked();
        }
    }

    /// <summary>
    /// Handles every drop. Physics on placed items, switched on in startDragElem, is switched off
    /// first. A ship or obstacle dropped outside bottomDropField is taken off the field, and one
    /// dropped onto bottomDropField from elsewhere is placed. Other drops snap back and go to the
    /// base handler.
    /// </summary>
    public override void HasChangedCompute(GameObject obj, GameObject target, DragHandeler dh, VirtualShopItem info)
    {
        for (int i = 0; i < selfItems.Count; i++)
        {
            selfItems[i].getUI().dragHanadler.enablePhysic(false);
        }
        if (!target.name.Equals("bottomDropField"))
        {
            if (info.item_type.Equals("ship") || info.item_type.Equals("obstacle"))
            {
                lockShips(false);
                endDrag();
                // The dragged object holds the item under a child named ship or obstacle; if
                // neither exists, the drop falls through to the base handler.
                Transform shipTransform = obj.transform.FindChild("ship");
                if (shipTransform == null)
                {
                    shipTransform = obj.transform.FindChild("obstacle");
                }
                
                if (shipTransform != null)
                {
                    selfItems.Remove(shipTransform.GetComponent<Item>());
                    Destroy(obj);
                    bool isfind = false;
                    // The item goes back to a matching button first, then to the first empty one
                    // of the five slots. Only if both fail does it go into avalibleItems, with a
                    // fresh config entry of count 1 when the id is missing.
                    foreach (KeyValuePair<int, ItemUI> pair in itemBtns)
                    {
                        if (pair.Value.vsi.item_id.Equals(info.item_id))
                        {
                            pair.Value.addCount(1);
                            isfind = true;
                        }
                    }
                    if (!isfind)
                    {
                        for (int s = 0; s < 5; s++)
                        {
                            if (itemSlots[s].item == null && !isfind)
                            {
                                isfind = true;
                                addItemBtn(s, info.item_id, 1);
                            }
                        }
                    }
                    if (!isfind)
                    {
                        if (avalibleItems.ContainsKey(info.item_id))
                        {
                            avalibleItems[info.item_id].item_number++;
                        }
                        else
                        {
                            avalibleItems.Add(info.item_id, ConfigManager.instance.getVirtualItemForId(info.item_id));
                            avalibleItems[info.item_id].item_number = 1;
                        }
                    }
                    readyBtn.setActive(selfItems.Count > 0);
                    setWinState();
                    return;
                }
            }
        }
        else
        {
            if (info.item_type.Equals("ship") || info.item_type.Equals("obstacle"))
            {
                // A drop whose dragged object already shares the target's parent is ignored, apart
                // from returning.
                if (obj.transform.parent != target.transform.parent) 
                {
                    if (Saves.instance.getTutorialState() == 21)
                    {
                        Tutorial.ShowTutorialState(22, gameObject);
                    }
                    Analitycs.senEvent("monster_in_field_used", "item_id", info.item_id);
                    SoundManager.instanse.placementOnFieldSound();
                    // The object is parented to the field only while the placement is recorded and
                    // added. It is returned to its original parent before the button count is
                    // reduced.
                    Transform t = obj.transform.parent;
                    obj.transform.SetParent(target.transform);
                    ShipMapData smd = new ShipMapData();
                    smd.id = info.item_id;
                    Vector2 fieldSize = new Vector2(bottomGameField.rect.width, bottomGameField.rect.height);
                    smd.pos = GameManager.fieldPosToCoord(dh.positionOnField, fieldSize);
                    addSelfItem(smd, true);
                    lockShips(selfItems.Count >= Saves.instance.getCountPlacesInBattlefield());
                    obj.transform.SetParent(t);
                    removeShipFromBtns(info.item_id);
                    dh.dropPosition();
                    readyBtn.setActive(selfItems.Count > 0);
                    setWinState();
                    endDrag();
                }
                return;
            }

        }
        dh.dropPosition();
        base.HasChangedCompute(obj, target, dh, info);
    }

    public override void tryDragDisabledElem(DragHandeler dh)
    {
        // Explains the refusal only when the field is full; other reasons for a disabled drag show
        // nothing.
        if (selfItems.Count >= Saves.instance.getCountPlacesInBattlefield())
        {
            TextPopUp.CreateTextPopup(this, string.Format(Localization.localize("str_cant_add_ship"), Saves.instance.getCountPlacesInBattlefield()), Localization.localize("str_cant_add_ship_title"));
        }
    }

    /// <summary>
    /// Overrides the base method with an empty body, so nothing happens while an item moves.
    /// </summary>
    public override void dragEvent(DragHandeler dh)
    {
    }

    public override void startDragElem(DragHandeler dh)
    {
        base.startDragElem(dh);
        Tutorial.CloseActiveTutorial();
        for (int i = 0; i < selfItems.Count; i++)
        {
            Item item = selfItems[i];
            item.getUI().dragHanadler.enablePhysic(true);
        }
        
    }
}
