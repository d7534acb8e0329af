/*
 * Shows a checkable list of the player's social-network friends and sends the chosen ones an
 * invite message. startFor must set the network id before Initialize runs. For "vk", Initialize
 * requests the friend list, and parseResponceVK builds one UserUIInfo row per friend. okClicked
 * joins the checked rows into a comma-separated id list, sends it through SocialManager and
 * rewards coins on success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MiniJSON;

public class SocialFriendsWin : Window
{
    public Text      title;
    public Text      okBtnLabel;
    public Image     scroll;

    private string   socialId;
    private List<UserUIInfo> userUIInfos = new List<UserUIInfo>();

    /// <summary>
    /// Wraps one friend row. Its property setters write straight to the row's UI, so uiGO must be
    /// assigned before name, avatarLink or isChecked.
    /// </summary>
    public class UserUIInfo
    {
        public long     userId;

        string     _name;
        string     _avatarLink;
        GameObject _uiGO;
        public Button btn;
        public Text nameLabel;
        public Image avatarImg;
        public Image checkBoxImg;
        bool       _isChecked;

        public string name
        {
            get {return _name;}  
            set 
            {
                _name                = value;
                nameLabel.text       = _name;
            }
        }
        public string avatarLink
        {
            get {return _avatarLink;}
            set 
            {
                _avatarLink          = value;
                WebLoader.instanse.loadImgToUIImage(_avatarLink, avatarImg);
            }
        }
        /// <summary>
        /// Finds the button, label, avatar and check mark by fixed child names, then unchecks the
        /// row, which needs checkBoxImg to be found first.
        /// </summary>
        public GameObject uiGO
        {
            get {return _uiGO;}        
            set 
            { 
                _uiGO                = value;
                btn                  = _uiGO.transform.GetComponent<Button>();
                nameLabel            = _uiGO.transform.FindChild("userName").GetComponent<Text>();
                avatarImg            = _uiGO.transform.FindChild("avatar").GetComponent<Image>();
                checkBoxImg          = _uiGO.transform.FindChild("checkBoxBack").FindChild("checkBox").GetComponent<Image>();
                isChecked = false;
            }
        }

        public bool isChecked
        {
            get {return _isChecked;}
            set 
            {
                _isChecked           = value;
                checkBoxImg.gameObject.SetActive(_isChecked);
            }
        }

    }

    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());

        // Only the vk branch below hides the loader.
        WinManager.showLoader();

        okBtnLabel.text             = Localization.localize("str_invite");
        // Any other social id leaves the title unchanged and requests no list.
        if(socialId.Equals("vk"))
        {
            title.text              = Localization.localize("str_vk_friends_invite");
            SocialManager.vkGetUserList((bool isSuc, string data) =>
            {
                WinManager.hideLoader();
                if(isSuc)
                {
                    parseResponceVK(data);
                }
                else
                {
                    // A failed request closes this window and shows the connection-problem window.
                    backClicked();
                    ShowInternetProblemWin();
                }
            }
            );
        }
    }

    /// <summary>
    /// Must be called before Initialize, which calls Equals on socialId without a null check.
    /// </summary>
    public void startFor(string _socialId)
    {
        socialId                = _socialId;
    }

    void parseResponceVK(string resp)
    {
        Debug.Log("parseResponceVK 1");
        var dict                = Json.Deserialize(resp) as Dictionary<string, object>;
        Debug.Log("parseResponceVK 2");
        // Expects a JSON object whose "response" key holds a list of friend objects with id,
        // first_name, last_name and photo_50 fields.
        var friends             = (List<object>)dict["response"];
        Debug.Log("parseResponceVK 3");
        GameObject prefabSlot   = PrefabWorkController.LoadPrefab("Prefabs/elements/SocialFriendsItem");
        for (int i = 0; i < friends.Count; i++)
        {
            Debug.Log("parseResponceVK 4 + " + i);
            var friend          = (Dictionary<string, object>)friends[i];
            GameObject go       = Instantiate(prefabSlot);
            go.transform.SetParent( scroll.gameObject.transform, false);

            UserUIInfo uiInfo   = new UserUIInfo();
            userUIInfos.Add(uiInfo);
            uiInfo.uiGO         = go;

            // Three columns at x = -200, 0, 200, with rows 105 apart starting at -212.5; friend i
            // = 4 lands at (0, -317.5).
            int column          = i % 3 - 1;
            int row             = i / 3;
            uiInfo.btn.image.rectTransform.anchoredPosition = new Vector2(column * 200, -105 * (row + 0.5f) - 160.0f);

            uiInfo.btn.onClick.RemoveAllListeners();
            uiInfo.btn.onClick.AddListener( () => { FriendClicked(uiInfo);} );

            // The cast needs the id boxed as a long, which is how MiniJSON stores integers.
            uiInfo.userId       = (long)friend["id"];
            uiInfo.name         = friend["first_name"].ToString() + " " + friend["last_name"].ToString();
            Debug.Log("parseResponceVK 5 " + uiInfo.userId + " " + uiInfo.name);
            uiInfo.avatarLink    = friend["photo_50"].ToString();
            uiInfo.isChecked     = false;
        }

        // Integer division counts only full rows: 7 friends give (2 + 0.5) * 105 + 200 = 462.5.
        scroll.rectTransform.sizeDelta      = new Vector2(scroll.rectTransform.rect.width, (friends.Count / 3 + 0.5f)*105.0f + 200.0f);
    }

    public void FriendClicked(UserUIInfo uiInfo)
    {
        uiInfo.isChecked = !uiInfo.isChecked;
    }

    void parseResponceFB(string resp)
    {
    }
    public void okClicked()
    {
        SoundManager.instanse.clickSound();

        // Builds e.g. "12,34" from two checked rows, with commas only between ids.
        string ids  = string.Empty;

        int  cnt    = 0;
        foreach(UserUIInfo uiInfo in userUIInfos)
        {
            if(uiInfo.isChecked)
            {
                if(ids.Length > 0)
                {
                    ids += ",";
                }
                ids += uiInfo.userId.ToString();
                cnt++;
            }
        }


        // With nothing checked, the window just closes and no message is sent.
        if(cnt == 0)
        {
            backClicked();
            return;
        }

        WinManager.showLoader();

        // One recipient uses vkUserMessage and several use vkUsersMessage. The text is the
        // localized key "str_" + socialId + "_invite" formatted with the player's name. Both
        // callbacks close the window and show the invite reward only on success.
        if(cnt == 1)
        {
            SocialManager.vkUserMessage(
                (bool isSuc, string data) =>
                {
                    WinManager.hideLoader();
                    backClicked();
                    if(isSuc)
                        WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0, true, false).GetComponent<GetCoins>().setCoinsCount(ConfigManager.getInviteRevard());
                }, ids, string.Format(Localization.localize("str_" + socialId + "_invite"), Saves.instance.getPlayerName()));
        }
        else
        {
            SocialManager.vkUsersMessage(
                (bool isSuc, string data) =>
                {
                    WinManager.hideLoader();
                    backClicked();
                    if(isSuc)
                        WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0, true, false).GetComponent<GetCoins>().setCoinsCount(ConfigManager.getInviteRevard());
                }, ids, string.Format(Localization.localize("str_" + socialId + "_invite"), Saves.instance.getPlayerName()));
        }
    }

}
