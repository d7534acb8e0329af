/*
 * Result popup for a won level: it counts coins and experience up star by star, lets the player
 * double coins by watching a video, and on close flies the reward panels to the map's counters.
 * setSessionInfo must run before Update's star steps, which divide the session's deltas by its
 * star count. Update drives two clocks: animationTime triggers star reveals, and each reveal
 * resets valueAnimationT to start a number count-up. The hide animation in animateTranslation ends
 * in endTranslation, which also advances the tutorial and reactivates the bottom window.
 */
using UnityEngine;
using System.Timers;
using UnityEngine.UI;

public class ResultWin : Popup
{

	public Text title;

    public Text coinsValueLabel;
    public Text expValueLabel;
    public Text watchVideoLabel;
    public Text okLabel;

    public Image star1Img;
    public Image star2Img;
    public Image star3Img;

    public Button watchVideoBtn;
    public Gradient watchVideoGrad;

    /// <summary>
    /// Range of the current coin count-up; each later star step moves the old end to the start and
    /// sets a new end.
    /// </summary>
    private int startCoins;
    private int endCoins;

    private int startExp;
    private int endExp;

    public Image coinsBack;
    public Image expBack;

    /// <summary>
    /// World positions captured in Start: the panels' own positions, and the map's coin and
    /// experience counters they fly to when hiding.
    /// </summary>
    private Vector3 startCoinsPos;
    private Vector3 startExpPos;

    private Vector3 endCoinsPos;
    private Vector3 endExpPos;

	GameManager.SessionInfo si;

    float animationTime;
    bool isDouble;

    /// <summary>
    /// Starts at float.MaxValue so no count-up runs until the first star resets it to 0; adding
    /// deltaTime leaves it at that value.
    /// </summary>
    float valueAnimationT = float.MaxValue;

    public override void Start () {
		base.Start ();
        SoundManager.instanse.stopBackSound();
        SoundManager.instanse.winSound();
		title.text = Localization.localize ("str_map_win_brilliant");
        // The button label shows the remaining video count in brackets. At zero the button is
        // disabled and greyed with a flat gradient.
        watchVideoLabel.text = Localization.localize("str_doubl_cons") + "(" + Saves.instance.getWatchVideoCount()+ ")";
        if (Saves.instance.getWatchVideoCount() == 0)
        {
            watchVideoBtn.interactable = false;
            watchVideoGrad.StartColor = new Color32(78, 142, 154, 255);
            watchVideoGrad.EndColor = new Color32(78, 142, 154, 255);
            watchVideoGrad.ApplyProperties();
        }

        startCoins = 0;
        startExp = 0;

        coinsValueLabel.text = "0";
        expValueLabel.text = "0";

        startCoinsPos = coinsBack.transform.position;
        startExpPos = expBack.transform.position;

        Map map = null;
        // The Map is taken from the window below this popup, or from the current window when there
        // is none below.
        Window win = WinManager.instance.getBottomWin();
        if (win == null)
        {
            map = WinManager.instance.getCurrentWindow().GetComponent<Map>();
        } else
        {
            map = win.GetComponent<Map>();
        }
        endCoinsPos = map.getCoinsPosition();
        endExpPos = map.getExpPosition();        

        star1Img.gameObject.SetActive(false);
        star2Img.gameObject.SetActive(false);
        star3Img.gameObject.SetActive(false);
    }

    protected override void endTranslation()
    {
        base.endTranslation();
        // At tutorial state 7, the next tutorial step is shown 0.1 s later through Invoke. After a
        // hide, the window underneath is reactivated.
        if (Saves.instance.getTutorialState() == 7)
            Invoke("tutorialStepHack1", 0.1f);
        if(!isAppearAnim)
            WinManager.instance.ActiveBottom();
    }

    public void tutorialStepHack1()
    {
        Tutorial.ShowTutorialState(8, gameObject);
    }

    public Vector3 getOkBtnPosition()
    {
        return okLabel.transform.position;
    }

    /// <summary>
    /// Seeds the first-star targets; for example, 90 coins over 3 stars gives 30.
    /// </summary>
    public void setSessionInfo(GameManager.SessionInfo _si)
    {
		si = _si;
        

		endCoins = si.coinsDelta / si.starCount;
		endExp = si.experiensDelta / si.starCount;
    }

