/*
 * Shows one numbered tutorial step as an overlay window on top of the screen it explains, pointing
 * at a control in that screen. The static ShowTutorialState loads the tutorial sprites once, sends
 * an analytics event, closes the step on screen, pushes the tutorial window through WinManager and
 * then calls setTutorialState. setTutorialState reads positions from a component on the source
 * window to place the locker, arrow, hand and text panel. The static currentTutorial holds the
 * step on screen for later calls and for CloseActiveTutorial. tap hides the step and, for steps 2,
 * 3, 4 and 16, opens the next one; the panel scales in and out through the overridden translation
 * methods.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Tutorial : Window
{
    /// <summary>
    /// Moved onto the control each step points at; steps 4, 5, 7, 20, 21 and 23 hide it and only
    /// step 22 turns it back on.
    /// </summary>
    public Image locker;
    /// <summary>
    /// Text panel with label and avatar; its scale is driven by the appear and disappear animation,
    /// and steps 12 and 17 hide it.
    /// </summary>
    public Image win;
    public Text mainLabel;
    public RectTransform arrowContainer;
    /// <summary>
    /// Shown by setTapOn only in steps 2, 3, 20, 23 and 31 to 37.
    /// </summary>
    public Button tapBtn;
    /// <summary>
    /// Moved each frame by Update from handStartPos to handStopPos in steps 4, 7 and 21.
    /// </summary>
    public Image hand;
    public Image bombPosition;
    public Image persBack;
    public Image avatar;
    /// <summary>
    /// The four border arrows are hidden at the start of every setTutorialState and no case here
    /// shows them.
    /// </summary>
    public Image bombBorderArrowTopHor;
    public Image bombBorderArrowBottomHor;
    public Image bombBorderArrowTopVer;
    public Image bombBorderArrowBottomVer;

    /// <summary>
    /// Seconds into the current 2-second hand sweep; reset to 0 when it passes 2.
    /// </summary>
    private float animT = 0;
    private Vector3 handStartPos = new Vector3();
    private Vector3 handStopPos = new Vector3();

    GameObject sourceWin;
    
    /// <summary>
    /// Current step number; selects the layout, whether the hand animates, and which step tap opens
    /// next.
    /// </summary>
    int state;
    /// <summary>
    /// Shared by all instances; null when no step opened through ShowTutorialState is on screen.
    /// </summary>
    static Tutorial currentTutorial;

    float yPos;

    public Tutorial()
    {

    }
    /// <summary>
    /// Cache of the sprites under Textures/tutorial keyed by sprite name, filled on the first
    /// ShowTutorialState call.
    /// </summary>
    static Dictionary<string, Sprite> sprites = null;

    public override IEnumerator Initialize()
    {
        // Base initialization runs to completion before the window is marked as not full screen.
        yield return StartCoroutine(base.Initialize());
        isFullScreen = false;
    }

    public static bool isCurrentTutorialStepShowed()
    {
        // True from ShowTutorialState until CloseActiveTutorial clears the static reference.
        return currentTutorial != null;
    }

    public static void ShowTutorialState(int state, GameObject _sourceWin = null)
    {
        // Loaded once per run; a name that appears twice is logged and the later sprite replaces
        // the earlier one.
        if (sprites == null )
        {
            sprites = new Dictionary<string, Sprite>();
            Sprite[] _sprites = Resources.LoadAll<Sprite>("Textures/tutorial");
            for (int i = 0; i < _sprites.Length; ++i)
            {
                if (sprites.ContainsKey(_sprites[i].name))
                {
                    Debug.Log(_sprites[i].name);
                }
                sprites[_sprites[i].name] = _sprites[i];
            }
        }
        // The step is sent as "step" plus its number, so state 7 sends "step7".
        Analitycs.senEvent("TutorialShowState", "step", "step" + state.ToString());

        // Runs before the new step is saved, so its completion checks see the previous step:
        // showing step 21 after step 20 sends TutorialComplitedOffline, then saves 21.
        CloseActiveTutorial();
        Window win = WinManager.instance.GetWin(WinType.WinTypeTutorial);
        // The window is pushed before setTutorialState, so the layout is applied to the instance
        // that is on screen.
        WinManager.instance.PushWin(win.gameObject, eTranslation.TranslationCustom, 0f, true, false);
        Tutorial tut = win.GetComponent<Tutorial>();
        tut.setTutorialState(state, _sourceWin);
        currentTutorial = tut;
        // Steps 30 and above are not saved, so they leave the stored progress and the completion
        // checks in CloseActiveTutorial untouched.
        if (state < 30)
        {
            Saves.instance.setTutorialState(state);
        }
    }

    public static void CloseActiveTutorial()
    {
        if (currentTutorial != null)
        {
            // The custom translation runs the scale-down animation, and endTranslation then
            // removes the window.
            currentTutorial.hideSelf(eTranslation.TranslationCustom);
        }
        // Cleared even when nothing was open, so isCurrentTutorialStepShowed returns false
        // afterwards.
        currentTutorial = null;

        // Reads the last saved step; 20 and 23 are the steps that count as offline and online
        // completion.
        if (Saves.instance.getTutorialState() == 20)
        {
            Analitycs.senEvent("TutorialComplitedOffline", string.Empty, string.Empty);
            Resources.UnloadUnusedAssets();
        }
        if (Saves.instance.getTutorialState() == 23)
        {
            Analitycs.senEvent("TutorialComplitedOnline", string.Empty, string.Empty);
            Resources.UnloadUnusedAssets();
        }
    }

    void setTapOn(bool on = true)
    {
        tapBtn.gameObject.SetActive(on);
    }

    public override void Update()
    {
        base.Update();

        // Only the three hand steps animate; elsewhere animT keeps its last value until one of
        // them runs.
        if (state == 4 || state == 7 || state == 21)
        {
            animT += Time.deltaTime;
            float t = 2f;
            // With t at 2, animT 1 puts the hand halfway; once animT passes 2 it resets to 0 and
            // the hand jumps back to the start.
            if (animT > t)
            {
                animT = 0;
            }
            hand.transform.position = Vector3.Lerp(handStartPos, handStopPos, animT / t);
        }


    }

    public void setTutorialState(int _state, GameObject _sourceWin = null)
    {
        // sourceWin must carry the component its step reads: GameWin for 2 to 7, ResultWin for 8,
        // ShopWin for 10 and 12, GetItem for 11 and 16, InventoryWin for 14 and 17, Evolution for
        // 15, MyBaatlefieldWin for 21 and 22.
        state = _state;
        sourceWin = _sourceWin;
        // Default text; steps 2, 3 and 7 replace it with the same string formatted with a game
        // value.
        mainLabel.text = Localization.localize("str_tutorial_text_" + state.ToString());
        // Resets the optional overlays so each case turns on only what it needs; locker visibility
        // and size, arrow rotation and panel visibility are not reset here and carry over unless a
        // case sets them.
        bombPosition.gameObject.SetActive(false);
        hand.gameObject.SetActive(false);
        bombBorderArrowTopHor.gameObject.SetActive(false);
        bombBorderArrowBottomHor.gameObject.SetActive(false);
        bombBorderArrowTopVer.gameObject.SetActive(false);
        bombBorderArrowBottomVer.gameObject.SetActive(false);

        switch (state)
        {
            case 1:
                {
                    setTapOn(false);
                    // Steps 1, 9 and 13 read positions from the Map component of the bottom window
                    // instead of sourceWin.
                    Map map = WinManager.instance.getBottomWin().GetComponent<Map>();
                    locker.transform.position = map.getLevelPos(1);
                    arrowContainer.anchoredPosition = new Vector2(0f, 40f);
                    arrowContainer.gameObject.SetActive(true);
                    // Every case that places the panel uses x 52 and varies only y.
                    win.rectTransform.anchoredPosition = new Vector2(52f, 0f);
                    avatar.sprite = sprites["tutorialPersIcon1"];
                }
                break;
            case 2:
                {
                    setTapOn(true);
                    GameWin gameWin = sourceWin.GetComponent<GameWin>();
                    // Fills the localized text with the ship's HP.
                    mainLabel.text = string.Format(Localization.localize("str_tutorial_text_" + state.ToString()), gameWin.getShipHP());
                    // Vertical panel position follows the game field border offset.
                    win.rectTransform.anchoredPosition = new Vector2(52f, gameWin.getFieldBorderDisplasment());
                    arrowContainer.anchoredPosition = new Vector2(-60, -60);
                    arrowContainer.gameObject.SetActive(true);
                    Quaternion q = new Quaternion();
                    // Rotates the arrow 135 degrees around z to point diagonally at the ship slot.
                    q.eulerAngles = new Vector3(0, 0, 135);
                    arrowContainer.transform.localRotation = q;
                    // This position is applied as an anchored position, while most other steps set
                    // the locker's world position.
                    locker.rectTransform.anchoredPosition = gameWin.getShipPlacePositionGlobal();
                    avatar.sprite = sprites["tutorialPersIcon2"];
                }
                break;
            case 3:
                {
                    setTapOn(true);
                    GameWin gameWin = sourceWin.GetComponent<GameWin>();
                    mainLabel.text = string.Format(Localization.localize("str_tutorial_text_" + state.ToString()), gameWin.getBombDamage());
                    win.rectTransform.anchoredPosition = new Vector2(52f, gameWin.getFieldBorderDisplasment());
                    arrowContainer.anchoredPosition = new Vector2(-60, -10);
                    arrowContainer.gameObject.SetActive(true);// add arrow
                    Quaternion q = new Quaternion();
                    q.eulerAngles = new Vector3(0, 0, 45);
                    arrowContainer.transform.localRotation = q;
                    locker.transform.position = gameWin.getFirstBombSlotPosition();
                    avatar.sprite = sprites["tutorialPersIcon3"];

                }
                break;
            case 4:
                {
                    setTapOn(false);
                    locker.gameObject.SetActive(false);
                    GameWin gameWin = sourceWin.GetComponent<GameWin>();
                    win.rectTransform.anchoredPosition = new Vector2(52f, gameWin.getFieldBorderDisplasment());
                    // bombPosition must be placed before handStopPos is read, so the hand ends on
                    // its new world position.
                    bombPosition.gameObject.SetActive(true);
                    hand.gameObject.SetActive(true);
                    Quaternion q = new Quaternion();
                    q.eulerAngles = new Vector3(0, 0, 45);
                    hand.transform.localRotation = q;
                    bombPosition.rectTransform.anchoredPosition = gameWin.getBombPlacePositionGlobal();
                    handStartPos = gameWin.getFirstBombSlotPosition();
                    handStopPos = bombPosition.transform.position;
                    // Fetched through WinManager with a fallback sprite name rather than from the
                    // local cache.
                    avatar.sprite = WinManager.instance.getSprite("tutorialPersIcon4", "nullImg");
                }
                break;
            case 5:
                {
                    setTapOn(false);
                    locker.gameObject.SetActive(false);
                    GameWin gameWin = sourceWin.GetComponent<GameWin>();
                    win.rectTransform.anchoredPosition = new Vector2(52f, gameWin.getFieldBorderDisplasment());
                    bombPosition.gameObject.SetActive(true);
                    bombPosition.rectTransform.anchoredPosition = gameWin.getBombPlacePositionGlobal();
                    avatar.sprite = WinManager.instance.getSprite("tutorialPersIcon4", "nullImg");
                }
                break;
            case 6:
                {
                    setTapOn(false);
                    GameWin gameWin = sourceWin.GetComponent<GameWin>();
                    win.rectTransform.anchoredPosition = new Vector2(52f, gameWin.getFieldBorderDisplasment());
                    // Points at the game window's ready button.
                    locker.transform.position = gameWin.getReadyBtnPosition();
                    arrowContainer.anchoredPosition = new Vector2(0f, 40f);
                    avatar.sprite = sprites["tutorialPersIcon2"];
                }
                break;
            case 7:
                {
                    setTapOn(false);
                    locker.gameObject.SetActive(false);
                    GameWin gameWin = sourceWin.GetComponent<GameWin>();
                    mainLabel.text = string.Format(Localization.localize("str_tutorial_text_" + state.ToString()), gameWin.getLastDamageValue());
                    win.rectTransform.anchoredPosition = new Vector2(52f, gameWin.getFieldBorderDisplasment());
                    bombPosition.gameObject.SetActive(true);
                    hand.gameObject.SetActive(true);
                    Quaternion q = new Quaternion();
                    q.eulerAngles = new Vector3(0, 0, 45);
                    hand.transform.localRotation = q;
                    bombPosition.rectTransform.anchoredPosition = gameWin.getBombPlacePositionGlobal();
                    handStartPos = gameWin.getFirstBombSlotPosition();
                    handStopPos = bombPosition.transform.position;
                    avatar.sprite = sprites["tutorialPersIcon7"];
                }
                break;
            case 8:
                {
                    setTapOn(false);
                    // Panel sits a quarter of the window height above the centre, clear of the
                    // button below.
                    win.rectTransform.anchoredPosition = new Vector2(52f, WinManager.instance.winSize.y / 4f);
                    locker.transform.position = sourceWin.GetComponent<ResultWin>().getOkBtnPosition();
                    arrowContainer.anchoredPosition = new Vector2(0f, 50f);
                    // Locker is enlarged to 250 by 140 for the OK button steps 8, 11, 15 and 16.
                    locker.rectTransform.sizeDelta = new Vector2(250f, 140f);
                    avatar.sprite = sprites["tutorialPersIcon8"];
                }
                break;
            case 9:
                {
                    setTapOn(false);
                    Map map = WinManager.instance.getBottomWin().GetComponent<Map>();
                    locker.transform.position = map.getShopBtnPos();
                    arrowContainer.anchoredPosition = new Vector2(0f, 40f);
                    avatar.sprite = sprites["tutorialPersIcon3"];
                }
                break;
            case 10:
                {
                    setTapOn(false);
                    locker.transform.position = sourceWin.GetComponent<ShopWin>().getSecondtemPosition();
                    // Panel sits a fifth of the window height below the centre.
                    win.rectTransform.anchoredPosition = new Vector2(52f, -WinManager.instance.winSize.y / 5f);
                    arrowContainer.anchoredPosition = new Vector2(0f, 50f);
                    avatar.sprite = sprites["tutorialPersIcon3"];
                }
                break;
            case 11:
                {
                    setTapOn(false);
                    win.rectTransform.anchoredPosition = new Vector2(52f, WinManager.instance.winSize.y / 4f);
                    locker.transform.position = sourceWin.GetComponent<GetItem>().getOkBtnPosition();
                    arrowContainer.anchoredPosition = new Vector2(0f, 50f);
                    locker.rectTransform.sizeDelta = new Vector2(250f, 140f);
                    avatar.sprite = WinManager.instance.getSprite("tutorialPersIcon4", "nullImg");
                }
                break;
            case 12:
                {
                    setTapOn(false);
                    Quaternion q = new Quaternion();
                    q.eulerAngles = new Vector3(0, 0, -135);
                    arrowContainer.transform.localRotation = q;
                    // Only the locker and arrow remain; the text panel is hidden.
                    win.gameObject.SetActive(false);
                    locker.transform.position = sourceWin.GetComponent<ShopWin>().getBackBtnPosition();
                    // Shifts the locker 55 units right and down, so an anchored position of (100,
                    // 200) becomes (155, 145).
                    locker.rectTransform.anchoredPosition = new Vector2(locker.rectTransform.anchoredPosition.x + 55, locker.rectTransform.anchoredPosition.y - 55);
                }
                break;
            case 13:
                {
                    setTapOn(false);
                    Map map = WinManager.instance.getBottomWin().GetComponent<Map>();
                    locker.transform.position = map.getInventoryBtnPos();
                    arrowContainer.anchoredPosition = new Vector2(0f, 40f);
                    avatar.sprite = sprites["tutorialPersIcon1"];
                }
                break;
            case 14:
                {
                    setTapOn(false);
                    locker.transform.position = sourceWin.GetComponent<InventoryWin>().getFirstMonstrPosition();
                    win.rectTransform.anchoredPosition = new Vector2(52f, -WinManager.instance.winSize.y / 5f);
                    arrowContainer.anchoredPosition = new Vector2(0f, 50f);
                    avatar.sprite = sprites["tutorialPersIcon7"];
                }
                break;
            case 15:
                {
                    setTapOn(false);
                    win.rectTransform.anchoredPosition = new Vector2(52f, WinManager.instance.winSize.y / 4f);
                    locker.transform.position = sourceWin.GetComponent<Evolution>().getOkBtnPosition();
                    arrowContainer.anchoredPosition = new Vector2(0f, 50f);
                    locker.rectTransform.sizeDelta = new Vector2(250f, 140f);
                    avatar.sprite = sprites["tutorialPersIcon3"];
                }
                break;
            case 16:
                {
                    setTapOn(false);
                    win.rectTransform.anchoredPosition = new Vector2(52f, WinManager.instance.winSize.y / 4f);
                    locker.transform.position = sourceWin.GetComponent<GetItem>().getOkBtnPosition();
                    arrowContainer.anchoredPosition = new Vector2(0f, 50f);
                    locker.rectTransform.sizeDelta = new Vector2(250f, 140f);
                    avatar.sprite = WinManager.instance.getSprite("tutorialPersIcon4", "nullImg");
                }
                break;
            case 17:
                {
                    setTapOn(false);
                    Quaternion q = new Quaternion();
                    q.eulerAngles = new Vector3(0, 0, -135);
                    arrowContainer.transform.localRotation = q;
                    win.gameObject.SetActive(false);
                    locker.transform.position = sourceWin.GetComponent<InventoryWin>().getBackBtnPosition();
                    locker.rectTransform.anchoredPosition = new Vector2(locker.rectTransform.anchoredPosition.x + 55, locker.rectTransform.anchoredPosition.y - 55);
                }
                break;
            case 20:
                {
                    setTapOn(true);
                    win.rectTransform.anchoredPosition = new Vector2(52f, -WinManager.instance.winSize.y / 4f);
                    locker.gameObject.SetActive(false);
                    avatar.sprite = WinManager.instance.getSprite("tutorialPersIcon4", "nullImg");
                }
                break;
            case 21:
                {
                    setTapOn(false);
                    win.rectTransform.anchoredPosition = new Vector2(52f, WinManager.instance.winSize.y / 6f);
                    locker.gameObject.SetActive(false);
                    hand.gameObject.SetActive(true);
                    Quaternion q = new Quaternion();
                    q.eulerAngles = new Vector3(0, 0, -135);
                    hand.transform.localRotation = q;
                    avatar.sprite = sprites["tutorialPersIcon21"];
                    // Hand sweeps from the first ship slot to the centre of the bottom field.
                    handStopPos = sourceWin.GetComponent<MyBaatlefieldWin>().getBottomFieldCentrPosition();
                    handStartPos = sourceWin.GetComponent<MyBaatlefieldWin>().getFirstShipSlotPosition();
                }
                break;
            case 22:
                {
                    setTapOn(false);
                    // Turned back on because steps 20 and 21 hid it.
                    locker.gameObject.SetActive(true);
                    win.rectTransform.anchoredPosition = new Vector2(52f, WinManager.instance.winSize.y / 6f);
                    locker.transform.position = sourceWin.GetComponent<MyBaatlefieldWin>().getReadyBtnPosition();
                    arrowContainer.anchoredPosition = new Vector2(0f, 40f);
                    avatar.sprite = sprites["tutorialPersIcon3"];
                }
                break;
            case 23:
                {
                    setTapOn(true);
                    win.rectTransform.anchoredPosition = new Vector2(52f, 0f);
                    locker.gameObject.SetActive(false);
                    avatar.sprite = WinManager.instance.getSprite("tutorialPersIcon4", "nullImg");
                }
                break;
            // Text-only steps dismissed by tap; ShowTutorialState does not save them.
            case 31:
            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
            case 37:
                {
                    setTapOn(true);
                    arrowContainer.gameObject.SetActive(false);
                }
                break;

        }
    }

    public void tap()
    {
        // Taps during the appear or disappear animation are ignored, so one step cannot be
        // advanced twice.
        if (windowFSM.GetState() != Window.eWinState.WinStateWork)
        {
            return;
        }

        // Every tap hides this step; steps without a case below simply close.
        hideSelf(eTranslation.TranslationCustom);
        switch (state)
        {
            case 2:
                ShowTutorialState(3, sourceWin);
                break;            
            case 3:
                ShowTutorialState(4, sourceWin);
                break;
            case 4:
                ShowTutorialState(5, sourceWin);
                break;
            case 16:
                ShowTutorialState(17, sourceWin);
                break;
            default:
                break;
        }

    }

    public override void winAdded()
    {
        base.winAdded();
        // Panel starts at zero scale so the appear animation grows it from nothing.
        win.transform.localScale = new Vector3(0f, 0f, 0f);
    }


    protected override void startAnimateTranslation()
    {
        // Restarts the timer for both appearing and disappearing.
        apearDeltaTime = 0f;
    }

    protected override void animateTranslation()
    {
        apearDeltaTime += Time.deltaTime;
        // Clamped so the last frame reaches scale exactly 1 when appearing or 0 when disappearing.
        if (apearDeltaTime >= apearTime)
        {
            apearDeltaTime = apearTime;
            endTranslation();
        }

        // With apearTime 0.5 and 0.1 elapsed, appearing gives scale 0.2 and disappearing gives
        // 0.8.
        float val = isAppearAnim ? 1f - (apearTime - apearDeltaTime) / apearTime : (apearTime - apearDeltaTime) / apearTime;
        win.transform.localScale = new Vector3(val, val, val);
    }

    protected override void endTranslation()
    {
        // After the scale-down the window removes itself from WinManager instead of finishing
        // through the base class.
        if (isAppearAnim == false)
        {
            WinManager.instance.RemoveWin(this);
        }
        else
        {
            base.endTranslation();
        }
    }

}
