/*
 * Window for the current task event, showing localized labels, five level tiles with completion
 * marks, the gift and a countdown. Initialize waits for the base window, asks EventManager for the
 * event and fills the data only if one exists. Update then ticks the timer against the computed
 * end time, and levelClicked leaves the window to start the chosen level on the map.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;


public class EventWin : Window {

	//Labels
	public Text titleLabel, compliteTaskYouEarnedLabel, taskTextLabel, endsAfterLabel, timerLabel, giftCountLabel, okBtnLabel;
	//Images
	public Image taskInfoImg;
	//GO
	public RectTransform giftPlaceImg;
	public Image giftInfo;

	//Logic
	EventItem eventItem = null;
	DateTime eventEndTime;

	public override IEnumerator Initialize () {
		yield return StartCoroutine (base.Initialize ());

		//localize
		endsAfterLabel.text = Localization.localize ("str_time_is_up_after");
		okBtnLabel.text = Localization.localize ("str_ok");
		titleLabel.text = Localization.localize ("str_eventTask");
		compliteTaskYouEarnedLabel.text = Localization.localize ("str_eventTask_you_earned");
		taskTextLabel.text = Localization.localize ("str_event_task_description");


		//logic
		eventItem = EventManager.instance.getCurrentEventInfoForType ("task_event", false, false);

		//set data
		if (eventItem != null) {


			// event_duration is multiplied by 60 and added as seconds, so it counts minutes: 90
			// puts the end 5400 seconds after startTime.
			eventEndTime = eventItem.startTime.AddSeconds (eventItem.event_duration * 60);

			// Expects children levelImg1 to levelImg5, and at least five entries in both
			// levelNumbers and levelComplited.
			for (int i = 0; i < 5; i++) {
				GameObject levelImg = taskInfoImg.transform.Find ("levelImg" + (i + 1)).gameObject;
				Text lavelNumberLabel = levelImg.transform.Find ("lavelNumberLabel").GetComponent<Text> ();
				lavelNumberLabel.text = eventItem.levelNumbers[i].ToString();

				Image complitedImg = levelImg.transform.Find ("complitedImg").GetComponent<Image> ();
				complitedImg.gameObject.SetActive (eventItem.levelComplited [i]);
			}

			yield return null;

			//Gift part
			GameObject slotGO = PrefabWorkController.Instantiate ("Prefabs/elements/InventorySlot");
			slotGO.transform.SetParent (giftInfo.gameObject.transform, false);
			slotGO.transform.FindChild ("plus").gameObject.SetActive (false);
			slotGO.transform.FindChild ("nameLabel").gameObject.SetActive (false);
			slotGO.transform.FindChild ("locked").gameObject.SetActive (false);
			slotGO.GetComponent<Button>().onClick.RemoveAllListeners ();


			Image slotImg = slotGO.GetComponent<Image> ();
			slotImg.rectTransform.anchoredPosition = new Vector2 (0,-slotImg.rectTransform.rect.height/2);
			VirtualShopItem item = ConfigManager.instance.getVirtualItemForId (eventItem.event_gift);

			if(item.item_type.Equals("coin")) {

				// The coin count is item_number times the coefficient, e.g. 10 × 2 shows x20;
				// coins get a fixed-size coin sprite added by hand.
				giftCountLabel.text = "x" + (item.item_number * ConfigManager.getTaskEventItemCountCoef() ).ToString ();

				GameObject imgGO = new GameObject();
				imgGO.transform.SetParent(slotGO.transform, false);
				Image img = imgGO.AddComponent<Image>();
				img.sprite =WinManager.instance.getSprite("coin", "nullImg");
				img.rectTransform.anchoredPosition = new Vector2(0,0);
				img.rectTransform.sizeDelta  = new Vector2(118, 124);

				slotGO.transform.FindChild ("nameLabel").GetComponent<Text>().text = Localization.localize("str_coin");

			}else{

				// Other items show the coefficient alone, and only when it is above 1.
				if(ConfigManager.getTaskEventItemCountCoef() > 1) {
					giftCountLabel.text = "x" + ConfigManager.getTaskEventItemCountCoef();
				}

				ItemUI itemUI = ItemUI.addItemUIToSlot (slotGO, item);
				slotGO.transform.FindChild ("nameLabel").GetComponent<Text>().text = itemUI.getLocalizedName();
			}

		}

		yield return null;
	}

	public override void Update () {
		if (eventItem != null && timerLabel.gameObject.activeSelf) {
			// Counts down in UTC against eventEndTime.
			double leftSeconds = eventEndTime.Subtract (DateTime.UtcNow).TotalSeconds;

			if (leftSeconds > 0) {
				timerLabel.text = Utils.secondsToHMS (leftSeconds);
			} else {
				// Once time runs out the timer is hidden, and because Update checks activeSelf, it
				// stops recomputing.
				timerLabel.gameObject.SetActive (false);
				endsAfterLabel.text = Localization.localize ("str_time_is_up");
			}
		}


	}

	public void levelClicked(int n) {
		SoundManager.instanse.clickSound ();
		WinManager.instance.PullWin (true, true);
		// n indexes levelNumbers, so it must be 0 to 4; the map window that is current after
		// PullWin receives the level number.
		WinManager.instance.getCurrentWindow ().GetComponent<Map>().LevelStartClick(eventItem.levelNumbers[n]);
	}


}
