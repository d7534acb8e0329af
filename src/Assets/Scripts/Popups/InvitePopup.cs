using UnityEngine;
using UnityEngine.UI;
using System;

public class InvitePopup : Popup
{
    public Text title;
    public Text fbCoinCountLabel;
    public Text vkCoinCountLabel;
    public Text smsCoinCountLabel;
    public Text waCoinCountLabel;
    public Text viCoinCountLabel;
    public Text twCoinCountLabel;

    public Text fbLabel;
    public Text vkLabel;
    public Text smsLabel;
    public Text waLabel;
    public Text viLabel;
    public Text twLabel;

    public Image fbCoinImg;
    public Image vkCoinImg;
    public Image smsCoinImg;
    public Image waCoinImg;
    public Image viCoinImg;
    public Image twCoinImg;

    public override void Start()
    {
        base.Start();

        // The fb and vk labels are always hidden, because updateBtnStatus does not manage those
        // two channels.
        fbLabel.gameObject.SetActive(false);
        vkLabel.gameObject.SetActive(false);

        // Every channel shows the same reward amount from config.
        fbCoinCountLabel.text = "x" + ConfigManager.getInviteRevard().ToString();
        vkCoinCountLabel.text = "x" + ConfigManager.getInviteRevard().ToString();
        smsCoinCountLabel.text = "x" + ConfigManager.getInviteRevard().ToString();
        waCoinCountLabel.text = "x" + ConfigManager.getInviteRevard().ToString();
        viCoinCountLabel.text = "x" + ConfigManager.getInviteRevard().ToString();
        twCoinCountLabel.text = "x" + ConfigManager.getInviteRevard().ToString();

        updateBtnStatus();

        title.text = Localization.localize("str_invite_popup_title");
    }

