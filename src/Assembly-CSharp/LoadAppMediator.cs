/*
 * Drives the app's lifecycle. Awake publishes the single instance, and Start loads saved play time
 * and starts analytics, server and notification units. StartGame then awaits config, store and
 * window setup before marking the game started. After that, each focus gain re-checks the minimum
 * version, refills the wheel when its timer has run out, shows new event and subscription popups
 * and bumps the session count. Pause and quit save state and queue local reminders. The
 * isGameStarted flag together with Saves.isSaveCreated gates all focus, pause and quit work.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;

public class LoadAppMediator : MonoBehaviour {
	public string version;
	bool isGameStarted;
	
	public delegate void checkVersionDel(bool arg);

	public static LoadAppMediator instance = null;

	/// <summary>
	/// Total play time in seconds across sessions: loaded from Saves in Start, grown each frame in
	/// Update, and saved truncated to an int in closeApp.
	/// </summary>
	public float gameTime {
		get;
		private set;
	}
	public void Awake(){
		instance = this;
		
	}
	// Use this for initialization
	void Start () {
		Debug.Log("LONFL LoadAppMediator::Start");

		gameTime = Saves.instance.getGameTime();

		Analitycs.StartSession();

		ServerConnectManager.instance.StartUnit();
		Notifications.instance.StartUnit();
	}
	
	// Update is called once per frame
	void Update () {
		float oldTime = gameTime;
		
		gameTime += Time.deltaTime;
		// Fires only on the frame where total play time crosses 180 seconds, so the badge is
		// turned on once: 179.98 then 180.01 triggers it, and later frames do not.
		if(oldTime < 180 && gameTime >= 180){
			Saves.setUserInfoBageOn(true);
		}
	}
	
	public IEnumerator StartGame(){
		
		// Each unit is awaited in order, so config is loaded before the windows start and before
		// first-launch setup reads ConfigManager values.
		yield return StartCoroutine(ConfigManager.instance.StartUnit());
		Store.instance.StartUnit();
		
		yield return StartCoroutine(WinManager.instance.StartGame());
		// Must be set before OnApplicationFocus is called below, or its guard returns at once.
		isGameStarted = true;
		if(Saves.instance.getSessionNumber() == 1){ //первый запуск
			Saves.instance.setTutorialState(-1);
			firstLounchInit();
		}else{
			// Unity's own focus callback may have arrived before the game was started and been
			// dropped by the guard, so it is replayed here.
			OnApplicationFocus(true);
		}
	}
	
	/// <summary>
	/// Runs on the first session. It sets the coin timer and wheel and records the registration
	/// date and language. It also stores a random six-character login, which doubles as the name
	/// when none is set, then shows avatar choice.
	/// </summary>
	void firstLounchInit(){
		Saves.setCoinsGetTime();
		WheelWin.fillWheel();
		Saves.setRegistrationDate(DateTime.UtcNow.ToString());
		Debug.Log("LONFL LoadAppMediator::StartGame 3");
		///////////Регистрация//////////////
		
		Saves.instance.setLang(Localization.localCode());
		Saves.instance.setPlayerLogin(Utils.getRandomStr(6));
		if(Saves.instance.getPlayerName().Length == 0){
			Saves.instance.setPlayerName(Saves.instance.getPlayerLogin());
		}

		Saves.instance.setCountPlacesInBattlefield(ConfigManager.getStartCountPlacesInBattlefield());

		Analitycs.senEvent("Game_first_start",string.Empty,string.Empty);

		Saves.instance.setTutorialState(0);
		
		// The starting bombs and ships are granted only when the avatar window's button is
		// pressed; the bomb popup's own button then shows tutorial step 1.
		WinManager.instance.PushWin(WinType.WinTypeAvatarChoise,0,false).GetComponent<AvatarChoiseWin>().
			setBtnDelegate(delegate{
				Saves.instance.addVirtualShopItem(ConfigManager.instance.getVirtualItemForId("bomb1_1"),ConfigManager.getStartBombCount());

				GetItem bombPopup = WinManager.instance.PushWin("Prefabs/Popups/getItem",eTranslation.TranslationBottom,0,true,false).GetComponent<GetItem>();
				bombPopup.setItemId("bomb1_1");
				bombPopup.setBtnDelegate(
					delegate{
						Tutorial.ShowTutorialState(1, null);
					});

				Saves.instance.addVirtualShopItem(ConfigManager.instance.getVirtualItemForId("ship1_1"),ConfigManager.getStartMonstrCount());

				GetItem shipPopup = WinManager.instance.PushWin("Prefabs/Popups/getItem",eTranslation.TranslationBottom,0,true,false).GetComponent<GetItem>();
				shipPopup.setItemId("ship1_1");
			});
		
		Bot.CreateBot();
		
		OnApplicationFocus(true);
	}


	/// <summary>
	/// Sends each stored crash report text as an analytics event and removes it so it is not sent
	/// again on the next focus.
	/// </summary>
	void sendCrashes(){
		CrashReport[] reports = CrashReport.reports;
		foreach(CrashReport report in reports){
			Debug.Log("Old crash: " + report.text);

			Analitycs.senEvent("Crashes","crash",report.text);
			report.Remove();
		}
	}
	
	void OnApplicationFocus(bool focusStatus){

		Debug.Log("LONFL LoadAppMediator::OnApplicationFocus");
		if(!Saves.isSaveCreated() || !isGameStarted){
			return;
		}
		if(focusStatus){

			// The result is stored asynchronously; if no WebLoader exists the callback never runs
			// and the saved flag keeps its old value.
			checkVersion(delegate(bool startGame){
				Saves.setVersionIsOk(startGame);
			});

			Analitycs.senEvent("Game_start",string.Empty,string.Empty);

			Saves.instance.setAppVersion(version);

			sendCrashes();

			DateTime EndWheelDate = Saves.instance.getNextWheelSpinsAddTime();
			// Once the stored next-refill time has passed, spins and video views are reset to
			// their maximums and a new refill time is set.
			if((DateTime.UtcNow - EndWheelDate).TotalMinutes > 0){
				Saves.instance.setCountWheelSpins(ConfigManager.wheelMaxSpinCount());
				Saves.instance.setNextWheelSpinsAddTime();
				WheelWin.fillWheel();
				Saves.instance.setWatchVideoCount(ConfigManager.getMaxWatchVideoCount());
			}
			Notifications.instance.clearLocalNotifications();

			//////////////////////////////////////////////////////////////////
			EventManager.instance.addEvents();
			addEventWin();
			Saves.instance.addSessionNumber(1);
			if(ServerConnectManager.instance != null){
				ServerConnectManager.instance.GetMyBattles(delegate(bool allPlayersInfo){
					WinManager.instance.ActiveCurrent();
				});
			}
			Bot.answer();
			WinManager.instance.ActiveCurrent();
			SubscriptionCoinsInfo subData = Saves.instance.getCurrentSubscription();
			if(subData != null && subData.isReadyToGetCoins()){
				// A false result from getCoins clears the stored subscription, yet the coins popup
				// is still shown this time.
				if(!subData.getCoins()){
					Saves.instance.setCurrentSubscription(null);
				}
				GetCoins getCoins = WinManager.instance.PushWin("Prefabs/Popups/GetCoins",eTranslation.TranslationBottom,0,true,false).GetComponent<GetCoins>();
				getCoins.setCoinsCount(subData.coinsAtDay);
			}
			PrefabWorkController.loadAnimationForAveliblItems();
		}
	}
	
	/// <summary>
	/// Quit also ends the analytics session; both quit and pause(true) save through closeApp.
	/// </summary>
	void OnApplicationQuit(){
		if(!Saves.isSaveCreated() || !isGameStarted){
			return;
		}
		Analitycs.StopSession();
		closeApp();
	}
	void OnApplicationPause(bool pause){
		if(!Saves.isSaveCreated() || !isGameStarted){
			return;
		}
		if(pause){
			closeApp();
		}
	}

	/// <summary>
	/// Asks the server for the minimum version and reports through del whether this build's version
	/// is at least that. A reply with no JSON, or with no version key, counts as acceptable.
	/// </summary>
	public static void checkVersion(checkVersionDel del){
		if(WebLoader.instanse == null) {
			return;
		} 

		string url = "http://service.example/service.php";
	
		Dictionary<string,object> Dparams = new Dictionary<string, object>();
		Dparams.Add("action","get_minversion_bomboom");

		WebLoader.instanse.loadDataParam(url,Dparams, delegate(string configStr) { 
			// Text before the first brace is dropped so a prefixed reply still parses.
			int jsonStart = configStr.IndexOf("{");
			if(jsonStart < 0) {
				del.Invoke(true);
				return;
			}
			configStr = configStr.Substring(jsonStart,configStr.Length - jsonStart);
			Dictionary<string,object> jsonNode = Json.Deserialize(configStr) as Dictionary<string, object>;
			if(jsonNode != null && jsonNode.ContainsKey("version")){

				string curVersionStr = instance.version;
				string minVersionStr = jsonNode["version"].ToString();

				Debug.Log("checkVersion curVersionStr = " + curVersionStr + " minVersionStr = " + minVersionStr);

				// Both strings are expected as major.minor.patch, the middle part lying between
				// the first and last dot.
				int dotPosFirst = curVersionStr.IndexOf(".");
				int dotPosLatst = curVersionStr.LastIndexOf(".");
				int endStrPos = curVersionStr.Length;

				int curFirstver = int.Parse(curVersionStr.Substring(0,dotPosFirst));
				int curSecondver = int.Parse(curVersionStr.Substring(dotPosFirst + 1,dotPosLatst - dotPosFirst - 1));
				int curTrird = int.Parse(curVersionStr.Substring(dotPosLatst + 1,endStrPos - dotPosLatst - 1));


				dotPosFirst = minVersionStr.IndexOf(".");
				dotPosLatst = minVersionStr.LastIndexOf(".");
				endStrPos = minVersionStr.Length;

				int minfirstver = int.Parse(minVersionStr.Substring(0,dotPosFirst));
				int minSecondver = int.Parse(minVersionStr.Substring(dotPosFirst + 1,dotPosLatst - dotPosFirst - 1));
				int minTrird = int.Parse(minVersionStr.Substring(dotPosLatst + 1,endStrPos - dotPosLatst - 1));

				// Compared part by part. Current 1.2.10 against minimum 1.2.3 has equal major and
				// minor parts, then 10 >= 3 passes. 1.3.0 against 1.2.9 passes at the minor part
				// without looking at patch.
				if(curFirstver != minfirstver){
					del.Invoke(curFirstver > minfirstver);
					return;
				}else{ 
					if(curSecondver != minSecondver){
						del.Invoke(curSecondver > minSecondver);
						return;
					}else{ 
						del.Invoke(curTrird >= minTrird);
						return;
					} 
				}
			}else{ 
				del.Invoke(true);
				return;
			}
		});

	}
	
	
	/// <summary>
	/// Shows the task event window once for an event flagged new, then clears the flag so later
	/// focus calls skip it.
	/// </summary>
	public void addEventWin(){
		EventItem curEvent = EventManager.instance.getCurrentEventInfoForType("task_event",false,false);
		if(curEvent != null && curEvent.newEvent){
			WinManager.instance.PushWin(WinType.WinTypeEventTask,0,false);
			curEvent.newEvent = false;
		}
	}
	
	/// <summary>
	/// Saves events, play time and save data, then queues local reminders for coins, wheel spins,
	/// subscription coins and task or buff events.
	/// </summary>
	void closeApp(){
		Bot.scheduleAnswer();
		EventManager.instance.saveEvents();
		Saves.instance.setGameTime((Int32)gameTime);
		Saves.instance.save();
		
		DateTime time;

		// Starts from the saved coin time, or one timer period from now if that time has already
		// passed.
		time = Saves.getCoinsGetTime();
		if(time < DateTime.UtcNow){
			time = DateTime.UtcNow.AddMinutes(ConfigManager.getTimeForCoinsTimer());
		}
		// Queues 30 coin reminders one timer period apart, and any whose local hour is 23 or below
		// 9 is pushed to morning. For example, 03:40 gets 9 - 3 = 6 hours and becomes 09:40, and
		// 23:15 gets 10 hours and becomes 09:15. The shifted time becomes the base for the next
		// reminder.
		for(int i = 0;i < 30;i++){
			int hour = time.ToLocalTime().Hour;
			if(hour > 22 || hour < 9){//ночью не беспокоим
				if(hour < 9){
					time = time.AddHours(9 - hour);
				}else{
					time = time.AddHours(10);
				}
			}
			double timeSec = (time - DateTime.UtcNow).TotalSeconds;
			Notifications.instance.scheduleLocalNotification(
				string.Format(Localization.localize("str_push_get_coins"),ConfigManager.getCoinsCountForTimer()),Localization.localize("str_push_get_coins_title"),
				(int)timeSec);
			
			time = time.AddMinutes(ConfigManager.getTimeForCoinsTimer());
		}

		// A wheel reminder is queued only while spins are below maximum and the refill time is
		// still ahead.
		if(Saves.instance.getCountWheelSpins() < ConfigManager.wheelMaxSpinCount()){
			double timeSec = (Saves.instance.getNextWheelSpinsAddTime() - DateTime.UtcNow).TotalSeconds;
			if(timeSec > 0){
				Notifications.instance.scheduleLocalNotification(
					Localization.localize("str_push_wheel_spin_full"),Localization.localize("str_push_wheel_spin_full_title"),
					(int)timeSec);
			}
		}
		
		SubscriptionCoinsInfo sci = Saves.instance.getCurrentSubscription();
		if(sci != null && !sci.isReadyToGetCoins()){
			time = DateTime.UtcNow.AddSeconds(sci.timeToNextGetCoins());
			// Ten subscription reminders 12 hours apart, starting when the next coins are due,
			// with the same night shift as the coin reminders.
			for(int i = 0;i < 10;i++){
				int hour = time.ToLocalTime().Hour;
				if(hour > 22 || hour < 9){//ночью не беспокоим
					if(hour < 9){
						time = time.AddHours(9 - hour);
					}else{
						time = time.AddHours(10);
					}
				}
				double timeSec = (time - DateTime.UtcNow).TotalSeconds;
				Notifications.instance.scheduleLocalNotification(
					string.Format(Localization.localize("str_push_subscription_coins_ready"),sci.coinsAtDay),Localization.localize("str_push_subscription_coins_ready_title"),
					(int)timeSec);
					
				time = time.AddHours(12);
			}
		}
		
		// The two task_event lookups differ only in their last flag. The first reminder fires at
		// that event's start time, the second 24 hours after the other event's start, each only if
		// still in the future.
		EventItem eventInfo = EventManager.instance.getCurrentEventInfoForType("task_event",false,true);
		if(eventInfo != null){
			double timeSec = (eventInfo.startTime - DateTime.UtcNow).TotalSeconds;
			if(timeSec > 0){
				string eventGift = string.Empty;
				VirtualShopItem vsm = ConfigManager.instance.getVirtualItemForId(eventInfo.event_gift);
				// Coin gifts show the item's number times the event coefficient; other gifts show
				// the coefficient alone as the count.
				if(vsm.item_type.Equals("coin")){
					eventGift = Localization.localize("str_coins") + "x" + (vsm.item_number * ConfigManager.getTaskEventItemCountCoef()).ToString();
				}else{
					eventGift = Localization.localize("str_item_name_" + eventInfo.event_gift) + "x" + ConfigManager.getTaskEventItemCountCoef().ToString();
				}
				
				Notifications.instance.scheduleLocalNotification(
					string.Format(Localization.localize("str_push_event_spec"),eventGift,eventInfo.event_duration),Localization.localize("str_push_event_spec_title"),
					(int)timeSec);
			}
		}
		eventInfo = EventManager.instance.getCurrentEventInfoForType("task_event",false,false);
		if(eventInfo != null){
			double timeSec = (eventInfo.startTime.AddHours(24) - DateTime.UtcNow).TotalSeconds;
			if(timeSec > 0){
				string eventGift = string.Empty;
				VirtualShopItem vsm = ConfigManager.instance.getVirtualItemForId(eventInfo.event_gift);
				if(vsm.item_type.Equals("coin")){
					eventGift = Localization.localize("str_coins") + "x" + (vsm.item_number * ConfigManager.getTaskEventItemCountCoef()).ToString();
				}else{
					eventGift = Localization.localize("str_item_name_" + eventInfo.event_gift) + "x" + ConfigManager.getTaskEventItemCountCoef().ToString();
				}
				
				Notifications.instance.scheduleLocalNotification(
					string.Format(Localization.localize("str_push_event_spec"),eventGift,eventInfo.event_duration),Localization.localize("str_push_event_spec_title"),
					(int)timeSec);
			}
		}

		eventInfo = EventManager.instance.getCurrentEventInfoForType("buff_event",false,true);
		if(eventInfo != null){
			double timeSec = (eventInfo.startTime - DateTime.UtcNow).TotalSeconds;
			if(timeSec > 0){
				string mesage = Localization.localize("str_push_event_spec");
				string title = Localization.localize("str_push_event_spec_title");

				// Buff types not listed keep the generic event message and title.
				switch(eventInfo.typeId){
				case eEventItemType.event_buff_xp:
					mesage = Localization.localize("str_push_event_XP");
					title = Localization.localize("str_push_event_XP_title");
					break;
				case eEventItemType.event_buff_coins:
					mesage = Localization.localize("str_push_event_coins");
					title = Localization.localize("str_push_event_coins_title");
					break;
				case eEventItemType.event_buff_plus_step:
					mesage = Localization.localize("str_push_event_plus_step");
					title = Localization.localize("str_push_event_plus_step_title");
					break;
				}
				Notifications.instance.scheduleLocalNotification(
					string.Format(mesage,eventInfo.event_duration),title,
					(int)timeSec);
			}
		}
	}
}
