/*
 * Runs the level-map window: a vertical scroll of level buttons over stacked background images,
 * and a top panel with player level, coins, wheel spins, event icons and notification badges.
 * Initialize sizes the scroll, lays the backgrounds and creates buttons only for levels whose
 * position falls inside the visible window. As the scroll moves, OnScrollValueChanged parks
 * off-screen buttons in a pool and levelBtnsCreate reuses them for levels that come into view.
 * Every time the window is shown, active refreshes badges, labels, event icons and the avatar and
 * pushes pending popups, while updateData loops every half second to redraw countdowns. Update
 * slides the avatar between two buttons after setNextLevel, and the click handlers open shop,
 * rating, PVP and inventory windows, with firstTryPVP checking the connection and player setup
 * before online features.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

using GameSparks.Core;
using GameSparks.Api;

public class Map : Window {

    public Image scroll;
    public Image avatarOnLevel;
    public GameObject levelArrow;

    public Image avatar;
    public Text playerNameLabel;

    public Text levelLabel;
    public Text levelValueLabel;
    public Filler levelProgressFiller;

    public Text wheelUpdateAfterValueLabel;
    /// <summary>
    /// UTC time at which more wheel spins are added. It is read from saves in active and counted
    /// down by updateData while no spins are left.
    /// </summary>
    DateTime nextWheelSpins;

    public Text coinsValueLabel;
    public Text coinsLabel;
    public Image[] eventImg;
    /// <summary>
    /// Runs parallel to eventImg and eventItems: slot i holds the "time" text of eventImg[i],
    /// filled by addEventIcon and written by updateData. It is reallocated on each activation.
    /// </summary>
    Text[] eventLabel;
    public Text starValueLabel;
    public Text challengesValueLabel;

    public Text ShopLabel;
    public Text RaitingLabel;
    public Text ChallengeLabel;
    public Text InviteFriendsLabel;
    public Text FavoritesLabel;

    public Image radCircleStar;
    public Image radCircleChallenges;
    public Image radCircleUserInfo;
    public Image radCircleWhele;
    public Text radCircleWheleLabel;
    public Image radCircleInviteFriends;
    public Image radCircleRaiting;
    public Image radCircleInventory;
    public Image radCircleCoinsShop;

    public Image inventoryBtn;
    public Image shopBtn;

    /// <summary>
    /// Events currently shown in the icon slots, in slot order. addEventIcon caps it at two
    /// entries.
    /// </summary>
    List<EventItem> eventItems = new List<EventItem>();

    /// <summary>
    /// Countdown for a timed level. The remaining time is lastTime plus stageTime minutes minus
    /// now; for example, with stageTime 30 and lastTime 10 minutes ago, 20 minutes remain.
    /// </summary>
    private class LevelTimerInfo{
        public Text timerLabel;
        public int levelNumber;
        public DateTime lastTime;
        public int stageTime;
    }
    
    public Text nextCoinsLabel;
    public Text nextCoinsTimeLabel;
    public Image nextCoinsCoinBtnImg;
    public GameObject nextCoinsBtnShine;
    /// <summary>
    /// UTC time from which timed coins can be collected. Once now is past it, the button shows the
    /// collect state; before that, the label shows the time left.
    /// </summary>
    DateTime coinsGetTime;

    /// <summary>
    /// Level timers refreshed in active and redrawn by updateData.
    /// </summary>
    List<LevelTimerInfo> timers = new List<LevelTimerInfo>();

    /// <summary>
    /// One map button, built from the LevelButton prefab. It is recycled between levels through
    /// lvlButtonsNonActive, so every visual part must be reset whenever it is assigned to a level.
    /// </summary>
    private class LevelButton{
        public Image image;

        public GameObject gObject;
        public Button button;
        public Text numLabel;
        public Image star1;
        public Image star2;
        public Image star3;
        public Image lockIcon;
        public Image levelIcon;
        public GameObject eventTaskIcon;

        public Image stageIcon;
        public LevelTimerInfo stageTimer;

        /// <summary>
        /// Instantiates the prefab and looks up children by name, so the prefab needs children
        /// named Button, Text, star1, star2, star3 and lockIcon. eventTaskIcon starts null and is
        /// created on demand by setStateLvlBtnForNumber.
        /// </summary>
        public static LevelButton create(){
            LevelButton bt = new LevelButton();
            bt.gObject = PrefabWorkController.Instantiate("Prefabs/elements/LevelButton");
            bt.levelIcon = bt.gObject.transform.FindChild("Button").GetComponent<Image>();
            bt.button = bt.gObject.transform.FindChild("Button").GetComponent<Button>();
            bt.image = bt.gObject.GetComponent<Image>();
            bt.numLabel = bt.gObject.transform.FindChild("Text").GetComponent<Text>();
            bt.star1 = bt.gObject.transform.FindChild("star1").GetComponent<Image>();
            bt.star2 = bt.gObject.transform.FindChild("star2").GetComponent<Image>();
            bt.star3 = bt.gObject.transform.FindChild("star3").GetComponent<Image>();
            bt.lockIcon = bt.gObject.transform.FindChild("lockIcon").GetComponent<Image>();
            return bt;
        }
    }

    /// <summary>
    /// Visible buttons keyed by level number; only levels inside the viewport have an entry.
    /// Buttons that scroll out move to the pool list below and are reused before new ones are
    /// instantiated.
    /// </summary>
    Dictionary<int, LevelButton> lvlButtons = new Dictionary<int, LevelButton>();
    List<LevelButton> lvlButtonsNonActive = new List<LevelButton>();

    /// <summary>
    /// Converts a map order into the level number, then applies the button state for that level.
    /// </summary>
    void setStateLvlBtnForOrder(int levelOrder){
        setStateLvlBtnForNumber(ConfigManager.instance.getLevelForOrder(levelOrder).stage_number);
    }

    /// <summary>
    /// Lays levels out by order on a grid of 4 columns, with rows going downward, plus an extra
    /// downward step every 16 orders so each background block gets a gap. For example, with a
    /// window width of 1000, order 6 gives row 1 and column 1, so x = (1 - 2 + 0.485) * 200 = -103
    /// and y = -240 - 240 = -480.
    /// </summary>
    Vector2 getLevelScrollPos(int levelOrder){
        int row = (levelOrder - 1) / 4;
        int column = (levelOrder - 1) % 4;
        int backgroundIndex = (levelOrder - 1) / 16;
        return new Vector2((column - 2 + 0.485f) * WinManager.instance.winSize.x * 0.2f, 
            -row * WinManager.instance.winSize.x * 0.24f - 240 - backgroundIndex * WinManager.instance.winSize.x * 0.046f);
    }

    /// <summary>
    /// Static, so it is shared by every Map instance. It becomes false once an unviewed challenge
    /// result popup has been pushed.
    /// </summary>
    static bool noChallengeResultShown = true;

    /// <summary>
    /// Does nothing for levels without a visible button. Otherwise it rebinds the click,
    /// repositions the button for its order, and picks one of three looks: completed, open, or
    /// locked.
    /// </summary>
    void setStateLvlBtnForNumber(int levelNumber){
        if(!lvlButtons.ContainsKey(levelNumber))
            return;

        LevelButton bt = lvlButtons[levelNumber];
        Level level = ConfigManager.instance.getLevelForNumber(levelNumber);

        // Clearing first keeps a recycled button from also firing the level it showed before.
        bt.button.onClick.RemoveAllListeners();
        bt.button.onClick.AddListener(()=>{
            LevelStartClick(levelNumber);
        });

        bt.image.rectTransform.anchoredPosition = getLevelScrollPos(level.stage_order);
        // A completed level always shows the first star; the second appears at 2 or more stars and
        // the third only at exactly 3. For example, 2 stars shows star1 and star2.
        if(Saves.instance.getLevelComplited(levelNumber)){
            int stars = Saves.instance.getLevelStar(levelNumber);

            bt.numLabel.text = levelNumber.ToString();
            bt.lockIcon.gameObject.SetActive(false);

            bt.star1.gameObject.SetActive(true);
            bt.star2.gameObject.SetActive(stars >= 2);
            bt.star3.gameObject.SetActive(stars == 3);

            bt.image.color = new Color(1, 1, 1, 1);
            bt.levelIcon.sprite = WinManager.instance.getSprite("mapLevelBackComplited","nullImg");
        }
        else if(GameManager.SatisfiedConditionForLevel(levelNumber) || levelNumber == 1){
            bt.numLabel.text = levelNumber.ToString();
            bt.lockIcon.gameObject.SetActive(false);
            bt.star1.gameObject.SetActive(false);
            bt.star2.gameObject.SetActive(false);
            bt.star3.gameObject.SetActive(false);
            bt.image.color = new Color(1, 1, 1, 0);
            bt.levelIcon.sprite = WinManager.instance.getSprite("mapLevelBack","nullImg");
        }
        else{
            bt.numLabel.text = string.Empty;
            bt.lockIcon.gameObject.SetActive(true);
            bt.star1.gameObject.SetActive(false);
            bt.star2.gameObject.SetActive(false);
            bt.star3.gameObject.SetActive(false);

            bt.image.color = new Color(1, 1, 1, 0);
            bt.levelIcon.sprite = WinManager.instance.getSprite("mapLevelBack","nullImg");
        }

///////////////////////////////////// Event Icon
        EventItem ei = EventManager.instance.getCurrentEventInfoForType("task_event");
        bool isEventLevel = false;

        if(ei != null){
            for(int i = 0; i < ei.levelNumbers.Length; i++){
                if(ei.levelNumbers[i] == levelNumber && ei.levelComplited[i] == false){
                    isEventLevel = true;
                }
            }
        }

        if(isEventLevel){
            // The marker is created once per button and then reused. Its sibling index is set
            // right after the button so it draws above it.
            if(bt.eventTaskIcon == null){
                GameObject tmpGo = GameObject.Instantiate(PrefabWorkController.LoadPrefab("Prefabs/elements/eventTaskIcon"));
                RectTransform rt = tmpGo.GetComponent<RectTransform>();
                rt.anchorMax = new Vector2(0.5f, 1.0f);
                rt.anchorMin = new Vector2(0.5f, 1.0f);
                tmpGo.transform.parent = bt.image.transform.parent;
                rt.SetSiblingIndex(bt.image.rectTransform.GetSiblingIndex() + 1);
                tmpGo.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
                bt.eventTaskIcon = tmpGo;
            }
            // Repositioned on every call because recycled buttons move; it sits 28 units up and
            // right of the button.
            bt.eventTaskIcon.transform.localPosition = new Vector3(bt.image.transform.localPosition.x + 28, bt.image.transform.localPosition.y + 28, 0);
        }
        else{
             // Removed when the level no longer qualifies, so a recycled button cannot carry a
             // stale marker to another level.
             if(bt.eventTaskIcon != null){
                GameObject.Destroy(bt.eventTaskIcon);
                bt.eventTaskIcon = null;
             }
        }
    }

    /// <summary>
    /// Adds one background image per block of 16 orders, loading Textures/Background_N for block N.
    /// For example, order 20 gives 20 / 16 + 1 = 2. currCount only grows, so each block is added
    /// once, when a level first lands in a block higher than any seen so far. A block with no
    /// sprites is skipped.
    /// </summary>
    void createBackground(){
        int currCount = 0;
        for(int i = 0; i < ConfigManager.instance.getLevelCount(); i++){
            int levelNumber = i + 1;
            int levelOrder = ConfigManager.instance.getLevelForNumber(levelNumber).stage_order;
            if(levelOrder / 16 + 1 > currCount){
                currCount = levelOrder / 16 + 1;
                string path = "Textures/Background_" + currCount.ToString();
                Sprite[] backSprites = Resources.LoadAll<Sprite>(path);
                if(backSprites.Length > 0){
                    GameObject bck = new GameObject();
                    bck.transform.SetParent(scroll.gameObject.transform, false);
                    Image im = bck.AddComponent<Image>();
                    im.sprite = backSprites[0];

                    // The width matches the inherited window image, and the height keeps the
                    // sprite's aspect ratio. For example, a 1024x2048 sprite at width 768 becomes
                    // 1536 tall. Blocks stack downward, starting 150 below the top.
                    im.rectTransform.sizeDelta = new Vector2(image.rectTransform.rect.width, (backSprites[0].rect.height * image.rectTransform.rect.width / backSprites[0].rect.width));
                    im.rectTransform.anchorMin = new Vector2(0.5f, 1.0f);
                    im.rectTransform.anchorMax = new Vector2(0.5f, 1.0f);
                    im.rectTransform.pivot = new Vector2(0.5f, 1.0f);
                    im.rectTransform.anchoredPosition = new Vector2(0, -(currCount - 1) * im.rectTransform.sizeDelta.y - 150);
                }
            }
       }
    }

    /// <summary>
    /// Creates buttons only for levels that have none and whose -y lies strictly between the scroll
    /// offset and the offset plus the window height. For example, with a height of 1280 and an
    /// offset of 500, the range is 500 to 1780. Pooled buttons are used before new prefabs are
    /// instantiated.
    /// </summary>
    void levelBtnsCreate(){
        for(int i = 0; i < ConfigManager.instance.getLevelCount(); i++){
            int levelNumber = i + 1;
            if(!lvlButtons.ContainsKey(levelNumber)){
                int levelOrder = ConfigManager.instance.getLevelForNumber(levelNumber).stage_order;
                float lvlScrollY = getLevelScrollPos(levelOrder).y;
                float scrollPoz = scroll.rectTransform.anchoredPosition.y;
                if(-lvlScrollY > scrollPoz && -lvlScrollY < WinManager.instance.winSize.y + scrollPoz){
                    LevelButton bt = null;
                    if(lvlButtonsNonActive.Count == 0){
                        bt = LevelButton.create();
                    }
                    else{
                        bt = lvlButtonsNonActive[0];
                        lvlButtonsNonActive.RemoveAt(0);
                    }
                    bt.gObject.transform.SetParent(scroll.gameObject.transform, false);
                    // The button must be registered before the state call, because
                    // setStateLvlBtnForNumber returns early for levels missing from lvlButtons.
                    lvlButtons.Add(levelNumber, bt);
                    setStateLvlBtnForOrder(levelOrder);
                }
            }
        }
    }

    /// <summary>
    /// Uses the scroll's current anchored position rather than the argument. Buttons outside the
    /// same visible range used by levelBtnsCreate are pooled and moved far left with a random
    /// jitter.
    /// </summary>
    public void OnScrollValueChanged(Vector2 _pos){
        List<int> tmpDelList = new List<int>();
        foreach(KeyValuePair<int, LevelButton> pair in lvlButtons){
            float lvlScrollY = pair.Value.image.rectTransform.anchoredPosition.y;
            float scrollPoz = scroll.rectTransform.anchoredPosition.y;
            if(-lvlScrollY < scrollPoz || -lvlScrollY > WinManager.instance.winSize.y + scrollPoz){
                lvlButtonsNonActive.Add(pair.Value);
                tmpDelList.Add(pair.Key);
                pair.Value.image.rectTransform.anchoredPosition = new Vector2(-1000 - Utils.RandomValue(0, 200), -Utils.RandomValue(0, 200));
            }
        }

        // Keys are removed after the loop, because changing a Dictionary while iterating it with
        // foreach throws.
        foreach(int i in tmpDelList){
            lvlButtons.Remove(i);
        }

        tmpDelList.Clear();
        // Refills the view right after releasing buttons, so pooled buttons are available for
        // newly visible levels.
        levelBtnsCreate();
    }

    public override IEnumerator Initialize(){
        yield return StartCoroutine(base.Initialize());

        Debug.Log("LONFL Map::Initialize");
        nextLevel = -1;

        // The scroll height grows with the number of rows at 184 units each. For example, 100
        // levels gives (25 + 0.7) * 184 + 500 = 5228.8. Integer division means 101 levels gives
        // the same height.
        scroll.rectTransform.sizeDelta = new Vector2(scroll.rectTransform.rect.width, ((ConfigManager.instance.getLevelCount() / 4) + 0.7f)* 184 + 500);
        
        createBackground();
        yield return null;

        levelBtnsCreate();

        levelLabel.text = Localization.localize("str_user_level");
        ShopLabel.text = Localization.localize("str_map_shop");
        RaitingLabel.text = Localization.localize("str_map_raiting");
        ChallengeLabel.text = Localization.localize("str_map_challenge");
        InviteFriendsLabel.text = Localization.localize("str_map_inviteFriends");
        FavoritesLabel.text = Localization.localize("str_map_inventory");
        coinsLabel.text = Localization.localize("str_coins");

        // Starts the endless refresh loop, which runs while this window's coroutines run.
        StartCoroutine(updateData());

        yield return null;
    }

    /// <summary>
    /// Refreshes the whole panel each time the window is shown; ShopBtnClicked also reruns it after
    /// coins are collected. Frame yields spread the work across several frames.
    /// </summary>
    public override IEnumerator active(){
        SoundManager.instanse.startBackSound();
        Debug.Log("LONFL Map::active");

        ConfigManager.instance.ReloadNewConfigs();

        updateRaitmeBage();
        radCircleChallenges.gameObject.SetActive(Saves.isChallengeBageOn());
        radCircleUserInfo.gameObject.SetActive(Saves.isUserInfoBageOn());
        radCircleWhele.gameObject.SetActive(Saves.instance.getCountWheelSpins() > 0);
        radCircleWheleLabel.text = Saves.instance.getCountWheelSpins().ToString();
        radCircleInviteFriends.gameObject.SetActive(Saves.isInviteFriendsBageOn());
        radCircleRaiting.gameObject.SetActive(Saves.isRaitingBageOn());
        radCircleInventory.gameObject.SetActive(Saves.isBombBageOn()||Saves.isShipBageOn());
        if(Saves.instance.getCurrentSubscription() != null){
            radCircleCoinsShop.gameObject.SetActive(Saves.instance.getCurrentSubscription().isReadyToGetCoins());
        }
        else{
            radCircleCoinsShop.gameObject.SetActive(false);
        }

        // Reloads each timer's start time from saves, since a level may have been completed while
        // another window was open.
        for(int i = 0; i < timers.Count; i++){
            LevelTimerInfo timer = timers[i];
            timer.lastTime = Saves.instance.getLastLevelCompliteTime(timer.levelNumber);
        }
        yield return null;

        levelValueLabel.text = Saves.instance.getLevel().ToString();
        playerNameLabel.text = Saves.instance.getPlayerName();

        // Fraction of the way to the next player level. For example, 150 experience against a
        // requirement of 300 gives 0.5; the float cast prevents integer division to 0.
        levelProgressFiller.Offset = (float)Saves.instance.getExperiense() / ConfigManager.getExperienseForLevel(Saves.instance.getLevel() + 1);

        nextWheelSpins = Saves.instance.getNextWheelSpinsAddTime();

        // Refreshes the last played level and its neighbours, since finishing it can change its
        // stars and unlock the next one. Levels without visible buttons are skipped.
        int lastGamedLvl = Saves.instance.getLastLevelGamed();
        if(lvlButtons.ContainsKey(lastGamedLvl - 1))
            setStateLvlBtnForNumber(lastGamedLvl - 1);
        if(lvlButtons.ContainsKey(lastGamedLvl))
            setStateLvlBtnForNumber(lastGamedLvl);
        if(lvlButtons.ContainsKey(lastGamedLvl + 1))
            setStateLvlBtnForNumber(lastGamedLvl + 1);

        // Each unviewed challenge result gets its own popup. It is marked viewed before the push,
        // so it is shown only once.
        List<BattleInfo> challenges = PVPController.instance.getPastChallenges();
        foreach(BattleInfo bInfo in challenges){
            if(Saves.instance.isChellengeViewed(bInfo.id) == false){
                noChallengeResultShown = false;
                Saves.instance.setChellengeViewed(bInfo.id, true);
                WinManager.instance.PushWin("Prefabs/pvp/battleResultAttackedWin", eTranslation.TranslationBottom, 0).
                    GetComponent<BattleResultAttacked>().setChallenge(bInfo.id);
            }
        }
        yield return null;

        int nextOreol = Saves.getNextOreolId();
        if(nextOreol > 0){
            WinManager.instance.PushWin("Prefabs/Popups/getOreol", eTranslation.TranslationBottom, 0).GetComponent<GetOreolWin>().setOreol(nextOreol);
        }

        // Reallocated before setEventBuffBtns, which fills it through addEventIcon.
        eventLabel = new Text[eventImg.Length];
        setEventBuffBtns();
        coinsValueLabel.text = Saves.instance.getCoins().ToString();

        avatar.sprite = WinManager.instance.getSprite(Saves.instance.getPlayerAvatar(), "userInfoPvpOrelIcon");
        avatarOnLevel.sprite = WinManager.instance.getSprite(Saves.instance.getPlayerAvatar(), "userInfoPvpOrelIcon");

        // Unless an avatar move is pending (nextLevel > 0), the avatar sits on the first
        // uncompleted level. Setting its sibling index to childCount places it last, so it draws
        // above the buttons.
        if(lvlButtons.Count > 0 ){
            if(nextLevel <= 0){
                int levelOrder = ConfigManager.instance.getLevelForNumber(Saves.instance.getLastComplitedLevel() + 1).stage_order;
                Vector2 levelPos = getLevelScrollPos(levelOrder);
                if(Saves.instance.getLastComplitedLevel() < lvlButtons.Count){
                    avatarOnLevel.rectTransform.anchoredPosition = levelPos;
                }
                else{
                    avatarOnLevel.rectTransform.anchoredPosition = levelPos;
                }
            }
            avatarOnLevel.transform.SetSiblingIndex(avatarOnLevel.gameObject.transform.parent.childCount);
        }
        yield return null;
        if(!Saves.getVersionIsOk()){
            WinManager.instance.PushWin("Prefabs/Popups/ForceUpdate", eTranslation.TranslationBottom, 0);
        }

        // delta > 0 means the coin time has passed and coins can be collected. For example, if
        // coinsGetTime is 90 seconds ahead, delta is -90 and the label shows 90 seconds.
        coinsGetTime = Saves.getCoinsGetTime();
        double delta = (DateTime.UtcNow - coinsGetTime).TotalSeconds;
        if(delta > 0){
            nextCoinsLabel.text = Localization.localize("str_get_coins");
            nextCoinsTimeLabel.gameObject.SetActive(false);
            nextCoinsCoinBtnImg.gameObject.SetActive(true);
            nextCoinsBtnShine.gameObject.SetActive(true);
        }
        else{
            nextCoinsLabel.text = string.Format(Localization.localize("str_next_coins"), ConfigManager.getCoinsCountForTimer());
            nextCoinsTimeLabel.text = Utils.secondsToHMS(-delta);
            nextCoinsCoinBtnImg.gameObject.SetActive(false);
            nextCoinsTimeLabel.gameObject.SetActive(true);
            nextCoinsBtnShine.gameObject.SetActive(false);
        }

        // Advances the tutorial: state 8 continues to state 9 and state 12 to state 13 once the
        // map is shown.
        if(Saves.instance.getTutorialState() == 8){
            Tutorial.ShowTutorialState(9);
        }

        if(Saves.instance.getTutorialState() == 12){
            Tutorial.ShowTutorialState(13);
        }

        levelArrow.SetActive(Saves.instance.isTutorialOfflineComplited());

        yield return null;

    }

    /// <summary>
    /// The rate-me badge shows only while rate-me has never been clicked. The first time, it needs
    /// gameTime above 300; after n shows, it needs gameTime above n * 86400. For example, n = 2
    /// needs more than 172800.
    /// </summary>
    void updateRaitmeBage(){
        radCircleStar.gameObject.SetActive(false);
        if(Saves.instance.getRateMeClicked() == false){
            if(Saves.instance.getCountShowRateMeBage() == 0 && LoadAppMediator.instance.gameTime > 300){
                radCircleStar.gameObject.SetActive(true);
            }
            else if(Saves.instance.getCountShowRateMeBage() > 0 && LoadAppMediator.instance.gameTime > Saves.instance.getCountShowRateMeBage() * 24 * 60 * 60){
                radCircleStar.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the event slots: hide all, remember the previous task event, clear, then add the
    /// current task event and the current buff event, in that order.
    /// </summary>
    void setEventBuffBtns(){
        for(int i = 0; i < eventImg.Length; i++){
            eventImg[i].gameObject.SetActive(false);
        }

        EventItem lastTaskEvent = null;
        foreach(EventItem item in eventItems){
            if(item.event_type.Equals("task_event")){
               lastTaskEvent = item; 
            }
        }
        eventItems.Clear();

        EventItem ei = EventManager.instance.getCurrentEventInfoForType("task_event");
        if(ei != null){
            addEventIcon(ei);
            for(int i = 0; i < ei.levelNumbers.Length; i++){
                setStateLvlBtnForNumber(ei.levelNumbers[i]);
            }
        }
        else if(lastTaskEvent != null){
            for(int i = 0; i < lastTaskEvent.levelNumbers.Length; i++){
                setStateLvlBtnForNumber(lastTaskEvent.levelNumbers[i]);
            }
        }

        ei = EventManager.instance.getCurrentEventInfoForType("buff_event");
        if(ei != null){
            addEventIcon(ei);
        }
    }
    /// <summary>
    /// Fills the next free slot, up to two; the slot index is always eventItems.Count - 1 after the
    /// add. A task event ensures a "shine" child exists in the slot, and any other event removes
    /// it.
    /// </summary>
    void addEventIcon(EventItem ei){
        if(eventItems.Count == 2)
            return;

        eventItems.Add(ei);

        eventImg[eventItems.Count - 1].gameObject.SetActive(true);

        Image icon = eventImg[eventItems.Count - 1].transform.FindChild("img").GetComponent<Image>();
        Transform shineTransform = eventImg[eventItems.Count - 1].transform.FindChild("shine");
        GameObject shine = null;

        if(shineTransform != null){
            shine = shineTransform.gameObject;
        }

        if(ei != null){
            if(ei.event_type.Equals("task_event")){
                if(shine == null){
                    GameObject tmpGo = PrefabWorkController.Instantiate("Prefabs/elements/shine");
                    tmpGo.transform.parent = eventImg[eventItems.Count - 1].transform;
                    tmpGo.transform.localPosition = new Vector3(icon.transform.localPosition.x, icon.transform.localPosition.y, 0);
                    tmpGo.transform.localScale = new Vector3(1, 1, 1);
                    tmpGo.gameObject.name = "shine";
                    // Sibling index 0 draws the shine behind the icon.
                    tmpGo.transform.SetSiblingIndex(0);
                }
            }
            else{
                if(shine != null){
                    GameObject.Destroy(shine);
                }
            }
            icon.sprite = WinManager.instance.getSprite(ei.getIconName());
        }

        eventLabel[eventItems.Count - 1] = eventImg[eventItems.Count - 1].transform.FindChild("time").GetComponent<Text>();
    }

    /// <summary>
    /// Slides the avatar over 0.5 seconds from the previous level's button to nextLevel's button,
    /// but only when nextLevel is the first uncompleted level. Both buttons must be visible,
    /// because the lvlButtons indexer throws for missing keys. For example, with 0.2 second frames,
    /// t goes 0.2 (40%), 0.4 (80%), then 0.6, which snaps to the end and clears nextLevel.
    /// </summary>
    public override void Update(){
        base.Update();
        if(t < 0.5f && nextLevel > 0){
            if(nextLevel == Saves.instance.getLastComplitedLevel() + 1){
                float lastT = t;
                t = t + Time.deltaTime;
                Vector2 poz = Vector2.Lerp(lvlButtons[nextLevel - 1].image.rectTransform.anchoredPosition, lvlButtons[nextLevel].image.rectTransform.anchoredPosition, t / 0.5f);
                avatarOnLevel.rectTransform.anchoredPosition = poz;
                if(lastT < 0.5f && t > 0.5f ){
                    avatarOnLevel.rectTransform.anchoredPosition = lvlButtons[nextLevel].image.rectTransform.anchoredPosition;
                    nextLevel = -1;
                }
            }
        }
    }


    /// <summary>
    /// Loops until the coroutine stops. Each pass redraws the wheel and coin countdowns, then the
    /// event times, then the level timers, with a frame yield between parts and a 0.5 second wait
    /// at the end.
    /// </summary>
    IEnumerator updateData(){
        while(true){
            double wheelUpdateTimerSeconds = (nextWheelSpins - DateTime.UtcNow).TotalSeconds;
            wheelUpdateAfterValueLabel.text = Utils.secondsToHMS(wheelUpdateTimerSeconds);
            wheelUpdateAfterValueLabel.gameObject.SetActive(Saves.instance.getCountWheelSpins() == 0);

            double deltaGetCoins = (DateTime.UtcNow - coinsGetTime).TotalSeconds;
            if(deltaGetCoins > 0 ){
                // Switches to the collect state only once, by checking whether the coin image is
                // already active.
                if(nextCoinsCoinBtnImg.gameObject.activeInHierarchy == false){
                    nextCoinsLabel.text = Localization.localize("str_get_coins");
                    nextCoinsTimeLabel.gameObject.SetActive(false);
                    nextCoinsCoinBtnImg.gameObject.SetActive(true);
                    nextCoinsBtnShine.gameObject.SetActive(true);
                }
            }
            else{
                nextCoinsLabel.text = string.Format(Localization.localize("str_next_coins"), ConfigManager.getCoinsCountForTimer());
                nextCoinsTimeLabel.text = Utils.secondsToHMS(-deltaGetCoins);
                nextCoinsCoinBtnImg.gameObject.SetActive(false);
                nextCoinsBtnShine.gameObject.SetActive(false);
                nextCoinsTimeLabel.gameObject.SetActive(true);
            }

            yield return null;

            for(int i = 0; i < eventItems.Count; i++){
                double delta = (eventItems[i].startTime.AddMinutes(eventItems[i].event_duration) - DateTime.UtcNow).TotalSeconds;
                if(delta > 0){
                    eventLabel[i].text = Utils.secondsToHMS(delta);
                }
                else{
                    // An expired event rebuilds the slots. The loop breaks because eventItems has
                    // just changed.
                    setEventBuffBtns();
                    break;
                }
            }

            yield return null;

            for(int i = 0; i < timers.Count; i++){
                LevelTimerInfo timer = timers[i];
                // Seconds left equal lastTime minus now plus stageTime minutes. At zero or below,
                // the label is cleared.
                double delta = (timer.lastTime - DateTime.UtcNow).TotalSeconds + (timer.stageTime * 60);
                if(delta > 0){
                    timer.timerLabel.text = Utils.secondsToHMS(delta);
                }
                else{
                    timer.timerLabel.text = string.Empty;
                }
            }

            yield return new WaitForSeconds(0.5f);
        }
    }


    /// <summary>
    /// nextLevel of -1 means no avatar move is pending; t counts the seconds elapsed in the move.
    /// </summary>
    int nextLevel = -1;
    float t = 0;

    /// <summary>
    /// World-space positions of panel elements, for use by other code.
    /// </summary>
    public Vector3 getExpPosition(){
        return levelProgressFiller.transform.position;
    }

    public Vector3 getCoinsPosition(){
        return coinsValueLabel.transform.position;
    }

    public Vector3 getShopBtnPosition(){
        return shopBtn.transform.position;
    }

    /// <summary>
    /// Throws if the level has no visible button.
    /// </summary>
    public Vector3 getLevelPos(int level){
        return lvlButtons[level].gObject.transform.position;
    }

    public Vector3 getInventoryBtnPos(){
        return inventoryBtn.transform.position;
    }

    public Vector3 getShopBtnPos(){
        return shopBtn.transform.position;
    }

    /// <summary>
    /// Resetting t restarts the 0.5 second avatar move run by Update.
    /// </summary>
    public void setNextLevel(int _nextLevel){
        t = 0;
        nextLevel = _nextLevel;
    }

    /// <summary>
    /// Opens the level info popup when the level's conditions are met and the player has any coins,
    /// the not-enough-coins popup when they have none, and the condition popup otherwise.
    /// </summary>
    public void LevelStartClick(int levelNumber){
        SoundManager.instanse.clickSound();
        if(GameManager.SatisfiedConditionForLevel(levelNumber)){
            if(Saves.instance.getCoins() > 0){
                WinManager.instance.PushWin("Prefabs/Popups/levelInfo", eTranslation.TranslationBottom, 0)
                    .GetComponent<LevelInfo>().SetLevel(levelNumber);
            }
            else{
                WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom, 0);
            }
        }
        else{
            WinManager.instance.PushWin("Prefabs/Popups/levelCondition", eTranslation.TranslationBottom, 0).
                GetComponent<LevelCondition>().SetLevel(levelNumber);
        }
    }

    /// <summary>
    /// Slot indexes beyond the filled events are ignored. Buff events open their info popup, and
    /// all other events open the task window.
    /// </summary>
    public void eventInfoClicked(int i){
        SoundManager.instanse.clickSound();
        if(eventItems.Count > i){
            if(eventItems[i].event_type.Equals("buff_event")){
                WinManager.instance.PushWin("Prefabs/Popups/eventBuffInfoPopup", eTranslation.TranslationBottom, 0);
            }
            else{
                WinManager.instance.PushWin(WinType.WinTypeEventTask, 0);
            }
        }
    }

    public void RankBtnClicked(){
        SoundManager.instanse.clickSound();
        WinManager.instance.PushWin(WinType.WinTypeInventory, 0).GetComponent<InventoryWin>().setType("userInfo");
    }

    public void SettingsBtnClicked(){
        SoundManager.instanse.clickSound();
        WinManager.instance.PushWin("Prefabs/Popups/SettingsPopup", eTranslation.TranslationBottom, 0);
        SoundManager.instanse.clickSound();
    }

    /// <summary>
    /// Empty, so escape does nothing on the map.
    /// </summary>
    protected override void esqapeClicked(){
    }

//Btns	
    public void ShopBtnClicked(string type){
        SoundManager.instanse.clickSound();

        if(Saves.instance.getTutorialState() == 9){
            WinManager.instance.PushWin(WinType.WinTypeShop, 0).GetComponent<ShopWin>().setType("bomb");
            Tutorial.CloseActiveTutorial();
        }
        else{
            double deltaGetCoins = (DateTime.UtcNow - Saves.getCoinsGetTime()).TotalSeconds;
            if(deltaGetCoins < 0){
                WinManager.instance.PushWin(WinType.WinTypeShop, 0).GetComponent<ShopWin>().setType(type);
            }
            else{
                Analitycs.senEvent("Coins_restored_geted", string.Empty, string.Empty);
                Saves.setCoinsGetTime();
                WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0).
                    GetComponent<GetCoins>().setCoinsCount(ConfigManager.getCoinsCountForTimer());
                StartCoroutine(active());
            }
        }
    }

    /// <summary>
    /// Runs _callback only when online PVP is ready. With a connection that is not OK, it shows the
    /// internet-problem window. With no connection, it connects first and, on success, opens
    /// battlefield setup and name choice, running the callback once setup is saved. When connected
    /// but the name is unchanged, it opens name choice, plus battlefield setup if no ships are
    /// placed.
    /// </summary>
    void firstTryPVP(btnCalback _callback){
        if(ServerConnectManager.instance.isConnectionOk == false){
            if(ServerConnectManager.instance.isConnected){
                ShowInternetProblemWin();
            }
            else{
                Loader loader = WinManager.showLoader();
                ServerConnectManager.instance.connectToGameSparks(delegate (bool _ok){
                    loader.hideSelf();
                    if(_ok && ServerConnectManager.instance.isConnectionOk){
                        MyBaatlefieldWin win = WinManager.instance.PushWin(WinType.WinTypeMyBattlefield, 0).GetComponent<MyBaatlefieldWin>();
                        win.setSaveCompletedDel(new SaveCompleted(delegate () {
                            _callback();
                        }));
                        WinManager.instance.PushWin("Prefabs/Popups/ChoiseName", eTranslation.TranslationTop, 0);
                    }
                    else{
                        ShowInternetProblemWin();
                    }
                });
            }
        }
        else{
            if(Saves.instance.getPlayerNameChanged() == false){
                if(Saves.instance.getPvpShipsDisposal().Count == 0){
                    MyBaatlefieldWin win = WinManager.instance.PushWin(WinType.WinTypeMyBattlefield, 0).GetComponent<MyBaatlefieldWin>();
                    win.setSaveCompletedDel(new SaveCompleted(delegate () {
                        _callback();
                    }));
                }
                WinManager.instance.PushWin("Prefabs/Popups/ChoiseName", eTranslation.TranslationTop, 0);
            }
            else{
                _callback();
            }
        }
    }

    /// <summary>
    /// With no connection, the connect popup's button runs firstTryPVP and then retries this
    /// handler. With a connection that is not OK, it shows the internet-problem window. Otherwise
    /// it hides the rating badge, logs the tap and opens the rating window.
    /// </summary>
    public void RaitingBtnClicked(){
        SoundManager.instanse.clickSound();
        if(ServerConnectManager.instance.isConnected == false){
            GameObject winGo = WinManager.instance.PushWin("Prefabs/Popups/CreateConnectWin", eTranslation.TranslationBottom, 0);

            CreateConnectWin connectWin = winGo.GetComponent<CreateConnectWin>();
            connectWin.setBtnDelegate(delegate () {
                firstTryPVP(delegate () {
                    RaitingBtnClicked();
                });
            });
        }
        else if(ServerConnectManager.instance.isConnectionOk == false){
            ShowInternetProblemWin();
        }
        else{
            Saves.hideRaitingBage();
            Analitycs.senEvent("Raiting_taped", string.Empty, string.Empty);

            WinManager.instance.PushWin(WinType.WinTypeRaiting, 0);
        }
    }

    /// <summary>
    /// With no connection, the connect popup's button runs ChallengeBtnClicked; otherwise the
    /// battlefield window opens directly.
    /// </summary>
    public void StarBtnClicked(){
        SoundManager.instanse.clickSound();
        if(ServerConnectManager.instance.isConnected == false){
            CreateConnectWin connectWin = WinManager.instance.PushWin("Prefabs/Popups/CreateConnectWin", eTranslation.TranslationBottom, 0).
                GetComponent<CreateConnectWin>();
            connectWin.setBtnDelegate(delegate () {
                ChallengeBtnClicked();
            });
        }
        else{
            WinManager.instance.PushWin(WinType.WinTypeMyBattlefield, 0);
        }
    }

    public void ChallengeBtnClicked(){
        SoundManager.instanse.clickSound();

        firstTryPVP(delegate () {
            PVPController.RandomClicked();
        });
        // The badge is hidden right away, whether or not the PVP callback ever runs.
        Saves.hideChallengeBage();
    }

    public void InviteFriendsBtnClicked(){
        SoundManager.instanse.clickSound();
        Saves.hideInviteFriendsBage();
        WinManager.instance.PushWin("Prefabs/Popups/InvitePopup", eTranslation.TranslationBottom, 0);
        SoundManager.instanse.clickSound();
    }

    public void ChallengesBtnClicked(){
        SoundManager.instanse.clickSound();
            
        // Tutorial state 13 opens the inventory on the bomb type.
        if(Saves.instance.getTutorialState() == 13){
            WinManager.instance.PushWin(WinType.WinTypeInventory, 0).GetComponent<InventoryWin>().setType("bomb");
        }
        else{
            WinManager.instance.PushWin(WinType.WinTypeInventory, 0);
        }
    }

    public void WheelBtnClicked(){
        SoundManager.instanse.clickSound();
        // Opens the wheel window; the extra true argument is passed on to WinManager.PushWin.
        WinManager.instance.PushWin(WinType.WinTypeWheelType, 0, true);
    }
}
