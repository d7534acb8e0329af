/*
 * Lets the player pick a display name, either typed or pulled from a VK or Facebook profile.
 * Confirming with an empty field keeps the current name, which is shown as the placeholder. A name
 * of four or more characters is checked with the server; if free, it is saved locally and
 * uploaded, otherwise the info label turns into a red busy message. Both accepting paths mark the
 * name as changed, close the popup and invoke the callback set by setChaingedCallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChoiseName : Popup {
	public Text title = null;
	public Text infoLabel = null;
	public Text placeholderLabel = null;
	public Text findBtnLabel = null;
	public Text vkBtnLabel = null; 
	public Text fbBtnLabel = null;
	public InputField inputField = null;
	public bool isGoToChallengesAfter = false;
	/// <summary>
	/// Invoked after a name is accepted, whether kept or newly saved; not invoked on a too-short,
	/// busy or failed check.
	/// </summary>
	public btnCalback chaingedDelegate = null;
    
    public void setChaingedCallback(btnCalback _chaingedDelegate)
    {
        chaingedDelegate = _chaingedDelegate;
    }

    public override void Start()
    {
		base.Start();
        infoLabel.text = Localization.localize("str_set_PlayerName_info");
        findBtnLabel.text = Localization.localize("str_ok");
        title.text = Localization.localize("str_set_PlayerName_title");
        vkBtnLabel.text = Localization.localize("str_vk");
        fbBtnLabel.text = Localization.localize("str_fb");
        placeholderLabel.text = Saves.instance.getPlayerName();
    }

    protected override void endTranslation()
    {
        base.endTranslation();
        // Shows tutorial step 20 only between finishing the offline and the online tutorial, and
        // only while the name is unchanged. Invoke calls by method name, so renaming
        // tutorialStepHack1 stops the step from appearing.
        if (Saves.instance.isTutorialOfflineComplited() && !Saves.instance.isTutorialOnlineComplited() && !Saves.instance.getPlayerNameChanged())
        {
            Invoke("tutorialStepHack1", 0.1f);
        }
    }

    public void tutorialStepHack1()
    {
        Tutorial.ShowTutorialState(20, null);
    }

	public void goToChallengesAfter()
	{
		isGoToChallengesAfter = true;
	}

	public void cantFind()
	{
		// The red color stays for later messages in this popup, since no path resets it.
		infoLabel.color = new Color(221 / 255f,24 / 255f,22 / 255f);
        infoLabel.text = Localization.localize("str_set_PlayerName_busy");
	}

    public void findClickLabel()
    {
        SoundManager.instanse.clickSound();
		// Empty input keeps the current name but still marks it as changed, so endTranslation will
		// not trigger tutorial step 20 on a later opening.
		if (inputField.text.Length == 0)
		{
			Saves.instance.setPlayerNameChanged(true);
			hideSelf(eTranslation.TranslationTop);
            if (chaingedDelegate != null)
			{
				chaingedDelegate();
			}
			return;
		}
        // Lengths 1 to 3 are rejected locally, without a server call.
        if (inputField.text.Length < 4)
        {
            infoLabel.text = Localization.localize("str_set_PlayerName_toShort");
            return;
        }
        WinManager.showLoader();
        ServerConnectManager.instance.FindMatchName(inputField.text, (UserInfo ui, bool isSuccesfull) =>
            {
                WinManager.hideLoader();
                // A failed request closes this popup and shows the connection problem window on
                // whatever window is current.
                if (!isSuccesfull)
                {
                    hideSelf(eTranslation.TranslationTop);
                    WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
                    return;
                }
                // A null result means no player has this name, so it is taken; any returned user
                // means the name is busy.
                if (ui == null)
                {
                    Saves.instance.setPlayerNameChanged(true);
                    Saves.instance.setPlayerName(inputField.text);
                    Saves.instance.save();
                    ServerConnectManager.instance.SaveUserInfo();
                    hideSelf(eTranslation.TranslationTop);
                    if (chaingedDelegate != null)
                    {
                        chaingedDelegate();
                    }
                }
                else
                {
                    cantFind();
                }
            });
        
    }

	public void vkClicked()
	{
        SoundManager.instanse.clickSound();
        // When not logged in, a successful login calls this method again, which then takes the
        // logged-in branch and fills the field with the profile name; a failed login only logs.
        if (SocialManager.isvkLogin())
        {
            WinManager.showLoader();
            SocialManager.vkGetUserName(delegate(bool isSuc, string data)
            {
                Debug.Log("SocialManager.vkGetUserName response data = " + data);
                WinManager.hideLoader();
                if (isSuc)
                {
                    inputField.text = data;
                }
                else
                {
                    Debug.Log("vkGetUserName error " + data);
                }
            });
        }
        else
        {
            SocialManager.vkLogin(delegate(bool isSuc, string data)
            {
                if (isSuc)
                {
                    Debug.Log("vkLogin suc " + data);
                    vkClicked();
                    
                }
                else
                {
                    Debug.Log("vkLogin error " + data);
                }
            });
        
        }
	}

	public void fbClicked()
	{
        SoundManager.instanse.clickSound();
        // Same flow as vkClicked, using the Facebook login and name request.
        if (SocialManager.isfbLogin())
        {
            WinManager.showLoader();
            SocialManager.fbGetUserName(delegate(bool isSuc, string data)
            {
                Debug.Log("SocialManager.fbGetUserName response data = " + data);
                WinManager.hideLoader();
                if (isSuc)
                {
                    inputField.text = data;
                }
                else
                {
                    Debug.Log("fbGetUserName error " + data);
                }
            });
        }
        else
        {
            SocialManager.fbLogin(delegate(bool isSuc, string data)
            {
                if (isSuc)
                {
                    Debug.Log("fbLogin suc " + data);
                    fbClicked();

                }
                else
                {
                    Debug.Log("fbLogin error " + data);
                }
            });

        }
	}

    public void closeClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationTop);
    }
}