    public override void Update()
    {
        base.Update();

        float prevAnimationTime = animationTime;
        float prevValueAnimationT = valueAnimationT;

        animationTime += Time.deltaTime;
        valueAnimationT += Time.deltaTime;

        float valueAnimationStartTime = 0.2f;
        float valueAnimationTime = 0.8f;
        
        // The count-up starts 0.2 s after a reset and lasts 0.8 s. The prev check lets exactly one
        // frame past the end write the final value, after which the branch stops. Experience stops
        // counting once coins are doubled.
        if (valueAnimationT > valueAnimationStartTime && prevValueAnimationT <= valueAnimationTime + valueAnimationStartTime)
        {
            if (valueAnimationT >= valueAnimationTime + valueAnimationStartTime)
            {
                coinsValueLabel.text = "x" + endCoins.ToString();
                if (!isDouble)
                    expValueLabel.text = endExp.ToString();
            }
            else
            {
                coinsValueLabel.text = "x" + ((int)Mathf.Lerp(startCoins, endCoins, (valueAnimationT - valueAnimationStartTime) / valueAnimationTime)).ToString();
                if (!isDouble)
                    expValueLabel.text = ((int)Mathf.Lerp(startExp, endExp, (valueAnimationT - valueAnimationStartTime) / valueAnimationTime)).ToString();
            }
        }


        if (!isDouble)
        {
            // Each threshold fires once, on the frame animationTime crosses it. Star 1 at 1 s
            // counts from 0 to one share, star 2 at 2 s to two shares, and star 3 at 3 s to the
            // full delta. For 90 coins and 3 stars that is 0 to 30, 30 to 60 and 60 to 90; with 2
            // stars it is 0 to 45, then 45 to 90.
            if (animationTime > 1.0f && prevAnimationTime <= 1.0f)
            {
                star1Img.gameObject.SetActive(true);

                TextElem.CreateTextElem(star1Img.gameObject, Localization.localize("str_star1_win"), TextElemApearType.MoveUp).setColor(new Color(1.0f, 1.0f, 1.0f)).setFontSize(56).setAnimTime(1.5f);
                valueAnimationT = 0;
                endCoins = si.coinsDelta / si.starCount;
                endExp = si.experiensDelta / si.starCount;
            }
            if (animationTime > 2.0f && prevAnimationTime <= 2.0f && si.starCount >= 2)
            {
                star2Img.gameObject.SetActive(true);

                TextElem.CreateTextElem(star2Img.gameObject, Localization.localize("str_star2_no_miss"), TextElemApearType.MoveUp).setColor(new Color(1.0f, 1.0f, 1.0f)).setFontSize(56).setAnimTime(1.5f);
                valueAnimationT = 0;
                startCoins = endCoins;
                startExp = endExp;
                endCoins = si.coinsDelta * 2 / si.starCount;
                endExp = si.experiensDelta * 2 / si.starCount;
            }
            if (animationTime > 3.0f && prevAnimationTime <= 3.0f && si.starCount == 3)
            {
                star3Img.gameObject.SetActive(true);

                TextElem.CreateTextElem(star3Img.gameObject, Localization.localize("str_star3_not_use_all_steps"), TextElemApearType.MoveUp).setColor(new Color(1.0f, 1.0f, 1.0f)).setFontSize(56).setAnimTime(1.5f);
                valueAnimationT = 0;
                startCoins = endCoins;
                startExp = endExp;
                endCoins = si.coinsDelta;
                endExp = si.experiensDelta;
            }
        } else
        {
            // Doubled coins count from startCoins to endCoins between 0.3 s and 1.3 s. Pinning
            // animationTime at 1.3 keeps this branch writing the final value every frame.
            if (animationTime > 0.3f && prevAnimationTime <= 1.3f)
            {
                if (animationTime >= 1.3f)
                {
                    animationTime = 1.3f;
                    coinsValueLabel.text = "x" + endCoins.ToString();
                } else
                {
                    coinsValueLabel.text = "x" + ((int)Mathf.Lerp(startCoins, endCoins, animationTime - 0.3f)).ToString();
                }
            }
        }
    }

    public void OkClicked()
    {
        hideSelf(eTranslation.TranslationBottom);
        // The rate popup is pushed only when online, on odd levels above 2 (3, 5, 7 and so on),
        // and while the rate button has not been clicked.
        if (ServerConnectManager.instance.isInternetAvailible && (si.levelNumber + 1) % 2 == 0 && si.levelNumber > 2 && !Saves.instance.getRateMeClicked())
        WinManager.instance.PushWin("Prefabs/Popups/RaitMePopup", eTranslation.TranslationBottom, 0f, true, false);
    }

