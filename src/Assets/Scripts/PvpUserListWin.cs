/*
 * Builds a scrolling list of players, either nearby or favourites, with one row prefab per
 * UserInfo under the scroll image. Each public set method stores the list, sets the title and
 * passes fillUserListGUI a callback. fillUserListGUI creates and positions the rows, finds each
 * row's labels and avatar by child name, and calls the callback to fill them. The nearby callback
 * shows a computed distance, and the favourites callback tallies games against that player from
 * PVPController's challenges. Clicking a row challenges that row's player through
 * ChallengeWhisUser.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PvpUserListWin : Window
{
    public Text title;
    public Image scroll;

    /// <summary>
    /// Filler signature: receives one player plus the row's avatar and six labels, which
    /// fillUserListGUI finds by child name, and writes the row's content.
    /// </summary>
    public delegate void fillUserDelegate(UserInfo userInfo,Image avatar, Text leftTopLabel, Text leftBottomLabel, Text rightTopLabel, Text rightBottomLabel, Text topLabel, Text bottomLabel);

    /// <summary>
    /// Set by the set methods before fillUserListGUI reads it; rows follow the list order.
    /// </summary>
    List<UserInfo> users;
    private bool isNearbyList;
    private bool isFavorites;

    public void setUsersNearbyList(List<UserInfo> _users)
    {
        isNearbyList = true;
        title.text = Localization.localize("str_player_nearby");
        users = _users;

        // Nearby rows show name and level on the left, the last-online day on the right and the
        // distance in the bottom label.
        fillUserListGUI((UserInfo userInfo, Image avatar, Text leftTopLabel, Text leftBottomLabel, Text rightTopLabel, Text rightBottomLabel, Text topLabel, Text bottomLabel) => {
            leftTopLabel.text = userInfo.userName;
            leftBottomLabel.text = userInfo.level.ToString();
            topLabel.text = Localization.localize("str_distant");
            rightTopLabel.text = Localization.localize("str_lastOnline");

            rightBottomLabel.text = string.Format("{0:d.M.yyyy}", userInfo.lastUpTime); ;

            // Converts degrees to radians for this player and for the saved local position, then
            // uses the spherical law of cosines to get the central angle between them in radians.
            float lat1 = userInfo.Latitide * Mathf.PI / 180f;
            float long1 = userInfo.Longditute * Mathf.PI / 180f;
            float lat2 = Saves.instance.getLatitide() * Mathf.PI / 180f;
            float long2 = Saves.instance.getLongditute() * Mathf.PI / 180f;
            float dLong = long1 - long2;
            float angle = Mathf.Acos(Mathf.Sin(lat1) * Mathf.Sin(lat2) + Mathf.Cos(lat1) * Mathf.Cos(lat2) * Mathf.Cos(dLong));

            // The constant scales the angle to the distance that the labels below format as
            // metres; the cast truncates toward zero.
            int distance = (int)(angle * 6372795f);

            Debug.Log("userInfo.Latitide = " + userInfo.Latitide.ToString() + " userInfo.Longditute = " + userInfo.Longditute.ToString() +
                       " Saves.instance.getLatitide() = " + Saves.instance.getLatitide() + " Saves.instance.getLongditute() = " + Saves.instance.getLongditute() +
                       " angle = " + angle.ToString());

            // Three bands: above 1000 shows whole kilometres by integer division (2500 becomes 2),
            // below 100 shows the localized close text, and 100 to 1000 inclusive shows metres.
            if (distance > 1000)
                bottomLabel.text = (distance / 1000).ToString() + Localization.localize("str_dist_km");
            else
                if (distance < 100)
                    bottomLabel.text = Localization.localize("str_dist_close");
                else
                    bottomLabel.text = distance.ToString() + Localization.localize("str_dist_m");

            avatar.sprite = WinManager.instance.getSprite(userInfo.avatarName, "userInfoPvpOrelIcon");
        });
    }

    public void setFriendsList(List<UserInfo> _users)
    {
        isFavorites = true;

        title.text = Localization.localize("str_favorites");
        users = _users;

        fillUserListGUI((UserInfo userInfo, Image avatar, Text leftTopLabel, Text leftBottomLabel, Text rightTopLabel, Text rightBottomLabel, Text topLabel, Text bottomLabel) => {
            // The bottom label's children 'left' and 'right' hold the win and loss counts. The
            // bottom label itself is narrowed to 50 wide and shows the in-progress count between
            // colons.
            Text winsLabel = bottomLabel.transform.FindChild("left").GetComponent<Text>();
            Text lossesLabel = bottomLabel.transform.FindChild("right").GetComponent<Text>();
            leftTopLabel.text = userInfo.userName;
            leftBottomLabel.text = userInfo.level.ToString();
            rightTopLabel.text = Localization.localize("str_lastOnline");
            topLabel.text = Localization.localize("str_your_games");
            bottomLabel.rectTransform.sizeDelta = new Vector2(50f, bottomLabel.rectTransform.sizeDelta.y);

            // Each challenge involving this player counts once: in-progress ones go to
            // currentCount, finished ones to wins or losses by isWin. One current, two won and one
            // lost shows ':1:' with 2 and 1.
            List<BattleInfo> challenges = PVPController.instance.getAllChallenges();
            int currentCount = 0;
            int lossCount = 0;
            int winCount = 0;
            foreach (BattleInfo battle in challenges)
            {
                if (battle.isWithPlayer(userInfo))
                {
                    if (battle.isCurrent)
                        currentCount++;
                    else
                        if (battle.isWin)
                            winCount++;
                        else
                            lossCount++;
                }
            }
            bottomLabel.text = ":" + currentCount.ToString() + ":";
            winsLabel.text = winCount.ToString();
            lossesLabel.text = lossCount.ToString();

            rightBottomLabel.text = string.Format("{0:d.M.yyyy}", userInfo.lastUpTime); ;
            avatar.sprite = WinManager.instance.getSprite(userInfo.avatarName, "userInfoPvpOrelIcon");
        });
    }

    /// <summary>
    /// Appends rows under scroll without removing existing ones, then resizes scroll to fit them.
    /// Row i sits at y = -101*(i+0.5) - 200, so rows are 101 apart starting at -250.5; three rows
    /// give a content height of (3+0.5)*101+200 = 553.5.
    /// </summary>
    private void fillUserListGUI(fillUserDelegate del)
    {
        GameObject elemPrefab = (GameObject)Resources.Load("Prefabs/pvp/favoriteClickedTableElem");

        int c = users.Count;
        for (int i = 0; i < c; i++)
        {
            // Declared inside the loop so each click listener captures its own player rather than
            // the last one.
            UserInfo userInfo = users[i];

            GameObject tableElem = Instantiate(elemPrefab);
            tableElem.transform.SetParent(scroll.gameObject.transform, false);
            Button button = tableElem.GetComponent<Button>();
            button.image.rectTransform.anchoredPosition = new Vector2(4f, -101f * (i + 0.5f) - 200);
            // Ensures the challenge handler added next is the only runtime listener on the button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { ChallengeWhisUser(userInfo); });

            Text leftTopLabel = tableElem.transform.FindChild("leftTopLabel").GetComponent<Text>();
            Text leftBottomLabel = tableElem.transform.FindChild("leftBottomLabel").GetComponent<Text>();
            Text rightTopLabel = tableElem.transform.FindChild("rightTopLabel").GetComponent<Text>();
            Text rightBottomLabel = tableElem.transform.FindChild("rightBottomLabel").GetComponent<Text>();
            Text topLabel = tableElem.transform.FindChild("top").GetComponent<Text>();
            Text bottomLabel = tableElem.transform.FindChild("bottom").GetComponent<Text>();

            Image avatar = tableElem.transform.FindChild("avatar").GetComponent<Image>();

            del(userInfo, avatar, leftTopLabel, leftBottomLabel, rightTopLabel, rightBottomLabel, topLabel, bottomLabel);
        }

        scroll.rectTransform.sizeDelta = new Vector2(scroll.rectTransform.rect.width, (c + 0.5f) * 101f + 200f);
    }


    /// <summary>
    /// Plays the click sound, calls WinManager.PullWin(true, true), then starts an attack on the
    /// player by user name.
    /// </summary>
    public void ChallengeWhisUser(UserInfo ui)
    {
        SoundManager.instanse.clickSound();
        WinManager.instance.PullWin(true, true);
        PVPController.attackPlayer(ui.userName);
    }
}
