/*
 * Challenges hub for PvP: it offers a random match, search by name, the friends list and the
 * player's own battlefield. It also lists current and past challenges as buttons in one scroll.
 * Each time the window becomes active it destroys the previous rows, rebuilds the current
 * challenges, places the past header below them and appends the past challenges. It yields between
 * these steps so the work spreads over frames. Clicking a row shows the battle result on first
 * view and starts the PvP session afterwards. Server actions check the connection first, and paid
 * ones check coins through tryPvp.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Callback shape carrying the matched user and whether the server request succeeded.
/// </summary>
public delegate void findMatchDelegate(UserInfo ui, bool isSuccesfull);


/// <summary>
/// Holds one challenge row: its data, the instantiated button object and its transform, so active
/// can destroy the rows before rebuilding.
/// </summary>
public class ChallengesListElem {
    public BattleInfo challengesInfo;
    public Text rightBottomLabel;
    public GameObject challengeObj;
    public RectTransform objRectTransform;
    public Button btn;
}


public class PvpChellingeWin : Window
{
    public Text newChallengeLabel;
    public Text randomLabel;			
    public Text findByNameLabel;			
    public Text challengeFriendsLabel;
    public Text mybattleFieldLabel;		

    public Image scroll;

    public Text currentLabel;
    public Text pastLabel;

    public Button favoritesBtn;

    /// <summary>
    /// Rows of both the current and past sections in creation order. Its count drives the past
    /// header position, the past offset and the scroll height.
    /// </summary>
    private List <ChallengesListElem> challengesListElems = new List<ChallengesListElem>();
    /// <summary>
    /// Id of the challenge that gets the new badge, set through SetNewBadge before active builds
    /// the rows.
    /// </summary>
    private string badgedChallenge = string.Empty;

    private static findMatchDelegate gw;


    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());


        newChallengeLabel.text = Localization.localize("str_challenges");
        randomLabel.text = Localization.localize("str_newChallenge_random");
        findByNameLabel.text = Localization.localize("str_newChallenge_findByName");
        mybattleFieldLabel.text = Localization.localize("str_my_battlefield");
        challengeFriendsLabel.text = Localization.localize("str_newChallenge_challengefriends");

        currentLabel.text = Localization.localize("str_challenges_current");
        pastLabel.text = Localization.localize("str_challenges_past");
    }


    public override IEnumerator active()
    {
        SoundManager.instanse.startBackSound();

        yield return StartCoroutine(base.active());

        // Resets the favorites button to its unanimated look: playback stopped, unit scale and an
        // opaque white tint.
        favoritesBtn.animator.StopPlayback();
        favoritesBtn.image.rectTransform.localScale = new Vector3(1, 1, 1);
        favoritesBtn.image.color = new Color(1, 1, 1, 1);

        yield return 0;

        // Old rows are destroyed one per frame, then the list is cleared so the counts below start
        // from zero.
        for (int i = 0; i < challengesListElems.Count; i++)
         {
             Destroy(challengesListElems[i].challengeObj);
             yield return null;
         }
         challengesListElems.Clear();


        List<BattleInfo> currentBI = PVPController.instance.getCurrentChallenges();
        currentBI.Sort((BattleInfo x, BattleInfo y) => x.CompareTo(y));
        addChallenges(currentBI, 0);

        // The past header moves down 101 units per current row: with 3 current rows it sits at y =
        // -903.
        pastLabel.rectTransform.anchoredPosition = new Vector2(currentLabel.rectTransform.anchoredPosition.x, -challengesListElems.Count * 101 - 600);
        yield return null;


        List<BattleInfo> pastBI = PVPController.instance.getPastChallenges();
        pastBI.Sort((BattleInfo x, BattleInfo y) => x.CompareTo(y));
        yield return null;

        pastLabel.gameObject.SetActive(pastBI.Count != 0);
        // The offset pushes the past rows below the current ones. With 3 current rows it is -263,
        // and the first past row lands at -101*0.7 - 263 - 560 - 100 = -993.7, under the header.
        addChallenges(pastBI, -challengesListElems.Count * 101 + 40);
        yield return null;
    }




    /// <summary>
    /// Instantiates one button per challenge into the scroll and fills in avatar, name, level,
    /// badges and the win or loss styling. row restarts at 0 on each call while challengesListElems
    /// keeps growing, so callers pass an offset to stack the sections. The scroll height is
    /// recomputed from the total count on every call.
    /// </summary>
    private void addChallenges(List<BattleInfo> challenges, int offset = 0)
    {
        GameObject challengesPrefab = (GameObject)Resources.Load("Prefabs/pvp/CurrentChallengeBtn");
        int row = 0;

        for (int i = 0; i < challenges.Count; i++)
        {
            BattleInfo challengesInfo = challenges[i];
            // Challenges with isFirstPlayer set get no row, so row numbers stay contiguous.
            if (challengesInfo.isFirstPlayer) continue;

            ChallengesListElem ble = new ChallengesListElem();//container
            challengesListElems.Add(ble);
            ble.challengesInfo = challengesInfo;
            ble.challengeObj = Instantiate(challengesPrefab);
            ble.challengeObj.transform.SetParent(scroll.gameObject.transform, false);
            ble.btn = ble.challengeObj.GetComponent<Button>();
            // Y = -101*(row+0.7) + offset - 560, with 100 more subtracted for non-current
            // challenges. With offset 0, the first current row sits at -630.7 and the next at
            // -731.7.
            ble.btn.image.rectTransform.anchoredPosition = new Vector2(4, -101 * (row++ + 0.7f) + offset - 560 - (challengesInfo.isCurrent ? 0 : 100));
            ble.btn.onClick.RemoveAllListeners();
            ble.objRectTransform = ble.btn.image.rectTransform;


            GameObject redBack = ble.challengeObj.transform.FindChild("RedBack").gameObject;

            GameObject newBadge = ble.challengeObj.transform.FindChild("newBadge").gameObject;
            // The badged challenge shows the new label and no red back. Other rows hide the badge
            // and show the red back only until the challenge is marked viewed.
            if (challengesInfo.id.Equals(badgedChallenge))
            {
                Text newLabel = newBadge.transform.FindChild("newText").GetComponent<Text>();
                newLabel.text = Localization.localize("str_new");

                redBack.SetActive(false);
            }
            else
            {
                newBadge.SetActive(false);
                if (Saves.instance.isChellengeViewed(challengesInfo.id))
                    redBack.SetActive(false);
            }

            Image avatarImgImage = ble.challengeObj.transform.FindChild("avatar").GetComponent<Image>();
            if (challengesInfo.isFirstPlayer)
            {
                avatarImgImage.sprite = WinManager.instance.getSprite(challengesInfo.player2Avatar, "userInfoPvpOrelIcon");
            }
            else
            {
                avatarImgImage.sprite = WinManager.instance.getSprite(challengesInfo.player1Avatar, "userInfoPvpOrelIcons");
            }


            //============= player text and labels ==============
            Text leftTopLabel = ble.challengeObj.transform.FindChild("leftTopLabel").GetComponent<Text>();
            Text leftBottomLabel = ble.challengeObj.transform.FindChild("leftBottomLabel").GetComponent<Text>();
            Text rigthTopLabel = ble.challengeObj.transform.FindChild("rightTopLabel").GetComponent<Text>();
            Text rigthBottomLabel = ble.challengeObj.transform.FindChild("rightBottomLabel").GetComponent<Text>();
            Text defeatLabel = ble.challengeObj.transform.FindChild("DefeatLabel").GetComponent<Text>();


            GameObject current = ble.challengeObj.transform.FindChild("current").gameObject;
            GameObject victory = ble.challengeObj.transform.FindChild("victory").gameObject;




            // challengesInfo is declared inside the loop body, so each lambda captures its own
            // row's challenge id.
            ble.btn.onClick.AddListener(() =>
            {
                ChallengesShowResultClick(challengesInfo.id);
            });



            current.SetActive(false);
            leftTopLabel.text = challengesInfo.enemyName();
            leftBottomLabel.text = challengesInfo.enemyLevel().ToString();
            rigthTopLabel.text = Localization.localize("str_challenges_score");


            Image back = ble.challengeObj.transform.FindChild("Image").GetComponent<Image>();
            Gradient backGradient = back.GetComponent<Gradient>();

            // Wins get one gradient pair and keep the victory marker with a localized label.
            // Losses get a red gradient, hide the marker and show the defeat text.
            if (challengesInfo.isWin)
            {
                backGradient.StartColor = new Color(0.6431373f, 0.81960785f, 0.12941177f); ;
                backGradient.EndColor = new Color(0.23921569f, 0.62352943f, 0.17254902f);
                backGradient.ApplyProperties();

                defeatLabel.gameObject.SetActive(false);

                Text victoryLabel = victory.transform.FindChild("victoryLabel").GetComponent<Text>();
                victoryLabel.text = Localization.localize("str_victory");
            }
            else
            {
                backGradient.StartColor = new Color(0.98039216f, 0f, 0f);
                backGradient.EndColor = new Color(0.5764706f, 0f, 0f);
                backGradient.ApplyProperties();

                victory.SetActive(false);
                defeatLabel.text = Localization.localize("str_defeat");
            }
        }

        // The height covers every row so far: 5 rows give (5+0.7)*101 + 650 = 1225.7.
        scroll.rectTransform.sizeDelta = new Vector2(scroll.rectTransform.rect.width, (challengesListElems.Count + 0.7f) * 101 + 650);
    }


    public void SetNewBadge(string challengeId)
    {
        badgedChallenge = challengeId;
    }


    /// <summary>
    /// After the connection check, marks the challenge viewed and starts its PvP session directly.
    /// </summary>
    public void ChallengesClick(string challengeId)
    {
        SoundManager.instanse.clickSound();
        if (!ServerConnectManager.instance.isConnectionOk)
        {
            WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            return;
        }

        Saves.instance.setChellengeViewed(challengeId, true);

        GameManager.instance.StartPVPSession(challengeId);
    }

    /// <summary>
    /// Handler wired to each row. The first click on an unviewed challenge marks it viewed and
    /// opens the attacked-result window for it. Later clicks start the PvP session.
    /// </summary>
    public void ChallengesShowResultClick(string challengeId)
    {
        SoundManager.instanse.clickSound();
        if (!ServerConnectManager.instance.isConnectionOk)
        {
            WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            return;
        }

        if (Saves.instance.isChellengeViewed(challengeId))
        {
            GameManager.instance.StartPVPSession(challengeId);
        }
        else
        {
            Saves.instance.setChellengeViewed(challengeId, true);
            WinManager.instance.PushWin("Prefabs/pvp/battleResultAttackedWin", eTranslation.TranslationBottom, 0, true).GetComponent<BattleResultAttacked>().setChallenge(challengeId);
        }
    }

    public void BackBtnClicked()
    {
        SoundManager.instanse.clickSound();
        WinManager.instance.PullWin(true, true);
    }


    /// <summary>
    /// Checks only that coins cover the PvP cost, without spending them. When coins are short, it
    /// opens the PvP not-enough-coins window and returns false.
    /// </summary>
    public static bool tryPvp()
    {
        if (Saves.instance.getCoins() >= ConfigManager.getPvpCoinsCost())
        {
            return true;
        }
        WinManager.instance.PushWin("Prefabs/pvp/NotEnoughCons", eTranslation.TranslationBottom, 0, true);
        return false;
    }

    public void RandomClicked()
    {
        SoundManager.instanse.clickSound();

        if (!ServerConnectManager.instance.isConnectionOk)
        {
            WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            return;
        }


        if (tryPvp())
        {
            WinManager.showLoader();
            // The callback hides the loader in every case. A failed request shows the connection
            // problem window, and a null user means no opponent was found. Otherwise the
            // found-player window opens with that user.
            ServerConnectManager.instance.FindMatchRandom((UserInfo ui, bool isSuccesfull) =>
            {
                WinManager.hideLoader();
                if (!isSuccesfull)
                {
                    WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
                    return;
                }



                if (ui != null)
                {
					WinManager.instance.PushWin("Prefabs/pvp/PlayerFinded", eTranslation.TranslationBottom).GetComponent<PlayerFinded>().setEnemy(ui);
                }
                else
                {
                    WinManager.instance.PushWin("Prefabs/Popups/CantFoundPlayer", eTranslation.TranslationTop, 0, true, false);

                }

            }
            );
        }
    }

    public void FindByNameClicked()
    {
        SoundManager.instanse.clickSound();
        if (!ServerConnectManager.instance.isConnectionOk)
        {
            WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            return;
        }


        if (tryPvp())
            WinManager.instance.PushWin("Prefabs/Popups/FindByName", eTranslation.TranslationTop, 0, true, false);
    }


    public void myBattleFieldClicked()
    {
        SoundManager.instanse.clickSound();
        WinManager.instance.PushWin(WinType.WinTypeMyBattlefield, 0, false);
    }

    public void ChallengeFriendsClicked()
    {
        SoundManager.instanse.clickSound();
        if (!ServerConnectManager.instance.isConnectionOk)
        {
            WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            return;
        }

        // Opens the user list filled with the saved favorites.
        WinManager.instance.PushWin(WinType.WinTypeUserList, 0, false).GetComponent<PvpUserListWin>().setFriendsList(Saves.instance.getFavorites());
    }
}
