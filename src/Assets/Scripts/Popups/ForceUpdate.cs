/*
 * Blocks play until the game is updated: the only button opens the store page, and the back key is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceUpdate : Popup
{
    public Text title;
    public Text text;

    public override void Start()
    {
        base.Start();

        title.text = Localization.localize("str_force_update_title");
        text.text = Localization.localize("str_force_update_text");
    }

    public void closeClicked()
    {
        SoundManager.instanse.clickSound();
        // This button opens the store page and does not hide the popup.
        Application.OpenURL("market://details?id=com.ixsavik.lordofnumbers");
    }

    /// <summary>
    /// The override is left empty so the escape/back key cannot close the popup.
    /// </summary>
    protected override void esqapeClicked()
    {
    }
}
