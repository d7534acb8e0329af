/*
 * Runs one battle screen, with a bottom field where the player drops bombs taken from a five-slot
 * panel and a top field that holds the level's ships and obstacles. Initialize sets up a window
 * state machine, sizes the panel, builds the slots and then loads the level. A drop reaches
 * HasChangedCompute through HasChanged, which arms the reusable preCreatedBomb and shows the ready
 * button. Pressing that button calls step, Update animates the flight, and the StepAnimation→Work
 * transition runs stepEnded to apply damage, remove sunk ships and pick win, loss or the next
 * turn. Panel counts are kept in itemBtns and the remaining inventory in avalibleItems, and each
 * move of a bomb updates both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Responses;

public class GameWin : Window, IHasChanged, IInventoryWinChoise
{

    /// <summary>
    /// One bomb object is created in initializeGameParam and armed again on each placement. Between
    /// turns it is parked off the field at x = -500.
    /// </summary>
    protected Bomb preCreatedBomb;
    public RectTransform topGameField;
    public RectTransform bottomGameField;
    /// <summary>
    /// These are fetched in initializeGameParam. beginDrag enables them and endDrag disables them,
    /// so the fields take drops only while something is being dragged.
    /// </summary>
    protected GraphicRaycaster topGameFieldRaycaster;
    protected GraphicRaycaster bottomGameFieldRaycaster;

    public Text touchToReplaceLabel;
    public Text readyLabel;

    public Image stateBack;

    public Image oneStateIconPref;

    public GridLayoutGroup BombGrid; //панелька с бомбами
    protected GameObject dragElemPrefab; //дрэговое перетягивание (показывает куда бросать)

    public ReadyBtnController readyBtn;

    public Image battleBackImg;

    public Text stepLabel;

    public Image targetImage;

    /// <summary>
    /// Holds the total damage of the latest turn, truncated to int in computeBombsDamage.
    /// </summary>
    private int lastDamageValue;
    
    /// <summary>
    /// The outer key is the turn number from 1 to stepsCount. The inner key is a part number, and
    /// only part 1 is created. Each Gradient colours one progress icon through setState.
    /// </summary>
    public Dictionary<int, Dictionary<int, Gradient>> stateProgress = new Dictionary<int, Dictionary<int, Gradient>>();

    protected List<SlotInfo> itemSlots = new List<SlotInfo>();

    /// <summary>
    /// Bombs placed for the current turn. HasChangedCompute adds and removes them, Update and the
    /// damage code read them, and stepEnded clears the list.
    /// </summary>
    protected List<Bomb> bombSetetAtStep = new List<Bomb>();

    protected Dictionary<string, VirtualShopItem> avalibleItems = new Dictionary<string, VirtualShopItem>(); //доступные бомбы (без тех что находятся на панели БОМБАХ)

    /// <summary>
    /// Keys are slot indexes 0 to 4. An entry exists only while that slot shows a bomb, and it is
    /// removed when its count reaches zero.
    /// </summary>
    protected Dictionary<int, ItemUI> itemBtns = new Dictionary<int, ItemUI>(); //элементы панели БОМБОХ индекс - позиционирование/количество

    protected List<Item> items = new List<Item>();

    /// <summary>
    /// Seconds since step() started. Update compares it against the 0.6 s flight time.
    /// </summary>
    protected float stepAnimationTime;

    /// <summary>
    /// Seconds of screen shake left, where a negative value means no shake. stepEnded sets it to 1.
    /// </summary>
    protected float shakeTime = -1f;

    /// <summary>
    /// slotTap stores the slot index here so that elementChoisen knows which slot to refill after
    /// the inventory window picks a bomb.
    /// </summary>
    protected int slotTappedNumber;

    /// <summary>
    /// The window position saved in Initialize. Shake offsets are added to it, and the window is
    /// put back here when the shake ends.
    /// </summary>
    private Vector3 sakeStartPosition;

    public Vector3 getReadyBtnPosition()
    {
        return readyBtn.transform.position;
    }

    public int getShipHP()
    {
        // Reads item_strenght from the first entry of items, which is the first ship or obstacle
        // added from the level.
        return items[0].info.item_strenght;
    }

    public int getBombDamage()
    {
        // Needs a bomb in slot 0, because the Dictionary indexer throws KeyNotFoundException when
        // key 0 is missing.
        return itemBtns[0].vsi.item_strenght;
    }

    public int getLastDamageValue()
    {
        return lastDamageValue;
    }

    public float getFieldBorderDisplasment()
    {
        // Equals half the window height minus the bottom field height and a 7-unit margin. For
        // example, window height 800 and field height 300 give 400 - 300 - 7 = 93.
        return WinManager.instance.winSize.y / 2 - bottomGameField.rect.height - 7f;
    }

    public Vector2 getShipPlacePositionGlobal()
    {
        RectTransform ship = items[0].GetComponent<RectTransform>();
        Vector2 elemFieldSize = new Vector2(topGameField.rect.width, topGameField.rect.height);
        // Shifts the ship's x left by half the window width. The y is the border offset plus the
        // field height plus the ship's anchored y. getBombPlacePositionGlobal subtracts that same
        // sum, which mirrors the point below the border.
        return new Vector2(ship.anchoredPosition.x - WinManager.instance.winSize.x / 2f, getFieldBorderDisplasment() + (elemFieldSize.y + ship.anchoredPosition.y));
    }

    public Vector2 getBombPlacePositionGlobal()
    {
        RectTransform ship = items[0].GetComponent<RectTransform>();
        Vector2 elemFieldSize = new Vector2(topGameField.rect.width, topGameField.rect.height);
        return new Vector2(ship.anchoredPosition.x - WinManager.instance.winSize.x / 2f, getFieldBorderDisplasment() - (elemFieldSize.y + ship.anchoredPosition.y));
    }

    public Vector3 getFirstBombSlotPosition()
    {
        return itemBtns[0].gameObject.transform.position;
    }

    protected void setState(int k, int j, bool isPassed = true)
    {
        // A passed turn gets a two-colour gradient, and an unpassed one uses the same flat colour
        // at both ends. ApplyProperties pushes the change to the component. Both keys must already
        // exist in stateProgress.
        if (isPassed)
        {
            stateProgress[k][j].StartColor = new Color(201f/255f,253f / 255f, 0f / 255f);
            stateProgress[k][j].EndColor = new Color(7f / 255f, 142f / 255f, 58f / 255f);
        }
        else
        {
            stateProgress[k][j].EndColor = new Color(78f / 255f, 142f / 255f, 154f / 255f);
            stateProgress[k][j].StartColor = new Color(78f / 255f, 142f / 255f, 154f / 255f);
        }
        stateProgress[k][j].ApplyProperties();
    }

    public override IEnumerator Initialize()
    {
        // base.Initialize must finish first so that windowFSM exists before transitions are added.
        yield return StartCoroutine(base.Initialize());

        sakeStartPosition = transform.position;

        windowFSM.AddTransition(eWinState.WinStateWork, eWinState.WinStateStepAnimation, null);
        // This is the only transition registered here with a callback. Leaving StepAnimation for
        // Work runs stepEnded, so a turn's results are applied only after its animation ends.
        windowFSM.AddTransition(eWinState.WinStateStepAnimation, eWinState.WinStateWork, stepEnded);
        windowFSM.AddTransition(eWinState.WinStateWork, eWinState.WinStatePVPSetShips, null);
        windowFSM.AddTransition(eWinState.WinStatePVPSetShips, eWinState.WinStateWork, null);
        windowFSM.AddTransition(eWinState.WinStateWork, eWinState.WinStatePause, null);
        // Pause leads only to StepAnimation among the edges added here.
        windowFSM.AddTransition(eWinState.WinStatePause, eWinState.WinStateStepAnimation, null);
        windowFSM.Advance(eWinState.WinStateWork);

        // The prefab must be loaded before addItemBtn and addBomb, because both instantiate it.
        dragElemPrefab = (GameObject)Resources.Load("Prefabs/elements/DragElem");//загружаем прошку дрэганья

        // The cell size has to be set before any slot is created, because addBombSlot copies
        // BombGrid.cellSize into each slot's images.
        setButtonsGreedParam(); //задаем параметры

        yield return null;

        for (int i = 0; i < 5; i++)//тут мы создаем несколько пустых слотов под варианты бомб (5 шт)
        {
            addBombSlot();
            yield return null;
        }

        yield return null;

        // Runs after the five slots exist, because it fills them by index through addItemBtn.
        initializeGameParam(); //задаем кооринат кораблей и бомб подрезервированных
        // Calling beginDrag and then endDrag, now that the raycasters have been fetched, leaves
        // the target image hidden and both raycasters disabled.
        beginDrag();
        endDrag();
    }

    public override void willApear()
    {
        base.willApear();
        
       // The basic tutorial chain continues in startDragElem (state 4 to 5), HasChangedCompute (5
       // to 6) and stepEnded (6 to 7).
       if(Saves.instance.getTutorialState() == 1)
        {
            Tutorial.ShowTutorialState(2, gameObject);
        }

        checkAdditionalTutorial();
    }

    private void checkAdditionalTutorial()
    {
        // Extra hints apply only to single-player missions. At most one hint is shown per call,
        // because each branch returns right after showing. Each hint is marked as shown before it
        // is displayed, so it does not come back.
        if(!GameManager.instance.isPvp && !GameManager.instance.isPvpReplay)
        {
            // Items are checked in the order they were added, so the first item with an unseen
            // feature decides which hint appears.
            foreach (var i in items)
                {
                    if (i.type == VirtualShopItemType.VirtualShopItemTypeShip)
                    {
                        if (i.info.isStels() && !Saves.instance.getAdditionalTutorialStepShowed(1))
                        {
                        Saves.instance.setAdditionalTutorialStepShowed(1);
                            Tutorial.ShowTutorialState(31);
                            return;
                        }
                        if (i.info.isShield() && !Saves.instance.getAdditionalTutorialStepShowed(2))
                        {
                            Saves.instance.setAdditionalTutorialStepShowed(2);
                            Tutorial.ShowTutorialState(32);
                            return;
                        }
                        if (i.info.isHorisontalMove() && !Saves.instance.getAdditionalTutorialStepShowed(3))
                        {
                            Saves.instance.setAdditionalTutorialStepShowed(3);
                            Tutorial.ShowTutorialState(33);
                            return;
                        }
                        if (i.info.isVerticalMove() && !Saves.instance.getAdditionalTutorialStepShowed(4))
                        {
                            Saves.instance.setAdditionalTutorialStepShowed(4);
                            Tutorial.ShowTutorialState(34);
                            return;
                        }
                    }
                    else
                    {
                        if ((i.type == VirtualShopItemType.VirtualShopItemTypeObstacleHor || i.type == VirtualShopItemType.VirtualShopItemTypeObstacleVert) && !Saves.instance.getAdditionalTutorialStepShowed(5))
                        {
                                Saves.instance.setAdditionalTutorialStepShowed(5);
                                Tutorial.ShowTutorialState(35);
                                return;
                        }
                        if(i.type == VirtualShopItemType.VirtualShopItemTypeObstacleLike && !Saves.instance.getAdditionalTutorialStepShowed(6))
                        {
                            Saves.instance.setAdditionalTutorialStepShowed(6);
                            Tutorial.ShowTutorialState(36);
                            return;
                        }
                    }
                }
            int levelnumber = Saves.instance.getLastComplitedLevel();
            int lastLevelHint = ConfigManager.getLastLevelTargetHint();
            // Hint 7 is reached only when no item-based hint was shown. It uses the same level
            // limit that makes initializeGameParam destroy targetImage.
            if (levelnumber > lastLevelHint && !Saves.instance.getAdditionalTutorialStepShowed(7))
            {
                Saves.instance.setAdditionalTutorialStepShowed(7);
                Tutorial.ShowTutorialState(37);
                return;
            }
        }
    }

    protected virtual void setButtonsGreedParam()
    {
        float slotSize = 40f;

        if (WinManager.isLongScreen)
        {
            // Long screens lay the grid out as a block three cells wide and two high. For example,
            // window height 1000 and bottom field 300 give (1000 - 600 - 10) * 0.4 = 156 per cell.
            slotSize = (WinManager.instance.winSize.y - 2f * bottomGameField.rect.height - 10f) * 0.4f; //крнвой колчество пуструшек для помешения

            BombGrid.childAlignment = TextAnchor.UpperCenter;
            BombGrid.spacing = new Vector2(10f, 10f);

            BombGrid.GetComponent<RectTransform>().sizeDelta = new Vector2((slotSize + BombGrid.spacing.x) * 3 + 20f, slotSize * 2 + 10f);

            RectTransform gridRT = BombGrid.GetComponent<RectTransform>();
            Vector2 origin = gridRT.anchoredPosition;
            Vector2 size = gridRT.rect.size;

            if (readyBtn != null)
            {
                readyBtn.rt.anchoredPosition = new Vector2(origin.x - WinManager.instance.winSize.x / 2f + slotSize + BombGrid.spacing.x, origin.y + size.y / 2f - slotSize / 2f + BombGrid.spacing.y / 2f);
                // The ready button is scaled against a 75-unit base, so a 150-unit cell doubles
                // its size.
                readyBtn.transform.localScale = new Vector3(slotSize / 75f, slotSize / 75f, 1f);
            }
        }
        else
        {
            // Other screens use a single row of five cells. For example, height 640 and bottom
            // field 200 give (640 - 400 - 20) * 0.65 = 143.
            slotSize = (WinManager.instance.winSize.y - 2f * bottomGameField.rect.height - 20f) * 0.65f;
            float heigth = slotSize;

            // If five cells would take more than 60% of the window width, each cell shrinks to 12%
            // of the width. At width 1136, five cells of 143 make 715, which is more than 681.6,
            // so cells become about 136.3. The grid height keeps the unclamped heigth.
            if (slotSize * 5f > WinManager.instance.winSize.x * 0.6f)
            {
                slotSize = WinManager.instance.winSize.x * 0.12f;
            }

            RectTransform gridRT = BombGrid.GetComponent<RectTransform>();
            gridRT.anchoredPosition = new Vector2(20f, gridRT.anchoredPosition.y);
            gridRT.sizeDelta = new Vector2((slotSize + BombGrid.spacing.x) * 5f, heigth + 10f);

            if(readyBtn != null)
            {
                readyBtn.transform.localScale = new Vector3(slotSize / 75f, slotSize / 75f, 1f);
                // The button's y is the grid's anchored y plus half of the grid height, which is
                // heigth + 10.
                readyBtn.rt.anchoredPosition = new Vector2(-50f, BombGrid.GetComponent<RectTransform>().anchoredPosition.y + (heigth + 10f) / 2f);
            }
        }
        BombGrid.cellSize = new Vector2(slotSize, slotSize);
    }//Size of slots

    //задача данного скрипта - спрятать все лишнее и выривнять ноль
    public virtual void initializeGameParam()
    {
        topGameFieldRaycaster = topGameField.GetComponent<GraphicRaycaster>();
        bottomGameFieldRaycaster = bottomGameField.GetComponent<GraphicRaycaster>();

        // The ready button stays hidden until a bomb is dropped on the field.
        readyBtn.setActive(false);

        stepLabel.text = Localization.localize("str_challenges_turn");
        touchToReplaceLabel.text = Localization.localize("str_touch_bomb_to_replace");

        float stepIconWidth = oneStateIconPref.rectTransform.rect.width * 0.7f;
        int i = 0;
        int stepNumber = GameManager.instance.stepsCount;
        // The strip is as wide as one icon spacing times the number of turns. Icons are spaced at
        // 70% of the prefab width.
        stateBack.rectTransform.sizeDelta = new Vector2(stepIconWidth * stepNumber, stateBack.rectTransform.rect.height);

        readyLabel.text = Localization.localize("str_start");
        for (int stepNum = 1; stepNum <= stepNumber; stepNum++)// создаем полоски сколько шагов есть
        {
            stateProgress.Add(stepNum, new Dictionary<int, Gradient>());
            for (int partNum = 1; partNum <= 1; partNum++)//заполнение полоска резерва под будущее погоняем 1 цикл
            {
                GameObject image = Instantiate(oneStateIconPref.gameObject);
                image.transform.SetParent(stateBack.transform, false);
                Image im = image.GetComponent<Image>();
                // Centres the row on the strip. With 3 turns and spacing w, turns 1, 2 and 3 land
                // at -w, 0 and w.
                im.rectTransform.anchoredPosition = new Vector2((stepNum - stepNumber /2f - 0.5f) * stepIconWidth, 0f);
                stateProgress[stepNum].Add(partNum, image.GetComponent<Gradient>());
                setState(stepNum, partNum, false);
            }
        }

        Level level = GameManager.instance.level;

        for (i = 0; i < level.ships.Count; i++)//Перебираем корабли уровня
        {
            addItem(level.ships[i]);
        }
        // Bombs listed in the level take priority over the saved inventory. They are capped at
        // five because only five slots exist.
        if (level.bombs.Count > 0)//Перебираем бомбы если есть для заполнения панели
        {
            for (i = 0; i < level.bombs.Count && i < 5; i++)
            {
                addItemBtn(i, level.bombs[i].type, level.bombs[i].count);
            }
        }
        else
        {
            addBombBtnsFromSave();
        }

        // There are 16 stages per world, so stage_order 0 to 15 loads background 1 and 16 to 31
        // loads background 2.
        int worldNumber = level.stage_order / 16 + 1; //загружаем кратинку для определенного мира
        battleBackImg.sprite = WinManager.instance.getSprite("Background_" + worldNumber.ToString() + "_1", "nullImg");

        //цель(определяет какую цель будет отображать до опред. уровня)
        int levelnumber = Saves.instance.getLastComplitedLevel();
        int lastLevelHint = ConfigManager.getLastLevelTargetHint();
        // Past the hint limit the aiming target is destroyed, so beginDrag and endDrag null-check
        // targetImage.
        if (levelnumber > lastLevelHint)
        {
            Destroy(targetImage.gameObject);
            targetImage = null;
        }
        // Created in dragged mode, inside its own drag element at x = -500, and kept there until a
        // drop arms it.
        preCreatedBomb = addBomb("", new Vector2(-500f, 0f), true);//первоначальное добавление
    }

    protected virtual Dictionary<string, VirtualShopItem> getAvalibleBombs()
    {
        // Builds a new dictionary, so keys removed here leave the collection returned by Saves
        // unchanged.
        return new Dictionary<string, VirtualShopItem>(Saves.instance.getVirtualShopItemsForType("bomb"));
    }
    //Здесь мы обьеденим фантики с одинаковым наминалом
    protected void addBombBtnsFromSave() //при запуске забиваем общий масив фантиков с бомбами из сейва/частично убеждаемся что бомбы передались
    {
        avalibleItems = getAvalibleBombs();
        List<VirtualShopItem> bombsByPow = new List<VirtualShopItem>(avalibleItems.Values);
        // Sorts by item_strenght in descending order so the strongest bombs fill the slots. For
        // example, strengths 3, 9 and 5 become 9, 5 and 3. Entries past the fifth stay in
        // avalibleItems, because addItemBtn removes only the ids it places.
        bombsByPow.Sort(delegate (VirtualShopItem x, VirtualShopItem y)
        {
            if (x.item_strenght == y.item_strenght) return 0;
            if (x.item_strenght > y.item_strenght) return -1;
            return 1;
        }); //Реверс списку фантиков. От большего к меньшему
        for (int i = 0; i < Utils.Min(5, bombsByPow.Count); i++) //если у нас больше 5 фантиков то загоняем в первые 5 (сразу) 
        {
            addItemBtn(i, bombsByPow[i].item_id, bombsByPow[i].item_number);
        }
    }

    public override void Update()
    {
        // Update can run before Initialize has created windowFSM.
        if (windowFSM == null)
            return;

        base.Update();

        if (windowFSM.GetState() == eWinState.WinStateWork || windowFSM.GetState() == eWinState.WinStateStepAnimation)
        {
            // Ships update their positions every frame in both the working and the animation
            // state.
            foreach (Item i in items)
            {
                if (i.type == VirtualShopItemType.VirtualShopItemTypeShip)
                {
                    ((Ship)i).updatePosition();
                }
            }
            if (shakeTime >= 0f)
            {
                shakeTime -= Time.deltaTime;
                if (shakeTime <= 0f)
                {
                    shakeTime = -1f;
                    transform.position = sakeStartPosition;
                }
                else
                {
                    // Each axis adds two sine terms whose amplitude scales with shakeTime, so the
                    // offset shrinks toward zero as the shake runs out. At shakeTime 0.5 the
                    // amplitudes are 4 * 0.6 and 14 * 0.5.
                    transform.position = new Vector3(sakeStartPosition.x + 4f * Mathf.Sin(123f * shakeTime * Mathf.PI) * (shakeTime + 0.1f) + 14f * Mathf.Sin(13f * shakeTime * Mathf.PI) * shakeTime,
                                                     sakeStartPosition.y + 4f * Mathf.Sin(143f * shakeTime * Mathf.PI) * (shakeTime + 0.1f) + 14f * Mathf.Sin(123f * shakeTime * Mathf.PI) * shakeTime,
                                                     sakeStartPosition.z);
                }
            }
            if (windowFSM.GetState() == eWinState.WinStateStepAnimation)
            {
                // Keeps the time from before this frame, so the final snap runs only on the frame
                // that crosses 0.6 s.
                float lastAnimTime = stepAnimationTime;
                stepAnimationTime += Time.deltaTime;
                float maxAnimationTime = 0.6f;
                if (stepAnimationTime <= maxAnimationTime)
                {
                    float displasmentOf1 = stepAnimationTime / maxAnimationTime;

                    for (int j = 0; j < bombSetetAtStep.Count; j++)
                    {
                        // The scale follows a parabola: 1 at t = 0 and t = 1, and 4 at t = 0.5.
                        // Meanwhile y moves linearly from startPosition by S * t.
                        float f = 1 + (-4 * Mathf.Pow(displasmentOf1 - 0.5f, 2) + 1) * 3;
                        bombSetetAtStep[j].transform.localScale = new Vector3(f, f, f);
                        bombSetetAtStep[j].dh.positionOnField = new Vector2(bombSetetAtStep[j].startPosition.x, bombSetetAtStep[j].startPosition.y + bombSetetAtStep[j].S * displasmentOf1);
                    }
                }
                else
                {
                    if (lastAnimTime <= maxAnimationTime)
                    {
                        for (int j = 0; j < bombSetetAtStep.Count; j++)
                        {
                            // Moves each drag element into the top field, places it at the
                            // endPosition computed in settetBombsProcess and resets its scale to
                            // 1.
                            bombSetetAtStep[j].dh.transform.SetParent(bombSetetAtStep[j].endField.transform);
                            bombSetetAtStep[j].dh.positionOnField = bombSetetAtStep[j].endPosition;
                            bombSetetAtStep[j].transform.localScale = new Vector3(1f, 1f, 1f);
                        }
                    }
                    // Advancing to Work runs stepEnded through the transition set in Initialize.
                    windowFSM.Advance(eWinState.WinStateWork);
                }
            }
        }
    }

    /// <summary>
    /// Returns the damage one bomb deals to _ships. Obstacles come from the items field and ships
    /// from _ships. A first pass over obstacles sets modifiers, then the lake check may return 0.
    /// After that, each ship is hit directly, by splash or by a line attack.
    /// </summary>
    private int culculateDamageForBomb(Bomb bomb, List<Item> _ships)//Считаем урон
    {
        int summDamage = 0;

        float damageModifikator = 1f;

        bool isInLaik = false;
        foreach (Item i in items)
        {
            if (i.isObstacle)
            {
                // An overlap above 0 means the bomb circle, of radius size.x / 2, touches the
                // obstacle at the landing point.
                bool isIn = i.intersect(bomb.endPosition, bomb.size.x / 2f) > 0f;
                if (isIn)
                {
                    switch (i.type)
                    {
                        case VirtualShopItemType.VirtualShopItemTypeObstacleLike:
                            isInLaik = true;
                            break;
                        case VirtualShopItemType.VirtualShopItemTypeObstacleVert:
                        case VirtualShopItemType.VirtualShopItemTypeObstacleHor:
                            // Any horizontal or vertical obstacle under the landing point halves
                            // all damage from this bomb.
                            damageModifikator = 0.5f;
                            break;
                    }
                }
            }
        }
        if (isInLaik)
        {
            foreach (Item i in _ships)                             //если попали в лайка
            {
                if (i.type == VirtualShopItemType.VirtualShopItemTypeShip)
                {
                    float delt = ((Ship)i).intersect(bomb.endPosition, bomb.size.x / 2f);
                    // A ship covered by more than 99% of the bomb cancels the lake result.
                    if (delt > 0.99f)
                    {
                        isInLaik = false;                         //если попали в лайка но урон нанесли то лайка считаем пройденым
                    }
                }
            }
        }
        if (isInLaik)                                              //если попали в лайка но не попали в корабль то ставим флаг что было озеро
        {
            // This flag suppresses the miss label in computeBombsDamage.
            bomb.itWasLake = true;
            return 0;
        }

        foreach (Item i in _ships)                                 //считаем урон
        {
            if (i.type == VirtualShopItemType.VirtualShopItemTypeShip)
            {
                Ship ship = (Ship)i;
                float delt = i.intersect(bomb.endPosition, bomb.size.x / 2f);
                if (delt > 0)
                {
                    // Target bombs treat an overlap above targetPercent as a full hit. For
                    // example, damage 100 with overlap 0.4 under a horizontal obstacle gives
                    // (int)(100 * 0.4 * 0.5) = 20.
                    if (bomb.info.isTarget() && delt > bomb.targetPercent())
                    {
                        delt = 1;
                    }
                    int damage = (int)(bomb.damage * delt * damageModifikator);
                    summDamage += ship.damage(damage);

                }
                else if (bomb.info.isSplash())
                {
                    // Splash applies only to ships with no direct overlap. It uses the larger
                    // splash radius and half damage.
                    delt = i.intersect(bomb.endPosition, bomb.splashR());
                    if (delt > 0)
                    {
                        int damage = (int)(bomb.damage * delt * 0.5f * damageModifikator);
                        summDamage += ship.damage(damage);
                    }
                }
                else if (bomb.info.isHorisontalDamage() || bomb.info.isVerticalDamage())
                {
                    // Line bombs hit ships in their row or column. An obstacle of the crossing
                    // orientation that lies between bomb and ship blocks the hit fully if the line
                    // passes through it, and halves it if only the bomb's edge overlaps it.
                    float dist = float.MaxValue;
                    float rBomb = bomb.size.x / 2;
                    float rShip = i.size.x / 2;
                    RectTransform shipPos = i.rt;

                    float damageMult = 1f;
                    if (bomb.info.isHorisontalDamage())
                    {
                        // mini and maxi bound the x span between bomb and ship. Only obstacles
                        // whose centre lies strictly inside that span can block.
                        float mini = bomb.endPosition.x < shipPos.anchoredPosition.x ? bomb.endPosition.x : shipPos.anchoredPosition.x;
                        float maxi = bomb.endPosition.x > shipPos.anchoredPosition.x ? bomb.endPosition.x : shipPos.anchoredPosition.x;
                        foreach (Item obs in items)
                        {
                            if (obs.isObstacle)
                            {
                                float distToObst = Mathf.Abs(bomb.endPosition.y - obs.rt.anchoredPosition.y);
                                switch (obs.type)
                                {
                                    case VirtualShopItemType.VirtualShopItemTypeObstacleVert:
                                        if (obs.rt.anchoredPosition.x > mini && obs.rt.anchoredPosition.x < maxi)//убить краба
                                        {
                                            // Half the obstacle height plus the bomb radius
                                            // decides overlap, and half the height alone decides a
                                            // full block. For example, height 40 and rBomb 10 give
                                            // multiplier 0 at distance 15, 0.5 at 25 and no effect
                                            // at 35.
                                            if (distToObst < obs.getUI().rt.rect.height / 2 + rBomb)
                                            {
                                                if (distToObst < obs.getUI().rt.rect.height / 2)
                                                {
                                                    damageMult = 0f;
                                                }
                                                else
                                                {
                                                    damageMult = 0.5f;
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        // For a horizontal bomb, dist is the vertical gap between the bomb's row
                        // and the ship's centre.
                        dist = Mathf.Abs(bomb.endPosition.y - shipPos.anchoredPosition.y);
                    }
                    else
                    {
                        float mini = bomb.endPosition.y < shipPos.anchoredPosition.y ? bomb.endPosition.y : shipPos.anchoredPosition.y;
                        float maxi = bomb.endPosition.y > shipPos.anchoredPosition.y ? bomb.endPosition.y : shipPos.anchoredPosition.y;
                        foreach (Item obs in items)
                        {
                            if (obs.isObstacle)
                            {
                                float distToObst = Mathf.Abs(bomb.endPosition.x - obs.rt.anchoredPosition.x);
                                switch (obs.type)
                                {
                                    case VirtualShopItemType.VirtualShopItemTypeObstacleHor:
                                        if (obs.rt.anchoredPosition.y > mini && obs.rt.anchoredPosition.y < maxi)
                                        {
                                            if (distToObst < obs.getUI().rt.rect.width / 2 + rBomb)
                                            {
                                                if (distToObst < obs.getUI().rt.rect.width / 2)
                                                {
                                                    damageMult = 0f;
                                                }
                                                else
                                                {
                                                    damageMult = 0.5f;
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        dist = Mathf.Abs(bomb.endPosition.x - i.rt.anchoredPosition.x);
                    }
                    // The full hit applies when the bomb lies inside the ship's edge, and half
                    // when it only touches it. With rShip 50 and rBomb 20, dist 25 is full, 60 is
                    // half and 80 misses. If several obstacles match, the last one checked sets
                    // damageMult.
                    if (dist < rShip - rBomb && damageMult > 0f)
                    {
                        summDamage += ship.damage((int)(bomb.damage * damageMult));
                    }
                    else if (dist < rShip + rBomb && damageMult > 0f)
                    {
                        summDamage += ship.damage((int)(bomb.damage * 0.5f * damageMult));
                    }
                }
            }
        }
        return summDamage;
    }//Считаем урон от игрока до корабля

    protected virtual void computeBombsDamage(RectTransform startField, RectTransform endField, List<Item> _ships)
    {
        //закидываем все бомбы и дамагим
        float summDamage = 0;
        bool itWasLake = false;
        for (int i = 0; i < bombSetetAtStep.Count; i++)
        {
            Bomb b = bombSetetAtStep[i];
            // In a PvP replay the damage is not recomputed, and the sumDamage already stored on
            // each bomb is used.
            if (!GameManager.instance.isPvpReplay)
            {
                b.sumDamage = culculateDamageForBomb(b, _ships);
            }
            summDamage += b.sumDamage;
            if (b.itWasLake)
            {
                itWasLake = true;
            }
        }

        lastDamageValue = (int)summDamage;

        // A zero total counts as a miss unless a bomb landed in a lake. Outside PvP the miss is
        // also recorded on GameManager.
        if (summDamage == 0 && !itWasLake)//если бомба нанесла 0 урона ставим флаг miss
        {
            TextElem.CreateTextElem(endField.gameObject, Localization.localize("str_it_was_miss"), TextElemApearType.MoveUp).setColor(new Color(1, 1, 0)).setFontSize(56).setBorderColor(new Color(1, 0, 0), 2).setAnimTime(1.5f);
            if (!GameManager.instance.isPvp)
            {
                GameManager.instance.itWasMiss = true;
            }
        }
    }

    /// <summary>
    /// Disables physics and records both fields for each placed bomb. The end y mirrors the start y
    /// into the top field: start y -100 with a top field height of 400 gives -400 + 100 = -300, and
    /// S = 100 * 2 + 20 = 220.
    /// </summary>
    protected virtual void settetBombsProcess(RectTransform startField, RectTransform endField, List<Item> _ships)
    {
        //предварительный расчет полета бомбы
        for (int i = 0; i < bombSetetAtStep.Count; i++)
        {
            Bomb b = bombSetetAtStep[i];

            b.enablePhysic(false);
            b.dh.enablePhysic(false);

            b.startField = startField;
            b.endField = endField;

            b.startPosition = b.dh.positionOnField;
            b.endPosition = new Vector2(b.startPosition.x, -endField.rect.height - b.startPosition.y);

            b.S = Mathf.Abs(b.startPosition.y) * 2f + 20f;

            b.startPosition = b.dh.positionOnField;
        }
    }

    /// <summary>
    /// Closes the tutorial, resets the timer and precomputes the flight, then enters StepAnimation
    /// so that Update starts animating.
    /// </summary>
    protected virtual void step()//запуск !!!! WinStateStepAnimation
    {
        Tutorial.CloseActiveTutorial();
        stepAnimationTime = 0f;

        settetBombsProcess(bottomGameField, topGameField, items);

        windowFSM.Advance(eWinState.WinStateStepAnimation);
    }

    protected virtual void stepEnded()//Тут выдерживаем буферное время анимации выполнения хода + перекрашиваем полоску. Плюс карта переходит в холостой ход/состояние ожидания. 
    {
        // Damage is computed before visualiseDamage so that ships show this turn's hits.
        computeBombsDamage(bottomGameField, topGameField, items);

        //визуализируем урон

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].type == VirtualShopItemType.VirtualShopItemTypeShip)
            {
                ((Ship)items[i]).visualiseDamage();
            }
        }

        // Each bomb's physics is turned back on and it explodes. Its drag element moves back under
        // the bottom field's parent at x = -500, ready for preCreatedBomb to be armed again.
        foreach (Bomb b in bombSetetAtStep)
        {
            b.showExplosion();
            b.enablePhysic(true);
            b.dh.enablePhysic(true);
            b.dh.transform.SetParent(b.startField.transform.parent);
            b.dh.positionOnField = new Vector2(-500f, 0f);
            b.getUI().hideAnimation();
        }
        shakeTime = 1f;

        bombSetetAtStep.Clear();

        for (int i = 0; i < items.Count; i++)//Если корабль помер
        {
            if (items[i].type == VirtualShopItemType.VirtualShopItemTypeShip)
            {
                Ship s = (Ship)items[i];
                // Sunk ships leave items, but those with an animation are not destroyed here. The
                // i-- after RemoveAt stops the loop from skipping the item that moved into slot i.
                if (s.hp == 0)
                {
                    if (!s.isHaveAnimation())
                    {
                        Destroy(items[i].gameObject);
                    }
                    items.RemoveAt(i);
                    i--;
                }
            }
        }

        if (Saves.instance.getTutorialState() == 6)
        {
            Tutorial.ShowTutorialState(7, gameObject);
        }

        // GameManager.step returns whether this was the last turn. The icon for currentStep - 1,
        // read after that call, is then marked as passed.
        bool isLastStep = GameManager.instance.step();

        setState(GameManager.instance.currentStep-1, 1, true);//показываем окошко визуализирующее по состоянию

        // The win check comes first, so sinking the last ship on the final turn wins. Running out
        // of bombs means the panel and the inventory are both empty. Only a turn with no ending
        // result unlocks the panel.
        if (shipCount() == 0)
        {
            lockBombs();
            // Invoke finds the method by name after 1.2 s, so showWin, showLose and
            // showLoseWithStepEnded must keep these names.
            Invoke("showWin", 1.2f);//вызываем окно с победой
        }
        else if (avalibleItems.Count == 0 && itemBtns.Count == 0)
        {
            lockBombs();
            Invoke("showLose", 1.2f);//вызываем окно с проигрышем
            Analitycs.senEvent("Stage_failed_bomb_ends", "stage_number", GameManager.instance.stage_number.ToString());
        }
        else if (isLastStep)//вызываем окно с проигрышем
        {
            lockBombs();
            Invoke("showLoseWithStepEnded", 1.2f);//показываем окошко проигрыша
            Analitycs.senEvent("Stage_failed_step_ends", "stage_number", GameManager.instance.stage_number.ToString());
        }
        else
        {
            lockBombs(false);
        }
    }

    protected int shipCount()//считаем сколько кораблей осталосью
    {
        int k = 0;
        foreach (var item in items)
        {
            if (item.type == VirtualShopItemType.VirtualShopItemTypeShip)
            {
                k++;
            }
        }
        return k;
    }

    public void showWin()
    {
        GameManager.instance.win();
    }

    private void showLoseWithStepEnded()
    {
        // Both lose popups send their button to backClicked and send the same Stage_failed event.
        // They differ only in their text keys.
        GameObject popupObject = WinManager.instance.PushWin("Prefabs/Popups/MissionFail", eTranslation.TranslationBottom);
        popupObject.GetComponent<MissionFail>().setText(Localization.localize("str_lose_nosteps"), Localization.localize("str_lose_nosteps_title"));//устанавливаем наш текст в попап
        //при закрытии 
        popupObject.GetComponent<MissionFail>().setBtnDelegate(() => {
            backClicked();
        });
        //аналитика
        string name = "Stage_failed";
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("stage_number", GameManager.instance.level.stage_number);
        Analitycs.senEventToPayementAnalitics(name, param);
    }
    private void showLose()
    {
        GameObject popupObject = WinManager.instance.PushWin("Prefabs/Popups/MissionFail", eTranslation.TranslationBottom);
        popupObject.GetComponent<MissionFail>().setText(Localization.localize("str_lose"), Localization.localize("str_lose_title"));//устанавливаем наш текст в попап
        //при закрытии
        popupObject.GetComponent<MissionFail>().setBtnDelegate(() => {
            backClicked();
        });
        //аналитика
        string name = "Stage_failed";
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("stage_number", GameManager.instance.level.stage_number);
        Analitycs.senEventToPayementAnalitics(name, param);
    }

    //Создаем слоты для бомб
    public void addBombSlot()
    {
        SlotInfo si = SlotInfo.create();
        si.go.transform.SetParent(BombGrid.transform, false);

        itemSlots.Add(si);

        // slotIndex is a new local on each call, so every button's lambda keeps its own index.
        int slotIndex = itemSlots.Count-1;// проставляем соответствие метода для каждого слота

        si.btn.onClick.AddListener(() => { slotTap(slotIndex); });
        si.itemSlot.rectTransform.sizeDelta = BombGrid.cellSize;
        si.itemSlotSquared.rectTransform.sizeDelta = BombGrid.cellSize;
        si.itemSlotSquared.gameObject.SetActive(false);
    }

    //Обьединяем фантики с одинаковым наминалом, назначаем номер зачки на панели, создаем бомбу, подготавливаем анимацию для отображения, отображаем.
    public void addItemBtn(int i, string id, int count)
    {
        // Precondition: itemBtns must not already hold key i, because Dictionary.Add throws on a
        // duplicate key. Removing the id from avalibleItems stops a bomb on the panel from also
        // being offered in the inventory.
        itemSlots[i].destroyItem();

        avalibleItems.Remove(id); //удаляет фантики со спика фантиков из инвентаря

        ItemUI itemUI = ItemUI.addItemUIToSlot(itemSlots[i].go, ConfigManager.instance.getVirtualItemForId(id));
        itemUI.setCount(count);
        itemUI.setForGameField();
        itemUI.setSize(BombGrid.cellSize);
        itemUI.showAnimation();
        itemSlots[i].SetItem(itemUI);
        itemBtns.Add(i, itemUI);

        GameObject go = GameObject.Instantiate(dragElemPrefab);
        DragHandeler itemDragHandler = go.GetComponent<DragHandeler>();
        itemUI.dragHanadler = itemDragHandler;
        itemDragHandler.transform.SetParent(itemSlots[i].go.transform, false);
        itemDragHandler.init();
        itemDragHandler.setTypeAndSize(id, BombGrid.cellSize);
        // Each slot gets its own drag element, placed at the centre of the cell.
        itemDragHandler.positionOnField = new Vector2(BombGrid.cellSize.x / 2f, -BombGrid.cellSize.y / 2f);
        itemDragHandler.removeTouchDelegate();
    }

    /// <summary>
    /// With idDragged set, the bomb sits inside a new drag element under the bottom field's parent,
    /// and the bomb and handler are linked both ways. Otherwise the bomb is a plain child of the
    /// bottom field, and this method sets no dh.
    /// </summary>
    public Bomb addBomb(string id, Vector2 pos, bool idDragged = false)//создаем пустую базу для бомбы + дрэгабл для нее 
    {
        GameObject go = new GameObject();
        GameObject dragParrent = null;
        if (idDragged)
        {
            dragParrent = GameObject.Instantiate(dragElemPrefab);
            dragParrent.transform.SetParent(bottomGameField.transform.parent, false);
            go.transform.SetParent(dragParrent.gameObject.transform, false);
        }
        else
        {
            go.transform.SetParent(bottomGameField.transform, false);
        }

        Bomb b = go.AddComponent<Bomb>();
        b.init(new Vector2(bottomGameField.rect.width, bottomGameField.rect.height), pos);

        if (dragParrent != null)
        {
            DragHandeler dh = dragParrent.GetComponent<DragHandeler>();
            dh.setOnField(true);
            dh.item = b;
            dh.init();
            dh.positionOnField = pos;
            // A 300×300 touch zone.
            dh.SetTouchZone(new Vector2(300f, 300f));
            b.dh = dh;
        }
        return b;
    }

    protected void addItem(ShipMapData smd)// выявляем кораблики в масиве
    {
        VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(smd.id);

        if (vsi.type == VirtualShopItemType.VirtualShopItemTypeShip)
        {
            addShip(smd);
        }
        else
        {
            addObstacle(smd);
        }
    }

    private void addShip(ShipMapData smd)
    {
        // Ships with HP 0 are skipped. Negative HP keeps whatever Ship.init set, and only positive
        // HP overrides hp and shield.
        if (smd.HP == 0)
        {
            return;// Мертв
        }
        GameObject go = new GameObject();
        go.transform.SetParent(topGameField.gameObject.transform, false);

        Ship s = go.AddComponent<Ship>();
        Vector2 worldFieldSize = new Vector2(topGameField.rect.width, topGameField.rect.height);
        s.init(worldFieldSize, smd.id, GameManager.coordToFieldPos(smd.pos, worldFieldSize));

        items.Add(s);//добавляем в массив
        s.getUI().showAnimation();//анимация

        if (smd.HP > 0)
        {
            s.setHPandShield(smd.HP, smd.shieldHP);
        }
    }

    private void addObstacle(ShipMapData smd)
    {
        GameObject go = new GameObject();
        go.transform.SetParent(topGameField.gameObject.transform, false);
        // Sibling index 1 puts obstacles near the start of the field's child list, so later
        // children are drawn on top of them.
        go.transform.SetSiblingIndex(1);

        Obstacle o = go.AddComponent<Obstacle>();
        Vector2 worldFieldSize = new Vector2(topGameField.rect.width, topGameField.rect.height);
        o.init(worldFieldSize, smd.id, GameManager.coordToFieldPos(smd.pos, worldFieldSize));

        items.Add(o);
    }

    protected void lockBombs(bool isLocked = true)//лочим панель с бомбами во время игрового процесса
    {
        foreach (KeyValuePair<int, ItemUI> item in itemBtns)
        {
            // The drag handler of a locked slot has isOn set to false, so it no longer starts
            // drags.
            item.Value.dragHanadler.GetComponent<DragHandeler>().isOn = !isLocked;
        }
    }

    public virtual void slotTap(int i)//открыть выбор бомбы в инвентаре
    {
        SoundManager.instanse.clickSound();
        // If inventory bombs exist, this opens InventoryWin in choice mode with this window as
        // receiver, which leads to elementChoisen. Otherwise a popup offers the shop, and
        // purchases come back through virtualItemBuyed.
        if (avalibleItems.Count > 0)//открываем окно с бомбами
        {
            slotTappedNumber = i;

            InventoryWin iw = WinManager.instance.PushWin(WinType.WinTypeInventory).GetComponent<InventoryWin>();
            iw.setChoiseElementMode("bomb", this, avalibleItems);
        }
        else//или попап
        {
            TextPopUp tp = TextPopUp.CreateTextPopup(this, Localization.localize("str_no_bombs_in_inventory_text"), Localization.localize("str_no_bombs_in_inventory_title"));
            tp.setBtnInfo(Localization.localize("str_buy"), () =>//логика покупки
            {
                ShopWin sw = WinManager.instance.PushWin(WinType.WinTypeShop).GetComponent<ShopWin>();
                sw.setType("bomb");
                sw.setBuyVirtualItemDel(virtualItemBuyed);
            });
        }
    }

    //Покупка дополнительных бомб (+1 можно купить)
    public void virtualItemBuyed(VirtualShopItem info)
    {
        // A bought bomb adds 1 to each panel entry with the same id. Only when no panel entry
        // matches does it go into avalibleItems, starting at count 1 if the id is new there.
        if (info.item_type.Equals("bomb"))//если бомба то мы ее добавляем и ассоциируем с индексами(для понимания с какой кнопкой работаем)
        {
            bool isFound = false;
            foreach (KeyValuePair<int, ItemUI> item in itemBtns)
            {
                if (item.Value.vsi.item_id.Equals(info.item_id))
                {
                    item.Value.addCount(1);
                    isFound = true;
                }
            }

            if (!isFound)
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
        }
    }

    // Вызывается когда выбрал бомбу в инвентаре и показывает ее на панели
    public virtual void elementChoisen(string id, string type)
    {
        // The bomb that was in the tapped slot goes back to avalibleItems with its remaining
        // count. The slot is then filled with the chosen id, and addItemBtn removes that id from
        // avalibleItems again.
        if (itemSlots[slotTappedNumber].item != null)
        {
            if (itemBtns.ContainsKey(slotTappedNumber))
            {
                avalibleItems.Add(itemBtns[slotTappedNumber].vsi.item_id, itemBtns[slotTappedNumber].vsi);
                avalibleItems[itemBtns[slotTappedNumber].vsi.item_id].item_number = itemBtns[slotTappedNumber].count;
                itemBtns.Remove(slotTappedNumber);
            }
            itemSlots[slotTappedNumber].destroyItem();
        }
        addItemBtn(slotTappedNumber, avalibleItems[id].item_id, avalibleItems[id].item_number);
    }


    public virtual void HasChangedCompute(GameObject obj, GameObject target, DragHandeler dh, VirtualShopItem info)
    {
        // Branch one: a bomb placed this turn that is dragged anywhere except the bottom drop
        // field is taken back. It is matched by its parent object.
        if (!target.name.Equals("bottomDropField") && info.item_type.Equals("bomb"))
        {
            lockBombs(false);
            endDrag();

            foreach (Bomb b in bombSetetAtStep) //перебираем все бомбы сколько за 1 ход
            {
                if (b.transform.parent == obj.transform)
                {
                    bool isFound = false;
                    foreach (KeyValuePair<int, ItemUI> item in itemBtns) //ищем такую же бомбу на панели
                    {
                        if (item.Value.vsi.item_id.Equals(info.item_id))
                        {
                            item.Value.addCount(1);// -реверс на первую панель
                            isFound = true;
                        }
                    }
                    if (!isFound)
                    {
                        // Only when no slot holds that id does the first empty slot of the five
                        // take it with count 1. If every slot is full, the bomb returns to
                        // avalibleItems.
                        for (int i = 0; i < 5; i++)          // если нет то идет подрубка к первой панеле
                        {
                            if ((itemSlots[i].item == null) && !isFound)
                            {
                                isFound = true;
                                addItemBtn(i, info.item_id, 1); // создание фантика - на панельке с фантиками добавляется фантик
                            }
                        }
                    }

                    if (!isFound)//если на панели не удалось примонтировать то возвращаем в доступные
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
                    bombSetetAtStep.Remove(b);
                    readyBtn.setActive(false);
                    readyBtn.setDelegate(null);
                    Destroy(obj);
                    return;
                }
            }
        }

        if (target.name.Equals("bottomDropField") && info.item_type.Equals("bomb"))
        {
            // Branch two acts only when the dragged element comes from somewhere else, such as a
            // panel slot. A drop by an element already under the field's parent returns without
            // dropPosition.
            if (obj.transform.parent != target.transform.parent)
            {
                Transform oldParrent = obj.transform.parent;
                obj.transform.SetParent(target.transform); 
                // Arms preCreatedBomb with the dropped id at the drop position. The dragged panel
                // element itself is put back under its old parent.
                preCreatedBomb.setItemTypeId(info.item_id);
                preCreatedBomb.dh.setTypeAndSize(info.item_id, preCreatedBomb.size);
                preCreatedBomb.getUI().showAnimation();
                preCreatedBomb.dh.positionOnField = dh.positionOnField;
                preCreatedBomb.dh.isOn = true;
                preCreatedBomb.dh.SetTouchZone(new Vector2(300f, 300f));
                obj.transform.SetParent(oldParrent);
                bombSetetAtStep.Add(preCreatedBomb); //добавляем бомбу в массив бомб хода

                // The panel is locked so that only one bomb can be placed until the step resolves
                // or the bomb is dragged back, which unlocks it.
                lockBombs();
                endDrag();

                Tutorial.CloseActiveTutorial();
                if (Saves.instance.getTutorialState() == 5)
                {
                    Tutorial.ShowTutorialState(6, gameObject);
                }

                SoundManager.instanse.placementOnFieldSound();
                if (GameManager.instance.isPvp)
                {
                    Analitycs.senEvent("bomb_in_pvp_used", "item_id", info.item_id);
                }
                else
                {
                    Analitycs.senEvent("bomb_in_mission_used", "item_id", info.item_id);
                }

                // Removes one bomb from the matching slot. At zero the slot is freed and shows its
                // plus. The break leaves the loop right after Remove, because a Dictionary cannot
                // change while it is being enumerated.
                foreach (KeyValuePair<int, ItemUI> item in itemBtns)//Ищим цепочку одинаковых фантиков(где зажали) и удаляем одну штучку
                {
                    if (item.Value.vsi.item_id.Equals(info.item_id))
                    {
                        item.Value.addCount(-1);
                        if (item.Value.count == 0)
                        {
                            itemSlots[item.Key].plus.gameObject.SetActive(true);

                            item.Value.dragHanadler.OnEndDrag(null);
                            Destroy(item.Value.dragHanadler.gameObject);
                            Destroy(item.Value.gameObject);

                            itemBtns.Remove(item.Key);
                            break;
                        }
                    }
                }
                readyBtn.setActive(true);
                // The delegate clears itself first, so repeated taps cannot start a second step.
                // It then turns off dragging of the armed bomb, hides the button and runs step().
                readyBtn.setDelegate(() => {
                    readyBtn.setDelegate(null);
                    foreach (Bomb b in bombSetetAtStep)
                    {
                        preCreatedBomb.dh.isOn = false;
                    }

                    readyBtn.setActive(false);
                    step();
                });//действия при нажатии кнопки готово
            }
            else
            {
                return;
            }
        }

        // Reached when neither branch handled the drop, for example a non-bomb item or a drop with
        // no matching placed bomb.
        dh.dropPosition();
    }


    public void HasChanged(DropInfo di)// ищем бомбу
    {
        GameObject obj = di.obj;
        GameObject target = di.target;

        // Both the dragged object and the drop target are required.
        if (obj == null || target == null)
        {
            return;
        }
        //дропинфо - то что мы отпустили и куда
        DragHandeler dh = obj.GetComponent<DragHandeler>();
        VirtualShopItem info = dh.info;

        HasChangedCompute(obj, target, dh, info);
    }

    //Отвечает за:
    // прятанье-показывание обьекта
    //начало дропа бомб
    //итоги дропа бомб

    public void beginDrag()
    {
        // Shows the aiming target if it was kept and enables the field raycasters, and endDrag
        // reverses both. The bottom raycaster is not null-checked, so initializeGameParam must run
        // before either method.
        if (targetImage != null)
        {
            targetImage.gameObject.SetActive(true);
        }

        if (topGameFieldRaycaster != null)
        {
            topGameFieldRaycaster.enabled = true;
        }
        bottomGameFieldRaycaster.enabled = true;
    }

    public virtual void dragEvent(DragHandeler dh)
    {
        if (dh != null)
        {
            // Uses the same level limit that decides whether initializeGameParam keeps
            // targetImage.
            if (Saves.instance.getLastComplitedLevel() <= ConfigManager.getLastLevelTargetHint())//если меньше подпахиваемся
            {
                float bottomGrey = bottomGameField.rect.height;
                // The mirror line is the window height minus the bottom field and 14, times the
                // canvas scale. The target y is 2 * mirrorY minus the drag y, so mirrorY 500 and
                // drag y 300 put the target at 700.
                float mirrorY = (WinManager.instance.winSize.y - bottomGrey - 14f) * WinManager.instance.getConvasScale;
                targetImage.transform.position = new Vector3(dh.transform.position.x, mirrorY + (mirrorY - dh.transform.position.y), dh.transform.position.z);
            }
        }
    }

    public void endDrag()
    {
        if (targetImage != null)
        {
            targetImage.gameObject.SetActive(false);
        }

        if (topGameFieldRaycaster != null)
        {
            topGameFieldRaycaster.enabled = false;
        }
        bottomGameFieldRaycaster.enabled = false;
    }

    /// <summary>
    /// An empty hook that subclasses can override.
    /// </summary>
    public virtual void tryDragDisabledElem(DragHandeler dh)
    {

    }

    public virtual void startDragElem(DragHandeler dh)//начало дропа бомбы
    {
        beginDrag();
        // Moves the tutorial from state 4 to 5 when a bomb drag starts.
        if (dh.info.item_type.Equals("bomb") && Saves.instance.getTutorialState() == 4)
        {
            Tutorial.ShowTutorialState(5, gameObject);
        }
    }
}