    /// <summary>
    /// Each channel's coin image and label are opposites. The image is shown while the reward is
    /// still available, and the label replaces it once the reward is taken.
    /// </summary>
    private void updateBtnStatus()
    {
        if (Saves.getInviteRevardGeted("sms"))
        {
            smsCoinImg.gameObject.SetActive(false);
            smsLabel.gameObject.SetActive(true);
        }
        else
        {
            smsCoinImg.gameObject.SetActive(true);
            smsLabel.gameObject.SetActive(false);
        }

        if (Saves.getInviteRevardGeted("wa"))
        {
            waCoinImg.gameObject.SetActive(false);
            waLabel.gameObject.SetActive(true);
        }
        else
        {
            waCoinImg.gameObject.SetActive(true);
            waLabel.gameObject.SetActive(false);
        }

        if (Saves.getInviteRevardGeted("vi"))
        {
            viCoinImg.gameObject.SetActive(false);
            viLabel.gameObject.SetActive(true);
        }
        else
        {
            viCoinImg.gameObject.SetActive(true);
            viLabel.gameObject.SetActive(false);
        }

        if (Saves.getInviteRevardGeted("tw"))
        {
            twCoinImg.gameObject.SetActive(false);
            twLabel.gameObject.SetActive(true);
        }
        else
        {
            twCoinImg.gameObject.SetActive(true);
            twLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The localized template receives the player name as {0}. The result is URL-escaped so it can
    /// be used as a query value. Its keys ("whatsapp", "viber", "twitter") differ from the reward
    /// flag keys ("wa", "vi", "tw").
    /// </summary>
    private string message(string key)
    {
        return WWW.EscapeURL(String.Format(Localization.localize("str_message_" + key), Saves.instance.getPlayerName()));
    }

    public void fbBtnClicked()
    {
        SoundManager.instanse.clickSound();
        
        Debug.Log("InviteFriendsFBBtnClicked");
        // On an existing login the invite is sent with an empty callback, so no reward popup
        // appears. Only the login-then-invite path below shows one, and only if the invite
        // succeeds.
        if (SocialManager.isfbLogin())
        {
            hideSelf(eTranslation.TranslationBottom);
            SocialManager.fbSendInvite(delegate(bool isSuc, string data)
            {
            });
        }
        else
        {
            WinManager.showLoader();
            SocialManager.fbLogin(delegate(bool isSuc, string data)
            {
                WinManager.hideLoader();
                if (isSuc)
                {
                    hideSelf(eTranslation.TranslationBottom);
                    SocialManager.fbSendInvite(delegate(bool s, string d)
                        {
                            if (s)
                            {
                                WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0.0f, true).GetComponent<GetCoins>().setCoinsCount(ConfigManager.getInviteRevard());
                            }
                        });
                }
                else
                {
                    // A failed login leaves the popup open and only logs the error.
                    Debug.Log("fbLogin error " + data);
                }
            });
        }
    }

    public void vkBtnClicked()
    {
        SoundManager.instanse.clickSound();
        
        Debug.Log("InviteFriendsVKBtnClicked");
        // The vk channel has no coin reward here. It only hands off to the friends window in "vk"
        // mode.
        if (SocialManager.isvkLogin())
        {
            hideSelf(eTranslation.TranslationBottom);
            WinManager.instance.PushWin(WinType.WinTypeSocialFriends).GetComponent<SocialFriendsWin>().startFor("vk");
        }
        else
        {
            WinManager.showLoader();
            SocialManager.vkLogin(delegate(bool isSuc, string data)
            {
                WinManager.hideLoader();
                if (isSuc)
                {
                    hideSelf(eTranslation.TranslationBottom);
                    WinManager.instance.PushWin(WinType.WinTypeSocialFriends).GetComponent<SocialFriendsWin>().startFor("vk");
                }
                else
                {
                    Debug.Log("vkLogin error " + data);
                }
            });
        }
    }

    public void smsBtnClicked()
    {
        SoundManager.instanse.clickSound();
        
        // The reward is granted on the first click, whether or not a message is actually sent. The
        // flag is saved before the popup is pushed, so later clicks only open the app.
        Application.OpenURL("sms:?body=" + message("sms"));
        if (!Saves.getInviteRevardGeted("sms"))
        {
            Saves.setInviteRevardGeted("sms");
            // The buttons are refreshed at once so the coin icon changes to the label while this
            // popup is still open.
            updateBtnStatus();
            WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0.0f, true).GetComponent<GetCoins>().setCoinsCount(ConfigManager.getInviteRevard());
        }
    }

    public void whatsappBtnClicked()
    {
        SoundManager.instanse.clickSound();
        
        Debug.Log("InviteFriendsWhatsappBtnClicked");
        // Only the URL scheme and the keys differ from smsBtnClicked. The once-only reward works
        // the same way.
        Application.OpenURL("whatsapp://send?text=" + message("whatsapp"));
        if (!Saves.getInviteRevardGeted("wa"))
        {
            Saves.setInviteRevardGeted("wa");
            updateBtnStatus();
            WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0.0f, true).GetComponent<GetCoins>().setCoinsCount(ConfigManager.getInviteRevard());
        }
    }

    public void viberBtnClicked()
    {
        SoundManager.instanse.clickSound();
        
        Debug.Log("InviteFriendsViberBtnClicked");
        Application.OpenURL("viber://forward?text=" + message("viber"));
        if (!Saves.getInviteRevardGeted("vi"))
        {
            Saves.setInviteRevardGeted("vi");
            updateBtnStatus();
            WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0.0f, true).GetComponent<GetCoins>().setCoinsCount(ConfigManager.getInviteRevard());
        }
    }

    public void twitterBtnClicked()
    {
        SoundManager.instanse.clickSound();
       
        Debug.Log("InviteFriendsTwitterBtnClicked");
        Application.OpenURL("twitter://post?message=" + message("twitter"));
        if (!Saves.getInviteRevardGeted("tw"))
        {
            Saves.setInviteRevardGeted("tw");
            updateBtnStatus();
            WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0.0f, true).GetComponent<GetCoins>().setCoinsCount(ConfigManager.getInviteRevard());
        }
    }

    public void closeBtnClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }
}
