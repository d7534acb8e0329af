/*
 * Fills a battle result popup for one stored challenge, found by id, and picks one of three
 * outcomes: the player attacked and lost, defended and won, or defended and lost. setChallenge
 * must run before either button handler, because both read battleInfo. A defensive win credits
 * coins as soon as the popup is filled. The ok button closes after a lost attack and otherwise
 * starts a replay, and the recoup button closes and attacks the same enemy.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleResultAttacked : Popup {

    public Text title;
    public Text info1Label;
    public Text info2Label;
    public Image avatarBackImg;
    public Image avatarImg;
    public Text nameLabel;
    public Text plaseLabel;
    public Text plaseValueLabel;
    public Text levelLabel;
    public Text levelValueLabel;
    public Text raitingPos;
    public Text coinsCount;
    public Text okBtnLabel;
    public Text recoupBtnLabel;

    public GameObject raitingObj;
    public GameObject coinObj;

    public Image okBtn;
    public Button recoupBtn;

    string battleId;
    BattleInfo battleInfo;

    public override void Start()
    {
        base.Start();

        recoupBtnLabel.text = Localization.localize("str_recoup");
    }

    public void setChallenge(string _battleId)
    {
        battleId = _battleId;
        battleInfo = PVPController.instance.getChallengeById(battleId);

        //Set Common
        nameLabel.text = battleInfo.enemyName();
        avatarImg.sprite = WinManager.instance.getSprite(battleInfo.enemyAvatar(), "nullImg");
        levelValueLabel.text = battleInfo.enemyLevel().ToString();
        avatarBackImg.color = ConfigManager.getOreolColor(battleInfo.enemyOreolId());
        levelLabel.text = Localization.localize("str_user_level");

        // The bracket is the player's rating minus the enemy's, with "+" always prepended; an
        // enemy at 12 and a player at 20 shows "12(+8)".
        plaseValueLabel.text = battleInfo.enemyRaiting() + "(+" + (Saves.instance.getRaiting() - battleInfo.enemyRaiting()) + ")";
        plaseLabel.text = Localization.localize("str_match_place_in_raiting");

        //Set logic
        if (battleInfo.isFirstPlayer)
        {
            SoundManager.instanse.loseSound();
            title.text = Localization.localize("str_pvp_lose");
            info1Label.text = Localization.localize("str_pvp_attak_lose");
            info2Label.text = Localization.localize("str_pvp_attak_lose_result");
            raitingPos.text = "-0";
            coinObj.SetActive(false);

            // The ok button is centred horizontally, keeping its y, to fill the gap left by hiding
            // the recoup button.
            okBtn.rectTransform.anchoredPosition = new Vector2(0, okBtn.rectTransform.anchoredPosition.y);
            recoupBtn.gameObject.SetActive(false);

            okBtnLabel.text = Localization.localize("str_ok");
        }
        else
        {
            if (battleInfo.isWin)
            {
                //DEFEND WIN
                SoundManager.instanse.winSound();
                title.text = Localization.localize("str_pvp_win");
                info1Label.text = Localization.localize("str_pvp_defense_win");
                info2Label.text = Localization.localize("str_pvp_defense_win_result");
                // Coins are credited here, so calling setChallenge twice for one battle adds them
                // twice.
                Saves.instance.addCoins(ConfigManager.getPvpDefenseWinCoins());
                coinsCount.text = ConfigManager.getPvpDefenseWinCoins().ToString();

                raitingObj.SetActive(false);

                okBtn.rectTransform.anchoredPosition = new Vector2(0, okBtn.rectTransform.anchoredPosition.y);
                recoupBtn.gameObject.SetActive(false);

                okBtnLabel.text = Localization.localize("str_replay");
            }
            else
            {
                //DEFEND LOST
                SoundManager.instanse.loseSound();
                title.text = Localization.localize("str_pvp_lose");
                info1Label.text = Localization.localize("str_pvp_defense_lose");
                info2Label.text = Localization.localize("str_pvp_defense_lose_result");
                // The loss is player1Raiting minus player2Raiting; 520 and 500 show "-20".
                raitingPos.text = "-" + (battleInfo.player1Raiting - battleInfo.player2Raiting);
                coinObj.SetActive(false);

                // Only this branch keeps the recoup button visible and the ok button in place.
                okBtnLabel.text = Localization.localize("str_replay");
            }
        }
    }

    public void recoupBtnClicked() {
        backClicked();

        PVPController.attackPlayer(battleInfo.enemyName());
    }

    public void okBtnClicked() {
        // This is the same flag that chose the branch in setChallenge, so only the lost attack
        // closes; both defence results replay battleInfo.id.
        if (battleInfo.isFirstPlayer)
            backClicked();
        else
            GameManager.instance.StartPVPReplay(battleInfo.id);
    }

}
