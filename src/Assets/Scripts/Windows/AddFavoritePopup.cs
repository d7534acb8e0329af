/*
 * Asks whether to add the opponent of a challenge to favourites, and localizes its labels on
 * start. The caller must set the challenge id with setChallengeId before the add button is
 * pressed. The add handler looks the challenge up and takes whichever side is not the local
 * player. It copies that side's id, name, avatar and level into a new UserInfo, stores it in
 * saves, and closes the popup toward the bottom.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AddFavoritePopup : Popup {

    public Text titleLabel = null;
    public Text infoLabel = null;
    public Text questionLabel = null;
    public Text addLabel = null;
    public Text closeLabel = null;

    private string challengeId = null;

    public override void Start()
    {
        base.Start();
        titleLabel.text = Localization.localize("str_favorites");
        infoLabel.text = Localization.localize("str_add_favorites_info");
        questionLabel.text = Localization.localize("str_add_favorites_question");
        addLabel.text = Localization.localize("str_favorites_add");
        closeLabel.text = Localization.localize("str_favorites_dontadd");
    }

    public void setChallengeId(string _challengeId)
    {
        challengeId = _challengeId;
    }

    public void closeClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }

    public void addToFavoriteClicked()
    {
        SoundManager.instanse.clickSound();
        BattleInfo bi = PVPController.instance.getChallengeById(challengeId);
        UserInfo ui = new UserInfo();
        // If the local player is player 1, the opponent is player 2; otherwise player 1 is taken
        // as the opponent.
        if (bi.player1Id.Equals(Saves.instance.getGSPlayerId()))
        {
            ui.userId = bi.player2Id;
            ui.userName = bi.player2Name;
            ui.avatarName = bi.player2Avatar;
            ui.level = bi.player2Lvl;
        }
        else
        {
            ui.userId = bi.player1Id;
            ui.userName = bi.player1Name;
            ui.avatarName = bi.player1Avatar;
            ui.level = bi.player1Lvl;
        }
        Saves.instance.addFavorites(ui);
        hideSelf(eTranslation.TranslationBottom);
    }

}
