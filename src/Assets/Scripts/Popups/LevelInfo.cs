/*
 * Previews a mission: its number, the start cost, and up to three gifts. It also starts the
 * mission if the player can afford it. SetLevel starts a GameManager session at once, so the gift
 * lookups and a later StartGame or StartEdit all use that level. okBtnClicked first checks coins.
 * It then applies a replay timer, which is waived when the current task event still lists this
 * level as unfinished. Coins are deducted only when the level's conditions are met and the game
 * starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelInfo : Popup
{
    public Text titleLabel;
    public Text okBtnLabel;
    public Text youCanGetLabel;
    public Text coinsValueLabel;

    private int levelNumber;

    public Button editBtn;

    public GridLayoutGroup itemsGrid;

    public override void Start()
    {
        base.Start();
        
        coinsValueLabel.text = ConfigManager.getLevelStartCost().ToString();
        editBtn.gameObject.SetActive(false);
    }

    public void SetLevel(int levelNum)
    {
        levelNumber = levelNum;
        // The session starts here, before any gift is read, because stage_gift_id reads from the
        // current session.
        GameManager.instance.StartSession(levelNumber);
        titleLabel.text = Localization.localize("str_mission") + " " + levelNumber.ToString();
        youCanGetLabel.text = Localization.localize("str_mission_you_can_get");

        GameObject prefab = (GameObject)Resources.Load("Prefabs/elements/InventorySlot");
        // Gift slots are numbered 1 to 3. The value "no" means the slot is empty and "coin" means
        // a coin reward; any other value is an item id.
        for (int i = 0; i < 3; i++)
        {
            string id_gift = GameManager.instance.stage_gift_id(i + 1);
            if (!id_gift.Equals("no"))
            {
                GameObject item = Instantiate(prefab) as GameObject;                      
                item.transform.SetParent(itemsGrid.gameObject.transform, false);
                item.transform.FindChild("plus").gameObject.SetActive(false);
                item.transform.FindChild("locked").gameObject.SetActive(false);

                // Listeners are removed so the slots are display-only and tapping them does
                // nothing.
                item.GetComponent<Button>().onClick.RemoveAllListeners();
                
                if (!id_gift.Equals("coin"))
                {                    
                    VirtualShopItem vsiGift = ConfigManager.instance.getVirtualItemForId(id_gift);                    
                    ItemUI itemUI = ItemUI.addItemUIToSlot(item, vsiGift);                                                            
                    item.transform.FindChild("nameLabel").GetComponent<Text>().text = itemUI.getLocalizedName();
                }
                else
                {
                    item.transform.FindChild("itemSlotSquared").gameObject.SetActive(false);

                    // A coin gift has no item, so a coin image sized 118x124 is drawn in place of
                    // the hidden item slot.
                    GameObject imgGO = new GameObject();
                    imgGO.transform.SetParent(item.transform, false);
                    Image iconImg = imgGO.AddComponent<Image>();
                    iconImg.sprite = WinManager.instance.getSprite("coin", "nullImg");
                    iconImg.rectTransform.anchoredPosition = new Vector2(0, 0);
                    iconImg.rectTransform.sizeDelta = new Vector2(118, 124);

                    item.transform.FindChild("nameLabel").GetComponent<Text>().text = Localization.localize("str_coin");
                }

                item.transform.FindChild("locked").GetComponent<Image>().gameObject.SetActive(false);
            }
        }
    }

    public void closeBtnClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }

    public void okBtnClicked()
    {
        SoundManager.instanse.clickSound();
        if (Saves.instance.getCoins() >= ConfigManager.getLevelStartCost())
        {
            hideSelf(eTranslation.TranslationBottom);

            Level level = ConfigManager.instance.getLevelForNumber(levelNumber);
            // bonus_event becomes true if the current task event lists this level as not yet
            // completed. In that case the replay timer below is skipped.
            bool bonus_event = false;
            EventItem taskEvent = EventManager.instance.getCurrentEventInfoForType("task_event",false,false);
            if (taskEvent != null)
            {
              for (int i=0;i < taskEvent.levelNumbers.Length;i++)
              if ((taskEvent.levelNumbers[i] == levelNumber) && (taskEvent.levelComplited[i] == false))
                {
                    bonus_event = true;
                }
            }
            if ((level.stage_timer > 0)&&(!bonus_event))
            {
              // Seconds left = (last completion - now) + timer minutes * 60. For example, a
              // 30-minute timer with the level completed 10 minutes ago gives -600 + 1800 = 1200,
              // which is positive, so the popup closes without starting.
              double time_left = (Saves.instance.getLastLevelCompliteTime(levelNumber) - System.DateTime.UtcNow).TotalSeconds + level.stage_timer*60;
              if (time_left > 0)
              {
                hideSelf(eTranslation.TranslationBottom);
                return;
              }
            }
            // If the level conditions are not met, the popup has already hidden and no coins are
            // taken.
            if (GameManager.SatisfiedConditionForLevel(levelNumber))
            {
              Saves.instance.addCoins(-ConfigManager.getLevelStartCost());
              GameManager.instance.StartGame();
            }
        }
        else
        {
            WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom, 0.0f, true);
        }
    }

    /// <summary>
    /// This relies on the session already started in SetLevel.
    /// </summary>
    public void editBtnClicked()
    {
        GameManager.instance.StartEdit();
    }
}
