/*
 * Shows the result of a battle the player fought and animates its numbers. setChallenge loads the
 * battle, fixes the end values for coins, rating and damage, and zeroes the labels. Update then
 * counts up after a 0.3 second delay, over one second, lighting stars at 50, 75 and 100 percent
 * damage. A finished rewarded video doubles the coin target and replays only the coin count.
 * Closing refreshes any rating window in the queue.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BattleResultSelf : Popup {

    public Text title;
    public Text info;

    public Text raitingValueLabel;
    public Text watchBtnLabel;
    public Text okBtnLabel;
    public Text coinsLabel;
    public Text damageLabel;
    public Text damageValueLabel;

    public Image star1Img;
    public Image star2Img;
    public Image star3Img;

    string challengeId;

    BattleInfo battleInfo;

    public Button watchVideoBtn;
    public Gradient watchVideoGrad;

    /// <summary>
    /// t counts seconds since the animation began and is clamped to 1.3, so the final branch of
    /// Update runs again on each frame.
    /// </summary>
    float t = 0;
    bool isDoubleAnim = false;
    /// <summary>
    /// No code here sets the rating or damage start values, so those always count up from zero;
    /// only the video callback sets startCons.
    /// </summary>
    int startRaiting, endRaiting;
    int startCons, endCons;
    int startDamage, endDamage, currnetDamage;
    
    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());

        title.text = Localization.localize("str_pvp_win");
        info.text = Localization.localize("str_pvp_win_info");
        watchBtnLabel.text = Localization.localize("str_double_coins") + "(" + Saves.instance.getWatchVideoCount() + ")";
        okBtnLabel.text = Localization.localize("str_ok");
        damageLabel.text = Localization.localize("str_pvp_damage_applied");
        star1Img.gameObject.SetActive(false);
        star2Img.gameObject.SetActive(false);
        star3Img.gameObject.SetActive(false);

        yield return null;
    }

    public void setChallenge(string _challengeId)
    {
        challengeId = _challengeId;
        battleInfo = PVPController.instance.getChallengeById(challengeId);

        endCons = battleInfo.coins;
        // Update adds "+" or "-" from isWin, so ratings of 530 and 500 show "+30" on a win.
        endRaiting = battleInfo.player1Raiting - battleInfo.player2Raiting;
        endDamage = battleInfo.sumDamagePercent;

        SoundManager.instanse.winSound();

        raitingValueLabel.text = "+0";
        coinsLabel.text = "x0";
        damageValueLabel.text = "0%";

        if (Saves.instance.getWatchVideoCount() == 0)
        {
            watchVideoBtn.interactable = false;
            watchVideoGrad.StartColor = new Color(78f / 255f, 142f / 255f, 154f / 255f);
            watchVideoGrad.EndColor = new Color(78f / 255f, 142f / 255f, 154f / 255f);
            watchVideoGrad.ApplyProperties();
        }
    }

    public override void Update()
    {
        base.Update();

        float t_old = t;
        t += Time.deltaTime;

        // Lerp receives t - 0.3, a fraction from 0 to 1 across the window. For example, t = 0.8
        // with endCons 40 shows "x20".
        if (t > 0.3f && t_old <= 1.3f)
        {
            if (t >= 1.3f)
            {
                t = 1.3f;
                coinsLabel.text = "x" + endCons;
                if (!isDoubleAnim)
                {
                    raitingValueLabel.text = (battleInfo.isWin ? "+" : "-") + endRaiting;
                    damageValueLabel.text = endDamage + "%";

                    // The thresholds are checked again against endDamage, so a star still appears
                    // when the last frame jumps past one. The third star needs exactly 100.
                    if (endDamage >= 50)
                        star1Img.gameObject.SetActive(true);
                    if (endDamage >= 75)
                        star2Img.gameObject.SetActive(true);
                    if (endDamage == 100)
                        star3Img.gameObject.SetActive(true);
                }
            }
            else
            {
                coinsLabel.text = "x" + (int)Mathf.Lerp(startCons, endCons, t - 0.3f);
                if (!isDoubleAnim)
                {
                    raitingValueLabel.text = (battleInfo.isWin ? "+" : "-") + (int)Mathf.Lerp(startRaiting, endRaiting, t - 0.3f);
                    int oldCurrentDamage = currnetDamage;
                    currnetDamage = (int)Mathf.Lerp(startDamage, endDamage, t - 0.3f);

                    // Each star lights on the frame where the counted damage first crosses its
                    // threshold.
                    if (currnetDamage >= 50 && oldCurrentDamage < 50)
                        star1Img.gameObject.SetActive(true);
                    if (currnetDamage >= 75 && oldCurrentDamage < 75)
                        star2Img.gameObject.SetActive(true);
                    if (currnetDamage == 100 && oldCurrentDamage < 100)
                        star3Img.gameObject.SetActive(true);

                    damageValueLabel.text = currnetDamage + "%";
                }
            }
        }
    }

    public void watchBtnClicked() {
        SoundManager.instanse.clickSound();
        Analitycs.senEvent("pvpResult_video_tap", string.Empty, string.Empty);

        // The callback hides the loader whatever status arrives. The loader is shown below only
        // when ShowVideo returns false.
        bool isAdShow = AdsManager.ShowVideo(delegate (AdsStatus s)
        {
            WinManager.hideLoader();
            if (s == AdsStatus.Finished || s == AdsStatus.ShowedVideo)
            {
                Saves.instance.addWatchVideoCount(-1);

                // isDoubleAnim stops rating and damage being rewritten. Resetting t replays only
                // the coin count, for example from 40 to 80, after the first 40 are added to the
                // save.
                isDoubleAnim = true;
                if (battleInfo.isWin)
                {
                    startCons = endCons;
                    endCons *= 2;
                    Saves.instance.addCoins(startCons);
                    t = 0;

                    watchBtnLabel.text = Localization.localize("str_double_coins") + "(" + Saves.instance.getWatchVideoCount() + ")";
                }

                watchVideoBtn.interactable = false;
                watchVideoGrad.StartColor = new Color(78f / 255f, 142f / 255f, 154f / 255f);
                watchVideoGrad.EndColor = new Color(78f / 255f, 142f / 255f, 154f / 255f);
                watchVideoGrad.ApplyProperties();
                Analitycs.senEvent("pvpResult_video_finished", string.Empty, string.Empty);
            }
            else if (s != AdsStatus.Skipped)
            {
                TextPopUp.CreateTextPopup(this, Localization.localize("str_noads_text"), Localization.localize("str_noads_header"));
            }

        });

        if (!isAdShow)
        {
            WinManager.showLoader();
        }
    }

    public override void backClicked()
    {
        // Every window in the queue is checked, and each rating window found is refreshed before
        // the base close runs.
        for(int i=0; i<WinManager.instance.getQueueSize(); i++)
        {
            Window w = WinManager.instance.getWindowInQueue(i);
            if (w != null)
            {
                RaitingWin raitingWin = w.GetComponent<RaitingWin>();
                if (raitingWin != null)
                {
                    raitingWin.updateRaiting();
                }
            }
        }

        base.backClicked();
    }
}
