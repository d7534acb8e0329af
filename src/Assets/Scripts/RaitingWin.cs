/*
 * Shows the global rating table. After base initialization it localizes the header labels and asks
 * ServerConnectManager for the rating, and the callback rebuilds the rows in fillUI. fillUI clears
 * old rows, sorts the players, and places the 'yourRaiting' marker above the first player near the
 * current user's position. It then creates one RaitingElem row per player with a colour, an avatar
 * and a challenge button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using GameSparks.Api.Responses;
public class RaitingWin : Window
{
    public Text title;
    public Text randomEnemysLabel;
    public Text randomEnemysInfoLabel;
    public Text nearYouRatingLabel;
    public Text nearYouRatingInfoLabel;
    public Image scroll;

    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());
        title.text =Localization.localize("str_map_raiting");
        randomEnemysLabel.text =Localization.localize("str_random_enemys_raiting");
        randomEnemysInfoLabel.text = Localization.localize("str_random_enemys_raiting_info");
        nearYouRatingLabel.text = Localization.localize("str_near_you_rating");
        nearYouRatingInfoLabel.text =Localization.localize("str_near_you_rating_info");
        updateRaiting ();
        yield return null;
    }

	public void updateRaiting() {
		ServerConnectManager.instance.GetGlobalRaiting (
			(List<UserInfo> users) => {
				fillUI(users);
			});
	}
    private void fillUI(List<UserInfo> users) {
		// Destroy is deferred to the end of the frame, so indexing up to childCount while
		// destroying still visits every child. The two fixed children 'yourRaiting' and
		// 'randomEnemys' are kept.
		for (int i = 0; i < scroll.transform.childCount; i++) {
			if (!scroll.transform.GetChild(i).name.Equals("yourRaiting") && !scroll.transform.GetChild(i).name.Equals("randomEnemys")) {
				Destroy(scroll.transform.GetChild(i).gameObject);
			}
		}
		// With no data, only the fixed children remain and the scroll size is left unchanged.
		if (users == null) {
			return;
		}

		// Finds the entry whose userId matches the saved player id; later rows compare their
		// raitePos against it.
		UserInfo currentUser = null;
		for (int i = 0; i < users.Count; i++) {
			if ( users[i].userId.Equals(Saves.instance.getGSPlayerId())) {
				currentUser = users[i];
			}
		}

		// Sorts in place with UserInfo.RaiteCompareTo, so row index i is the position in that
		// order.
		users.Sort((UserInfo x, UserInfo y) => x.RaiteCompareTo(y));

		GameObject elemPrefab = (GameObject)Resources.Load("Prefabs/elements/RaitingElem");
		int count = 0;
		bool yourRaitingPlaced = false;
		for (int i = 0; i < users.Count; i++) {
			UserInfo user = users[i];

			// The marker goes before the first player whose raitePos lies within the configured
			// count of the current user's. The randomEnemys header is shown only when that player
			// is not first, and count rises once here for the marker's extra height.
			if (Mathf.Abs(user.raitePos - currentUser.raitePos) <= ConfigManager.countAroundUsersInRaiting() && !yourRaitingPlaced) {
				count++;
				yourRaitingPlaced = true;
				scroll.transform.FindChild ("randomEnemys").gameObject.SetActive (i != 0);
				Image line =  scroll.transform.FindChild ("yourRaiting").GetComponent<Image> ();
				line.rectTransform.anchoredPosition = new Vector2 (0f, -100f * (i + 0.7f) - 210f);
			}


			GameObject raitingElem = GameObject.Instantiate(elemPrefab) as GameObject;
            raitingElem.transform.SetParent(scroll.gameObject.transform, false);
			Text nameLabel = raitingElem.transform.FindChild ("nameLabel").GetComponent<Text> ();
			nameLabel.text = user.userName;
			Text levelLabel = raitingElem.transform.FindChild ("levelLabel").GetComponent<Text> ();
			levelLabel.text = user.level.ToString();
			GameObject victory = raitingElem.transform.FindChild ("victory").gameObject;
			Text victoryLabel = victory.transform.FindChild ("victoryLabel").GetComponent<Text> ();
            victoryLabel.text = user.raitePos.ToString();

            Image back = raitingElem.GetComponent<Image>();
			// The current user's row is highlighted with black text. Otherwise the first three
			// rows get their own colours, and the rest alternate two shades by index parity.
			if (user.userId.Equals (Saves.instance.getGSPlayerId ())) {
				back.color = new Color (0.8f, 1f, 0f);
				nameLabel.color = new Color (0f, 0f, 0f);
				levelLabel.color = new Color (0f, 0f, 0f);
				victoryLabel.color = new Color (0f, 0f, 0f);
			} else if (i == 0) {
				back.color = new Color (1f, 0f, 0f);
			} else if (i == 1) {
				back.color = new Color (1f, 0.49803921568627450980392156862745f, 0f);
			} else if (i == 2) {
				back.color = new Color (1f, 0.74901960784313725490196078431373f, 0f);
			} else if (i % 2 == 1) {
				back.color = new Color (0.29019607843137254901960784313725f, 0.60784313725490196078431372549020f, 0.66666666666666666666666666666667f);
			} else {
				back.color = new Color (0.36470588235294117647058823529412f, 0.76078431372549019607843137254902f, 0.83529411764705882352941176470588f);
			}
            // Rows step 100 down, and from the marker's row onward they shift a further 150 to
            // leave room for it. With the marker at i=4, the marker sits at -100*4.7-210 = -680
            // and that row at -100*4.7-190-150 = -810, while row 0 sits at -260.
            back.rectTransform.anchoredPosition = new Vector2(0f, -100f * (i + 0.7f) - 190 - ((yourRaitingPlaced) ? 1 : 0) * 150);
			count++; 

			Image personalStat = victory.transform.FindChild("Image").GetComponent<Image>();
			// The personal stat image stays visible only on the first row.
			if (i != 0) {
				personalStat.gameObject.SetActive (false);
			}



			Image avatarBack = raitingElem.transform.FindChild ("avatarBack").GetComponent<Image> ();
			avatarBack.color = ConfigManager.getOreolColor (user.OreolId);
			Image avatar = raitingElem.transform.FindChild ("avatar").GetComponent<Image>();
			avatar.sprite = WinManager.instance.getSprite(user.avatarName,"userInfoPvpOrelIcon");

			Button challengeBtn = raitingElem.transform.FindChild ("Button").GetComponent<Button> ();
			// The current user's own row has no challenge button. Other players can be challenged
			// only when their raitePos is lower than the current user's; otherwise the button is
			// disabled and its gradient set to one flat colour.
			if (user.userId.Equals(Saves.instance.getGSPlayerId())) {
				challengeBtn.gameObject.SetActive (false);
                
            } else {
				Text btnText = challengeBtn.transform.FindChild ("Text").GetComponent<Text> ();
				btnText.text =Localization.localize("str_raiting_challenge");
				challengeBtn.onClick.RemoveAllListeners ();
				if (user.raitePos < currentUser.raitePos) {
					challengeBtn.onClick.AddListener (() => { ChallengeWhisUser (user); });
				} else {
					challengeBtn.interactable = false;
					Gradient grad = challengeBtn.transform.FindChild("Image").GetComponent<Gradient>();
						grad.EndColor = new Color32(78, 142, 154, 255);
						grad.StartColor = new Color32(78, 142, 154, 255);
						grad.ApplyProperties();
				}
			}
		}

		// Height is 100 per counted row plus 250, so ten players with the marker give 11*100+250 =
		// 1350.
		scroll.rectTransform.sizeDelta = new Vector2 (scroll.rectTransform.rect.width, count * 100 + 250);
	}



	/// <summary>
	/// Plays the click sound and starts an attack on the chosen player by user name.
	/// </summary>
	public void ChallengeWhisUser(UserInfo ui) {
        SoundManager.instanse.clickSound();
         
        PVPController.attackPlayer(ui.userName);
    }
    
}
