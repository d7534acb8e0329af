/*
 * Shows which level must be finished before a mission is available, using the mission number given
 * to SetLevel. The edit and play buttons are hidden in Start. Their handlers start a session for
 * the stored level and then either begin editing or start the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelCondition : Popup
{
    public Text titleLabel;
    public Text youShouldCompliteLabel;
    public Text levelNamberLabel;

    private int levelNumber;

    public Button editBtn;
    public Button playBtn;

    public override void Start()
    {
        base.Start();

        youShouldCompliteLabel.text = Localization.localize("str_condition_text");
        // Both action buttons are hidden, so by default this popup is information-only and closes.
        editBtn.gameObject.SetActive(false);
        playBtn.gameObject.SetActive(false);
    }

    public void SetLevel(int levelNum)
    {
        titleLabel.text = Localization.localize("str_mission") + " " + levelNum.ToString();
        // The required level shown is the one just before this mission. For example, SetLevel(7)
        // shows "6".
        levelNamberLabel.text = (levelNum - 1).ToString();
        levelNumber = levelNum;
    }

    public void closeClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }

    public void editBtnClicked()
    {
        // The session must be started for levelNumber before StartEdit or StartGame, which act on
        // the current session.
        GameManager.instance.StartSession(levelNumber);
        GameManager.instance.StartEdit();
    }

    public void playBtnClicked()
    {
        GameManager.instance.StartSession(levelNumber);
        GameManager.instance.StartGame();
    }
}
