/*
 * Searches for another player by the typed name and, if that player is found, starts a PvP attack
 * on them. A loader covers the server request. The callback then takes one of three paths: a
 * failed request closes the popup and shows the internet-problem window, a missing user shows a
 * red not-found message, and a found user closes the popup and attacks by that user's name.
 */
using UnityEngine;
using UnityEngine.UI;

public class FindByName : Popup
{
    public Text title;
    public Text infoLabel;
    public Text textLabel;
    public Text placeholderLabel;
    public Text findBtnLabel;
    
    public override void Start()
    {
        base.Start();

        infoLabel.text = Localization.localize("str_match_inputPlayerName");
        findBtnLabel.text = Localization.localize("str_match_find");
        title.text = Localization.localize("str_match_playerSearch");
    }

     public void cantFind()
    {
        // This turns the info label red so the not-found text stands out from the normal prompt.
        infoLabel.color = new Color(221.0f/255.0f, 24.0f/255.0f, 22.0f/255.0f);
        infoLabel.text = Localization.localize("str_match_cantFindPlayer");
    }

    public void findClickLabel()
    {
        SoundManager.instanse.clickSound();
        WinManager.showLoader();
        // The name sent is the text of the label the input field writes into, exactly as typed.
        ServerConnectManager.instance.FindMatchName(textLabel.text, delegate(UserInfo ui, bool isSuccesfull)
        {
            WinManager.hideLoader();
            // isSuccesfull reports whether the request itself succeeded. A null UserInfo on a
            // successful request means no player has that name.
            if (!isSuccesfull)
            {
                hideSelf(eTranslation.TranslationTop);
                WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            }
            else
            {
                if (ui != null)
                {
                    closeClicked();
                    PVPController.attackPlayer(ui.userName);
                }
                else
                {
                    cantFind();
                }                
            }
        });
    }

    public void closeClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationTop);
    }
}