    /// <summary>
    /// Appearing uses the base animation, and hiding runs in two phases. For the first 3*apearTime
    /// the panels move linearly to the map counters while shrinking from scale 1 to 0.4. In the
    /// next apearTime they are hidden, the shadow fades from alpha 0.2 to 0 and the popup slides
    /// down by its width. With apearTime 0.5 the flight takes 1.5 s and the slide ends at 2 s.
    /// </summary>
    protected override void animateTranslation()
    {
        if (isAppearAnim)
        {
            base.animateTranslation();
        }
        else
        {
            apearDeltaTime += Time.deltaTime;

            if (apearDeltaTime <= apearTime * 3f)
            {
                // Equals apearDeltaTime / (3*apearTime), rising from 0 to 1 across the flight
                // phase.
                float t = 1f - (apearTime * 3f - apearDeltaTime) / (apearTime * 3f);

                coinsBack.transform.position = Vector3.Lerp(startCoinsPos, endCoinsPos, t);
                expBack.transform.position = Vector3.Lerp(startExpPos, endExpPos, t);

                float scale = Mathf.Lerp(1, 0.4f, t);

                coinsBack.transform.localScale = new Vector3(scale, scale, scale);
                expBack.transform.localScale = new Vector3(scale, scale, scale);
            }
            else
            if (apearDeltaTime <= apearTime * 4f)
            {
                coinsBack.gameObject.SetActive(false);
                expBack.gameObject.SetActive(false);

                // Equals (apearDeltaTime - 3*apearTime) / apearTime, rising from 0 to 1 across the
                // slide phase.
                float t = 1f - (apearTime - (apearDeltaTime - apearTime * 3f)) / apearTime;
                if (shadow)
                    shadow.color = new Color(0f, 0f, 0f, (1f - t) * 0.2f);
                Vector2 p = image.rectTransform.anchoredPosition;
                p.y = -image.rectTransform.rect.width * t;
                image.rectTransform.anchoredPosition = p;
            }
            else
            {
                apearDeltaTime = apearTime;
                endTranslation();
            }
        }
    }

    /// <summary>
    /// Shows a rewarded video; if ShowVideo returns false the loader is shown, and the callback
    /// hides it. A finished or shown video adds the session's coins again and shows each earned
    /// star and the full experience. It also restarts animationTime in double mode to count coins
    /// from coinsDelta to twice that, spends one video and disables the button. Any other status
    /// except Skipped shows the no-ads popup.
    /// </summary>
    public void WatchVideo()
    {

        SoundManager.instanse.clickSound();
        Analitycs.senEvent("double_coins_video_tap", string.Empty, string.Empty);
        bool showedViedo = AdsManager.ShowVideo((AdsStatus s) =>
        {
            WinManager.hideLoader();
            if (s == AdsStatus.Finished || s == AdsStatus.ShowedVideo)
            {


                Saves.instance.addCoins(si.coinsDelta);
                startCoins = si.coinsDelta;
                endCoins = si.coinsDelta * 2;
                star1Img.gameObject.SetActive(true);
                star2Img.gameObject.SetActive(si.starCount >= 2);
                star3Img.gameObject.SetActive(si.starCount == 3);
                expValueLabel.text = si.experiensDelta.ToString();

                // Once isDouble is set, Update no longer writes the experience label, so the full
                // value set above stays shown.
                startExp = endExp;

                isDouble = true;
                animationTime = 0;
                Saves.instance.addWatchVideoCount(-1);
                watchVideoLabel.text = Localization.localize("str_doubl_cons") + "(" + Saves.instance.getWatchVideoCount() + ")";
                watchVideoBtn.interactable = false;
                watchVideoGrad.StartColor = new Color32(78, 142, 154, 255);
                watchVideoGrad.EndColor = new Color32(78, 142, 154, 255);
                watchVideoGrad.ApplyProperties();
                Analitycs.senEvent("double_coins_video_finished", string.Empty, string.Empty); 
            }
            else
            if (s != AdsStatus.Skipped)
            {
                TextPopUp.CreateTextPopup(this, Localization.localize("str_noads_text"),
                         Localization.localize("str_noads_header"));
            }
        });
        if (!showedViedo) {
            WinManager.showLoader ();
        }


    }
}
