/*
 * Loads the game's JSON configurations (constants, user levels, map levels, shop items, virtual
 * items and events) into in-memory dictionaries and answers lookups on them. Each loader reads the
 * JSON text saved in PlayerPrefs under "ConfigStr" plus the config name, and falls back to a text
 * asset under Resources/Configs when that text is empty. StartUnit runs LoadConfigs first. Then,
 * if Saves reports the version is fine, it asks the server for newer copies: updateConfig compares
 * the server's modification time with the one saved under "ConfigSave" plus the name, stores newer
 * text in PlayerPrefs and queues the name. Queued configs are parsed again only when
 * ReloadNewConfigs is called. The static getters read through the singleton set in Awake, so they
 * need Awake to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using System.Text;
using UnityEngine.Networking;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;
using System.Globalization;

public class ConfigManager : MonoBehaviour
{
	/// <summary>
	/// Null until Awake has run on a ConfigManager; every static getter below dereferences it.
	/// </summary>
	public static ConfigManager instance { get { return _instance; }}
	[Tooltip("if this build is for editor then true else false")]
	public static bool isEditor = false;

	private static ConfigManager _instance;
	/// <summary>
	/// Keyed by each ShopItem's inapp_id; lookups by item_id have to scan the values instead.
	/// </summary>
	Dictionary<string,ShopItem> shopItems = new Dictionary<string,ShopItem>();
	Dictionary<string,VirtualShopItem> virtualShopItems = new Dictionary<string,VirtualShopItem>();
	/// <summary>
	/// Keyed by stage_number; levelsOrders holds the same Level objects keyed by stage_order, and
	/// addLevel and ChangeOrder keep the two in step.
	/// </summary>
	Dictionary<int,Level> levels  = new Dictionary<int, Level> ();
	Dictionary<int,Level> levelsOrders  = new Dictionary<int, Level> ();
	/// <summary>
	/// Every constant is stored as a float, whatever type its JSON value had.
	/// </summary>
	Dictionary<string,float> constants = new Dictionary<string,float>();
	Dictionary<int,UserLevel> userLevel = new Dictionary<int,UserLevel>();
    /// <summary>
    /// Names of configs whose newer text is already saved in PlayerPrefs but not yet parsed;
    /// ReloadNewConfigs drains this list.
    /// </summary>
    List<string> configsForUpdate = new List<string>();

	public List<EventItem>  events = new List<EventItem>();

	/// <summary>
	/// The last ConfigManager to wake becomes the shared instance.
	/// </summary>
	public void Awake() {
		_instance = this;
	}

    /// <summary>
    /// Requests each config independently; each answer comes back through its own callback, so
    /// downloads can finish in any order.
    /// </summary>
    void updateConfigs() {
        updateConfig("constant_config");
        updateConfig("Shop_config");
        updateConfig("user_config");
        updateConfig("event_config");
        updateConfig("wheel_config");
        updateConfig("map_config");
        updateConfig("item_config");
    }

    /// <summary>
    /// The server callback gets the server's modification time and a download link. The stored time
    /// is parsed with the same invariant "d/M/yyyy HH:mm:ss" pattern used to write it, so a saved
    /// value in any other format makes ParseExact throw. The download runs only when the server
    /// time is strictly later, so equal times skip it.
    /// </summary>
    void updateConfig(string confName) {
        ServerConnectManager.instance.updateConfig(confName, delegate(string configType, DateTime modifTime, string link) {

            DateTime mTime = DateTime.ParseExact(getConfigModifTime(configType), "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            int diff = DateTime.Compare(modifTime, mTime);
           

            if (diff > 0) {
                Analitycs.senEvent("Config_download_started", "configType", configType);
                WebLoader.instanse.loadConfig(link, delegate(string configStr) {
                    // The new time and text are saved before the name is queued, so the saved time
                    // never moves ahead without the text that came with it.
                    setConfigModifTime(configType, string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}",modifTime));
                    setConfigStr(configType, configStr);

                    // Queues the name passed in (confName), not the configType reported back, for
                    // ReloadNewConfigs to match on.
                    configsForUpdate.Add(confName);

                    Analitycs.senEvent("Config_download_finished", "configType", configType);
                });
            }
        });
    }

	/// <summary>
	/// Local configs are fully loaded before any server check, so lookups work even offline.
	/// </summary>
	public IEnumerator StartUnit() {
		yield return StartCoroutine (LoadConfigs ());

		if (Saves.getVersionIsOk()) {
            if (ServerConnectManager.instance.isConnectionOk) {
                updateConfigs();
            } else {
                // Without a connection, updateConfigs is added to
                // ServerConnectManager.loadConfigsDel and runs whenever that delegate is invoked.
                ServerConnectManager.loadConfigsDel += updateConfigs;
            }
		}
		yield return null;
	}

	/// <summary>
	/// Each loader is followed by a one-frame yield, so parsing is spread over several frames
	/// instead of one long stall.
	/// </summary>
	public IEnumerator LoadConfigs() {
		loadConstants ();
		yield return null;	
		loadUserLevels ();
		yield return null;  
		loadLevelsConfig ();
		yield return null;	
		loadShopItems ();
		yield return null;
		loadVirtualItems();
		yield return null;
		loadEventItems();
		yield return null;
	}

    /// <summary>
    /// Parses again only the configs downloaded since the last call. Names without a branch here,
    /// such as wheel_config, are logged but nothing is reloaded for them.
    /// </summary>
    public void ReloadNewConfigs() {
        foreach (string configName in configsForUpdate) {
            if (configName.Equals("map_config")) {
                loadLevelsConfig();
            } else if (configName.Equals("Shop_config")) {
                loadShopItems();
            } else if (configName.Equals("constant_config")) {
                loadConstants();
            } else if (configName.Equals("user_config")) {
                loadUserLevels();
            }else if (configName.Equals("event_config")) {
                loadEventItems();
            }else if (configName.Equals("item_config")) {
                loadVirtualItems();
            }

            Debug.Log(configName);
        }

        // Cleared after the loop, so a config queued once is parsed once per call.
        configsForUpdate.Clear();
    }

    /// <summary>
    /// When no time has been saved yet, a fixed early default is returned, so any server time later
    /// than it triggers a download.
    /// </summary>
    string getConfigModifTime(string type) {
        return PlayerPrefs.GetString("ConfigSave" + type, "01/01/1970 00:00:00");
    }

    public static void setConfigModifTime(string type, string time) {
        PlayerPrefs.SetString("ConfigSave" + type, time);
    }

    string getConfigStr(string type) {
        return PlayerPrefs.GetString("ConfigStr" + type, string.Empty);
    }

    public static void setConfigStr(string type, string str) {
        PlayerPrefs.SetString("ConfigStr" + type, str);
    }


    /// <summary>
    /// MiniJSON returns whole numbers as long, so each integer field is unboxed to long before
    /// narrowing to int; a field written with a decimal point arrives as double and the cast
    /// throws.
    /// </summary>
    void loadEventItems() {
		events.Clear();

        string str = getConfigStr("event_config");
        if (str.Length < 1) {
            TextAsset file = (TextAsset)Resources.Load("Configs/event_config");
            str = file.text;
        }

        Dictionary<string,object> data = Json.Deserialize(str) as Dictionary<string,object>;  

		// The root object must hold an "events" array; a missing key throws KeyNotFoundException.
		List<object> itemsData = (List<object>)(data["events"]);

		foreach (object item in itemsData) {
			Dictionary<string,object> itemDict = (Dictionary<string,object>)item;
			EventItem eventItem = new EventItem();
			eventItem.event_type = (string)itemDict["event_type"];
			eventItem.event_condition = (int)((long)itemDict["event_condition"]);
			eventItem.event_duration = (int)((long)itemDict["event_duration"]);

			eventItem.event_turn = (int)((long)itemDict["event_turn"]);

			eventItem.event_icon = (string)itemDict["event_icon"];
			eventItem.event_gift = (string)itemDict["event_gift"];
			eventItem.setId((string)itemDict["event_id"]);

            events.Add (eventItem);

		}
	}

	/// <summary>
	/// On the first run with no saved text, one of three bundled variants is chosen: Next(1, 4)
	/// returns 1, 2 or 3 because its upper bound is exclusive. The choice is reported to analytics
	/// and to Saves, and the chosen text is written back to PlayerPrefs, so later launches keep
	/// parsing the same variant until a download replaces it.
	/// </summary>
	void loadVirtualItems() {
		virtualShopItems.Clear();

        string str = getConfigStr("item_config"); ;
        if (str.Length < 1) {
            System.Random rnd = new System.Random();
            int ran = rnd.Next(1, 4);
            Debug.Log("item_config" + ran);
            Analitycs.senEvent("item_config" + ran, "item_config", "item_config" + ran);

            Saves.instance.setABConfigId("item_config" + ran);

            TextAsset file = (TextAsset)Resources.Load("Configs/item_config" + ran);
            str = file.text;
            setConfigStr("item_config", str);
        }

        Dictionary<string,object> data = Json.Deserialize(str) as Dictionary<string,object>;  
				
		// Items are keyed by item_id; two items with the same id make Dictionary.Add throw
		// ArgumentException and stop the load partway.
		List<object> itemsData = (List<object>)(data["virualShopItems"]);

		foreach (object item in itemsData) {
			Dictionary<string,object> itemDict = (Dictionary<string,object>)item;
			VirtualShopItem virtualItem = VirtualShopItem.fromDict(itemDict);
			virtualShopItems.Add(virtualItem.item_id,virtualItem);
		}
	}

	void loadShopItems() {
		shopItems.Clear();

        string str = getConfigStr("Shop_config");
        // Saved text that contains "lake_" is ignored in favour of the bundled asset. Unlike
        // loadLevelsConfig, the bundled text is not saved back here, so the check runs again on
        // every load.
        if (str.Length < 1 || str.Contains("lake_")) {
            TextAsset file = (TextAsset)Resources.Load("Configs/Shop_config");
            str = file.text;
        }

        Dictionary<string,object> data = Json.Deserialize(str) as Dictionary<string,object>;  

		List<object> itemsData = (List<object>)(data["shopItems"]);

		foreach (object item in itemsData) {
			Dictionary<string,object> itemDict = (Dictionary<string,object>)item;
			ShopItem shopItem = ShopItem.fromDict(itemDict);
			// Keyed by inapp_id; a duplicate inapp_id throws ArgumentException.
			shopItems.Add(shopItem.inapp_id,shopItem);
		}
	}

	void loadConstants() {
		Debug.Log ("loadConstants");
		constants.Clear ();

        string str = getConfigStr("constant_config");
        if (str.Length < 1) {
            TextAsset file = (TextAsset)Resources.Load("Configs/constant_config");
            str = file.text;
        }

        // MiniJSON only gives double for numbers written with a decimal point. A constant written
        // as a plain integer comes back as long, and the (double) unboxing throws
        // InvalidCastException.
        Dictionary<string,object> data = Json.Deserialize(str) as Dictionary<string,object>;      
		Dictionary<string,object> constantsData = (Dictionary<string,object>)(data["constants"]);

		foreach (KeyValuePair<string, object> con in constantsData) {
			// Example: "start_coins": 10.0 is stored as 10f and read back as 10 by getStartCoins.
			constants.Add(con.Key,(float)((double)con.Value));
		}
	}

	void loadUserLevels() {
		Debug.Log ("loadUserLevels");
		userLevel.Clear ();

        string str = getConfigStr("user_config");
        if (str.Length < 1) {
            TextAsset file = (TextAsset)Resources.Load("Configs/user_config");
            str = file.text;
        }

        Dictionary<string, object> data = Json.Deserialize(str) as Dictionary<string,object>;      
		// User levels are keyed by their "level" field; getLevelInfoWithBonus expects these keys
		// to run 1, 2, 3 and onward with no gaps.
		List<object> itemsData = (List<object>)(data["userLevel"]);

		foreach (object item in itemsData) {
			Dictionary<string,object> itemDict = (Dictionary<string,object>)item;

			UserLevel levelObj = new UserLevel();
			levelObj.level = (int)((long)itemDict["level"]);
			levelObj.experiense = (int)((long)itemDict["experiense"]);
			levelObj.level_bonus = (string)itemDict["level_bonus"];

			userLevel.Add(levelObj.level,levelObj);
		}
	}

	/// <summary>
	/// Only levels is cleared here; levelsOrders keeps its entries, and addLevel adds to both.
	/// </summary>
	void loadLevelsConfig() {
        string str = getConfigStr("map_config");

        levels.Clear();
        // Saved text that contains "lake_" is replaced by the bundled asset, which is then saved,
        // so later loads take the saved path.
        if (str.Length < 1 || str.Contains("lake_")) {
            TextAsset file = (TextAsset)Resources.Load("Configs/map_config");
            str = file.text;

            setConfigStr("map_config", str);
        }

        Dictionary<string,object> data = Json.Deserialize(str) as Dictionary<string,object>;      
		List<object> levelsList = (List<object>)(data["levels"]);

		foreach (object item in levelsList) {
			Dictionary<string,object> itemDict = (Dictionary<string,object>)item;
			addLevel(Level.LevelFromDict (itemDict));
		}
	}

	public int getLevelCount() {
		return levels.Count;
	}

	/// <summary>
	/// Looks up by stage_number and returns null for an unknown number instead of throwing.
	/// </summary>
	public Level getLevelForNumber(int n) {
		if (!levels.ContainsKey(n))
			return null;
		return levels[n];
	}

	/// <summary>
	/// Looks up by stage_order; null when no level has that order.
	/// </summary>
	public Level getLevelForOrder(int o) {
		if (!levelsOrders.ContainsKey(o))
			return null;
		return levelsOrders[o];
	}

	/// <summary>
	/// Adding a level whose stage_number or stage_order is already used throws ArgumentException.
	/// If only the second Add fails, the level is left in levels alone.
	/// </summary>
	public void addLevel(Level level) {
		levels.Add(level.stage_number, level);
		levelsOrders.Add(level.stage_order, level);
	}

	/// <summary>
	/// Moves the level at order from to order to, and swaps in whatever level was at to. Example:
	/// from 2, to 5, with both taken: the level at 5 gets order 2 and the level at 2 gets order 5.
	/// If to is free, from is simply vacated. A from with no level makes level null, and setting
	/// its stage_order throws.
	/// </summary>
	public void ChangeOrder(int from, int to) {
		if (from == to)
			return;

		Level level = getLevelForOrder(from);
		Level target = getLevelForOrder(to);

		levelsOrders.Remove(from);

		if (target != null) {
			levelsOrders.Remove(to);
			target.stage_order = from;
			levelsOrders.Add (from, target);
		}
		level.stage_order = to;
		levelsOrders.Add(to, level);
	}

	public Dictionary<string,VirtualShopItem> getAllVirtualItems() {
		return virtualShopItems;
	}

 	/// <summary>
 	/// Keeps items whose item_condition equals level exactly and whose price is above zero. By
 	/// default it also requires item level 1. A null types list accepts every type; otherwise
 	/// item_type must be in it.
 	/// </summary>
 	public Dictionary<string,VirtualShopItem> getVirtualItemsForLevl(int level, bool onlyFirsLevelItem = true, List<string> types = null) {
 		Dictionary<string,VirtualShopItem> retObjs = new Dictionary<string,VirtualShopItem> ();

 		foreach (KeyValuePair<string,VirtualShopItem> obj in ConfigManager.instance.virtualShopItems) {
            bool typeMatches = true;

            if (types != null) {
                typeMatches = types.Contains(obj.Value.item_type);

            } 

 			if (obj.Value.item_condition == level) {
 				if (!onlyFirsLevelItem || obj.Value.level == 1) {
 					if (obj.Value.item_price > 0 && typeMatches) {
 			 			retObjs.Add(obj.Key, obj.Value);
 					}
 				}
 			}
 		}

 		return retObjs;
 	}

	/// <summary>
	/// Keeps priced, non-obstacle items unlocked at or below level. With itemLevelCoef set, the
	/// item level times the coefficient must also not exceed level. Example: level 7 and
	/// coefficient 3 keep an item of level 2 (6 ≤ 7) and drop one of level 3 (9 &gt; 7). The
	/// default -1 turns that second check off.
	/// </summary>
	public Dictionary<string,VirtualShopItem> getVirtualItemsForLevlLess(int level, int itemLevelCoef = -1) {
		Dictionary<string,VirtualShopItem> retObjs = new Dictionary<string,VirtualShopItem> ();

		foreach (KeyValuePair<string,VirtualShopItem> obj in ConfigManager.instance.virtualShopItems) {
			if (obj.Value.item_condition <= level && !obj.Value.isObstacle) {
				if (itemLevelCoef == -1 || obj.Value.level*itemLevelCoef <= level) {
					if (obj.Value.item_price > 0) {
						retObjs.Add(obj.Key, obj.Value);
					}
				}
			}
		}

		return retObjs;
	}

	/// <summary>
	/// Falls back to id + "_1" only when the id has no underscore at all. Example: "shield" can
	/// resolve to "shield_1", but an unknown "shield_2" returns null.
	/// </summary>
	public VirtualShopItem getVirtualItemForId(string id) {
		if (!ConfigManager.instance.virtualShopItems.ContainsKey(id)) {
            int last = id.LastIndexOf("_");
            if (last < 0 && ConfigManager.instance.virtualShopItems.ContainsKey(id + "_1")) {
                return virtualShopItems[id + "_1"];
            }

			return null;
		}
		return virtualShopItems [id];
	}

 	/// <summary>
 	/// With level -1 every matching type is kept. Otherwise the item level must equal level, or be
 	/// -1, which matches any requested level. onlyWithCost set to false keeps items with price zero
 	/// or below too.
 	/// </summary>
 	public Dictionary<string,VirtualShopItem> getVirtualItemsForType(string type, bool onlyWithCost = true, int level = -1) {
 		Dictionary<string,VirtualShopItem> retObjs = new Dictionary<string,VirtualShopItem> ();

 		foreach (KeyValuePair<string,VirtualShopItem> obj in ConfigManager.instance.virtualShopItems) {
 			if (obj.Value.item_type.Equals(type)) {
 				if (!onlyWithCost || obj.Value.item_price > 0) {
 					if (level == -1 || obj.Value.level == level || obj.Value.level == -1) {
 						retObjs.Add(obj.Key, obj.Value);
 					}
 				}
 			}
 		}

 		return retObjs;
 	}

 	/// <summary>
 	/// Splits at the last underscore and adds one to the numeric suffix. Example: "sword_2" gives
 	/// level 2, prefix "sword_" and next id "sword_3", returned only if that id exists. A suffix
 	/// that is not an integer, as in "a_b", makes Int32.Parse throw FormatException.
 	/// </summary>
 	public VirtualShopItem getNextLevelVirtualItem(string id) {
		int last = id.LastIndexOf("_");
		if (last < 0) {
			return null;
		}
		int level = Int32.Parse(id.Substring(last+1, id.Length - last - 1));
		string pref = id.Substring(0, last + 1);

		string nextItemId = pref + (level + 1).ToString();
		if (virtualShopItems.ContainsKey(nextItemId)) {
			return virtualShopItems[nextItemId];
		}
		return null;
	}

 	/// <summary>
 	/// Linear scan on item_id, since the dictionary is keyed by inapp_id. When several shop items
 	/// share an item_id, whichever the enumeration yields first is returned; getShopItemsForItemId
 	/// returns all of them.
 	/// </summary>
 	public ShopItem getShopItemForItem(string id) {
 		// A null id throws on .Length; only the empty string is screened out.
 		if (id.Length == 0) {
 			return null;
		}

 		foreach (KeyValuePair<string,ShopItem> obj in shopItems) {
 			if (obj.Value.item_id.Equals(id)) {
 				return obj.Value;
 			}
 		}
 		return null;
 	}

	public ShopItem getShopItemForId(string id) {
		if (id.Length == 0) {
			return null;
		}

		
		if (!ConfigManager.instance.shopItems.ContainsKey(id)) {
			return null;
		}

		return shopItems [id];
	}

	public List<ShopItem> getAllShopItems() {
		List<ShopItem> objs = new List<ShopItem> ();

		foreach (KeyValuePair<string,ShopItem> obj in shopItems) {
			objs.Add (obj.Value);
		}

		return objs;
	}

	public List<ShopItem> getShopItemsForType(string type) {
		List<ShopItem> objs = new List<ShopItem> ();

		foreach (KeyValuePair<string,ShopItem> obj in shopItems) {
			if (obj.Value.item_type.Equals (type)) {
				objs.Add (obj.Value);
			}
		}

		return objs;
	}

	public List<ShopItem> getShopItemsForItemId(string itemId) {
		List<ShopItem> objs = new List<ShopItem> ();

		foreach (KeyValuePair<string,ShopItem> obj in shopItems) {
			if (obj.Value.item_id.Equals (itemId)) {
				objs.Add (obj.Value);
			}
		}

		return objs;
	}

	/// <summary>
	/// Returns a fixed fallback when the level has no configured entry.
	/// </summary>
	public static int getExperienseForLevel(int level) {
		if (!ConfigManager.instance.userLevel.ContainsKey(level)) {
			return 100500;
		}
		return ConfigManager.instance.userLevel [level].experiense;
	}

	public static UserLevel getInfoForLevel(int level) {
		if (!ConfigManager.instance.userLevel.ContainsKey(level)) {
			return null;
		}
		return ConfigManager.instance.userLevel [level];
	}

	/// <summary>
	/// Reads keys 1 through Count in order and keeps levels with a non-empty level_bonus. It needs
	/// the user levels numbered without gaps from 1; with levels 1, 2 and 4, for example, Count is
	/// 3, so key 3 is read and throws KeyNotFoundException.
	/// </summary>
	public static List<UserLevel> getLevelInfoWithBonus() {
		List<UserLevel> levels = new List<UserLevel>();

		for (int i = 0; i < ConfigManager.instance.userLevel.Count; i++) {
			if (ConfigManager.instance.userLevel[i+1].level_bonus.Length > 0) {
				levels.Add (ConfigManager.instance.userLevel [i+1]);
			}
		}

		return levels;
	}

	/// <summary>
	/// The getters below share one pattern: return a default when the key is missing, otherwise
	/// truncate the stored float toward zero. Some go through long first and some cast straight to
	/// int, but both drop the fraction the same way.
	/// </summary>
	public static int getPvpCoinsCost() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_coins_cost")) {
			return 1;
		}
		return (int)ConfigManager.instance.constants ["pvp_coins_cost"];
	}

	public static int getStartCoins() {
		if (!ConfigManager.instance.constants.ContainsKey("start_coins")) {
			return 10;
		}
		return (int)ConfigManager.instance.constants ["start_coins"];
	}

	/// <summary>
	/// Has no default: a missing "task_event_first_apear_time" throws KeyNotFoundException.
	/// </summary>
	public static int getTaskEventFirstApearTime() {
		return (int)((long)ConfigManager.instance.constants ["task_event_first_apear_time"]);
	}

	public static int getPVPAnswerTime() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_answer_time")) {
			return 20;
		}

		return (int)((long)ConfigManager.instance.constants ["pvp_answer_time"]);
	}

	/// <summary>
	/// Has no default either: a missing "buff_event_first_apear_time" throws KeyNotFoundException.
	/// </summary>
	public static int getBuffEventFirstApearTime() {
		return (int)((long)ConfigManager.instance.constants ["buff_event_first_apear_time"]);
	}

	public static int getTaskEventApearTime() {
		if (!ConfigManager.instance.constants.ContainsKey("task_event_apear_time")) {
			return 1440;
		}
		return (int)((long)ConfigManager.instance.constants ["task_event_apear_time"]);
	}

	public static int getBuffEventApearTime() {
		if (!ConfigManager.instance.constants.ContainsKey("buff_event_apear_time")) {
			return 1440;
		}
		return (int)((long)ConfigManager.instance.constants ["buff_event_apear_time"]);
	}

	/// <summary>
	/// Builds the key from the count. Example: vins 3 reads "oreol_3_vins", and a missing key
	/// yields 999.
	/// </summary>
	public static int getOreolVins(int vins) {
		string oreolName = "oreol_" + vins.ToString() + "_vins";

		if (!ConfigManager.instance.constants.ContainsKey(oreolName)) {
			return 999;
		}

		return (int)((long)ConfigManager.instance.constants [oreolName]);
	}

	/// <summary>
	/// Fixed value, not read from the constants.
	/// </summary>
	public static int countAroundUsersInRaiting() {
		return 5;
	}

	public static int tipHideTwoStartCount() {
		if (!ConfigManager.instance.constants.ContainsKey("tip_hide_two_start_count")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["tip_hide_two_start_count"]);
	}

	public static int tipRefreshStartCount() {
		if (!ConfigManager.instance.constants.ContainsKey("tip_refresh_start_count")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["tip_refresh_start_count"]);
	}

	public static int tipSkipStartCount() {
		if (!ConfigManager.instance.constants.ContainsKey("tip_skip_start_count")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["tip_skip_start_count"]);
	}

	public static int wheelMaxSpinCount() {
		if (!ConfigManager.instance.constants.ContainsKey("wheel_max_spin_count")) {
			return 10;
		}
		return (int)((long)ConfigManager.instance.constants ["wheel_max_spin_count"]);
	}

	public static int getMinPVPStepsCount() {
		if (!ConfigManager.instance.constants.ContainsKey("min_pvp_steps_count")) {
			return 3;
		}
		return (int)(ConfigManager.instance.constants ["min_pvp_steps_count"]);
	}

	public static int getMaxPVPStepsCount() {
		if (!ConfigManager.instance.constants.ContainsKey("max_pvp_steps_count")) {
			return 10;
		}
		return (int)(ConfigManager.instance.constants ["max_pvp_steps_count"]);
	}

	public static int getPVPStepsLevelInterval() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_steps_level_interval")) {
			return 3;
		}
		return (int)(ConfigManager.instance.constants ["pvp_steps_level_interval"]);
	}

	public static int getPVPStepsIncrement() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_steps_increment")) {
			return 1;
		}
		return (int)(ConfigManager.instance.constants ["pvp_steps_increment"]);
	}

	public static int getStartCountPlacesInBattlefield() {
		if (!ConfigManager.instance.constants.ContainsKey("start_places_battlefield_count")) {
			return 2;
		}
		return (int)((long)ConfigManager.instance.constants ["start_places_battlefield_count"]);
	}

	public static int getLevelIntervalIncreasePlacesInBattlefield() {
		if (!ConfigManager.instance.constants.ContainsKey("level_interval_increase_places_in_battlefield")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["level_interval_increase_places_in_battlefield"]);
	}

	public static int getLevelIntervalValueIncreasePlacesInBattlefield() {
		if (!ConfigManager.instance.constants.ContainsKey("level_interval_increase_value_places_in_battlefield")) {
			return 1;
		}
		return (int)((long)ConfigManager.instance.constants ["level_interval_increase_value_places_in_battlefield"]);
	}

	public static int getInventoryStartOpenSlotsCount() {
		if (!ConfigManager.instance.constants.ContainsKey("inventory_start_open_slots_count")) {
			return 4;
		}
		return (int)((long)ConfigManager.instance.constants ["inventory_start_open_slots_count"]);
	}

	public static int getInventoryLockedSlotsCount() {
		if (!ConfigManager.instance.constants.ContainsKey("inventory_locked_slots_count")) {
			return 1;
		}
		return (int)((long)ConfigManager.instance.constants ["inventory_locked_slots_count"]);
	}

	public static int getMoneyCoefForSingle() {
		if (!ConfigManager.instance.constants.ContainsKey("money_coef_for_single")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["money_coef_for_single"]);
	}

	public static int getStartMonstrCount() {
		if (!ConfigManager.instance.constants.ContainsKey("start_monstr_count")) {
			return 4;
		}
		return (int)((long)ConfigManager.instance.constants ["start_monstr_count"]);
	}

	public static int getStartBombCount() {
		if (!ConfigManager.instance.constants.ContainsKey("start_bomb_count")) {
			return 4;
		}
		return (int)((long)ConfigManager.instance.constants ["start_bomb_count"]);
	}

	public static int getPVPCoinsCoef() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_coins_coef")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_coins_coef"]);
	}

	public static int getPVPExpCoef() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_expiriens_coef")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_expiriens_coef"]);
	}

	public static int getPVPRaitingCoef() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_raiting_coef")) {
			return 10;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_raiting_coef"]);
	}

	public static int getPVPRaitingMin() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_raiting_min")) {
			return 1;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_raiting_min"]);
	}

	public static int getPVPRaitingMax() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_raiting_max")) {
			return 20;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_raiting_max"]);
	}

	public static int getCoinsCountForTimer() {
		if (!ConfigManager.instance.constants.ContainsKey("coins_count_for_timer")) {
			return 10;
		}
		return (int)((long)ConfigManager.instance.constants ["coins_count_for_timer"]);
	}

	public static int getTimeForCoinsTimer() {
		if (!ConfigManager.instance.constants.ContainsKey("time_for_coins_timer")) {
			return 180;
		}
		return (int)((long)ConfigManager.instance.constants ["time_for_coins_timer"]);
	}

	public static int getWheelDeltaLevelCoeff() {
		if (!ConfigManager.instance.constants.ContainsKey("wheel_delta_level_coeff")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["wheel_delta_level_coeff"]);
	}

	public static int getWheelItemLevelCoeff() {
		if (!ConfigManager.instance.constants.ContainsKey("wheel_item_level_coeff")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["wheel_item_level_coeff"]);
	}

	public static int getWheelItemPosibilityCoeff() {
		if (!ConfigManager.instance.constants.ContainsKey("wheel_item_posibility_coeff")) {
			return 1;
		}
		return (int)((long)ConfigManager.instance.constants ["wheel_item_posibility_coeff"]);
	}

	public static int getLastLevelTargetHint() {
		if (!ConfigManager.instance.constants.ContainsKey("last_level_target_hint")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["last_level_target_hint"]);
	}

	public static int getMaxWatchVideoCount() {
		if (!ConfigManager.instance.constants.ContainsKey("max_watch_video_count")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["max_watch_video_count"]);
	}

	public static int getTaskEventItemCountCoef() {
		if (!ConfigManager.instance.constants.ContainsKey("task_event_item_count_coef")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["task_event_item_count_coef"]);
	}

	public static int getCoinsCountForNoCoinsVideo() {
		if (!ConfigManager.instance.constants.ContainsKey("coins_count_count_for_no_coins_video")) {
			return 10;
		}
		return (int)((long)ConfigManager.instance.constants ["coins_count_count_for_no_coins_video"]);
	}

	public static int getSlotBuyCount() {
		if (!ConfigManager.instance.constants.ContainsKey("slot_buy_count")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["slot_buy_count"]);
	}

	public static int getSlotBuyCost() {
		if (!ConfigManager.instance.constants.ContainsKey("slot_buy_cost")) {
			return 200;
		}
		return (int)((long)ConfigManager.instance.constants ["slot_buy_cost"]);
	}

	public static int getEvolutionCostPercent() {
		if (!ConfigManager.instance.constants.ContainsKey("evolution_cost_percent")) {
			return 20;
		}
		return (int)((long)ConfigManager.instance.constants ["evolution_cost_percent"]);
	}


	public static int getInviteCost() {
		if (!ConfigManager.instance.constants.ContainsKey("invite_cost")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["invite_cost"]);
	}

	public static int getPvpAttackCostPercent() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_attack_cost_percent")) {
			return 10;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_attack_cost_percent"]);
	}

	public static int minLevelCoins() {
		if (!ConfigManager.instance.constants.ContainsKey("min_level_coins_reward")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["min_level_coins_reward"]);
	}

	public static int getPVPAttackTimout() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_attack_timeout")) {
			return 3600;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_attack_timeout"]);
	}

	public static int getLevelStartCost() {
		if (!ConfigManager.instance.constants.ContainsKey("level_start_cost")) {
			return 5;
		}
		return (int)((long)ConfigManager.instance.constants ["level_start_cost"]);
	}
	
	public static int getPvpDefenseWinCoins() {
		if (!ConfigManager.instance.constants.ContainsKey("pvp_defense_win_coins")) {
			return 50;
		}
		return (int)((long)ConfigManager.instance.constants ["pvp_defense_win_coins"]);
	}

	public static int getBotLevel() {
		if (!ConfigManager.instance.constants.ContainsKey("bot_level")) {
			return 25;
		}
		return (int)((long)ConfigManager.instance.constants ["bot_level"]);
	}

	public static int getBotOreol() {
		if (!ConfigManager.instance.constants.ContainsKey("bot_oreol")) {
			return 3;
		}
		return (int)((long)ConfigManager.instance.constants ["bot_oreol"]);
	}

	public static int getBotRaiting() {
		if (!ConfigManager.instance.constants.ContainsKey("bot_raiting")) {
			return 1000;
		}
		return (int)((long)ConfigManager.instance.constants ["bot_raiting"]);
	}

	public static int getBotAnswerDelay() {
		if (!ConfigManager.instance.constants.ContainsKey("bot_answer_delay")) {
			return 2;
		}
		return (int)((long)ConfigManager.instance.constants ["bot_answer_delay"]);
	}

	public static int getInviteRevard() {
		if (!ConfigManager.instance.constants.ContainsKey("invite_revard")) {
			return 50;
		}
		return (int)((long)ConfigManager.instance.constants ["invite_revard"]);
	}

	public static int getBotAnswerDelayRnd() {
		if (!ConfigManager.instance.constants.ContainsKey("bot_answer_delay_rnd")) {
			return 0;
		}
		return (int)((long)ConfigManager.instance.constants ["bot_answer_delay_rnd"]);
	}

	/// <summary>
	/// Only attack numbers 1 and 2 have configurable keys; any other number, zero or negative
	/// included, gets 1440 without a lookup.
	/// </summary>
	public static int getBotAttackDelay(int attackNumber) {
		if (attackNumber == 1) {
			if (!ConfigManager.instance.constants.ContainsKey("bot_attack_delay_1")) {
				return 30;
			}
			return (int)((long)ConfigManager.instance.constants ["bot_attack_delay_1"]);
		}
		if (attackNumber == 2) {
			if (!ConfigManager.instance.constants.ContainsKey("bot_attack_delay_2")) {
				return 1440;
			}
			return (int)((long)ConfigManager.instance.constants ["bot_attack_delay_2"]);
		}

		return 1440;
	}

	/// <summary>
	/// Components are given on a 0 to 255 scale and divided by 255f, because Unity's Color takes 0
	/// to 1. Id 0 and any id outside 1 to 6 fall to the shared default branch, which gives white
	/// (1, 1, 1).
	/// </summary>
	public static Color getOreolColor(int oreolId) {
		switch (oreolId) {
		case 0:
		default:
			return new Color (255/255f, 255/255f, 255/255f);
		case 1:
			return new Color (134/255f, 140/255f, 191/255f);
		case 2:
			return new Color (149/255f, 203/255f, 54/255f);
		case 3:
			return new Color (244/255f, 180/255f, 53/255f);
		case 4:
			return new Color (246/255f, 222/255f, 80/255f);
		case 5:
			return new Color (242/255f, 134/255f, 158/255f);
		case 6:
			return new Color (128/255f, 31/255f, 134/255f);
		}
	}
}
