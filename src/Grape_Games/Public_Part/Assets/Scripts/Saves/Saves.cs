/*
 * Keeps the player's progress in one in-memory dictionary that is read once from the PlayerPrefs
 * key "UserInfo" as JSON, changed through typed getters and setters, and written back whole by
 * save(), which also sends a copy to ServerConnectManager. Many setters only change the
 * dictionary, so their values reach disk and server only when a later call runs save(). A second
 * group of static methods keeps device-only flags, badges and timers directly in PlayerPrefs,
 * outside that JSON. Integers are stored as long, several counters pass through Crypt.EncodeL and
 * Crypt.DecodeL as strings, and times are kept as invariant "d/M/yyyy HH:mm:ss" strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using MiniJSON;

public class Saves
{
    /// <summary>
    /// The deserialized save. MiniJSON returns whole numbers as long and nested values as
    /// Dictionary&lt;string, object&gt; or List&lt;object&gt;, which is why every reader casts to
    /// those types. Several getters insert their default when a key is missing, so the dictionary
    /// gains keys simply by being read.
    /// </summary>
    Dictionary<string, object> userInfo;

    /// <summary>
    /// Backing field for the lazily built singleton; null until the first access to instance.
    /// </summary>
    private static Saves _instance = null;
    /// <summary>
    /// The first access reads "UserInfo" from PlayerPrefs, with an empty string when it is absent,
    /// and builds the instance; later accesses reuse it. Many instance methods below go through
    /// this property rather than their own field, so they act on the singleton even when called on
    /// another Saves object.
    /// </summary>
    public static Saves instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Saves(PlayerPrefs.GetString("UserInfo", string.Empty));
            }
            return _instance;
        }
    }

    /// <summary>
    /// True only when a non-empty "UserInfo" string is already in PlayerPrefs; a dictionary held in
    /// memory but never saved does not count.
    /// </summary>
    public static bool isSaveCreated()
    {
        return PlayerPrefs.GetString("UserInfo", string.Empty).Length > 0;
    }

    /// <summary>
    /// Calling getLevel after recreate inserts "Level" with an encoded 1 when the loaded data has
    /// none, so every constructed instance holds a Level key and getStrSaveNoCrypto always sends
    /// it.
    /// </summary>
    public Saves(string str)
    {
        recreate(str);
        getLevel();
    }

    /// <summary>
    /// Replaces the whole dictionary. An empty string gives an empty dictionary; so does JSON whose
    /// top level is not an object, because the "as" cast yields null, and getters then fall back to
    /// their defaults. The full string is written to the Unity log.
    /// </summary>
    public void recreate(string str)
    {
        if (str.Length == 0)
        {
            Debug.Log("Saves::recreate 1");
            userInfo = new Dictionary<string, object>();
        }
        else
        {
            Debug.Log("Saves::recreate 2 str = " + str);
            userInfo = Json.Deserialize(str) as Dictionary<string, object>;
            if (userInfo == null)
            {
                userInfo = new Dictionary<string, object>();
            }
        }
    }
    /// <summary>
    /// Writes the local copy first, then hands the server the copy with decoded fields; the
    /// PlayerPrefs value keeps the encoded strings. Setters that do not call save() depend on a
    /// later call here to be kept.
    /// </summary>
    public void save()
    {
        PlayerPrefs.SetString("UserInfo", getStrSave());
        ServerConnectManager.instance.SaveUserInfo(getStrSaveNoCrypto());
    }

    /// <summary>
    /// The dictionary serialized as it is, encoded fields included; this is the string the
    /// singleton reads back on the next start.
    /// </summary>
    string getStrSave()
    {
        return Json.Serialize(userInfo);
    }

    /// <summary>
    /// Copies the top level so the live dictionary keeps its encoded strings, then replaces only
    /// Level, OreolId and Raiting with their decoded ints, each only when the key exists. Other
    /// encoded values such as Coins, Experiense and PvPVins stay in encoded form in the result.
    /// Nested lists and dictionaries are shared with the live data, which does no harm because the
    /// copy is only serialized.
    /// </summary>
    public string getStrSaveNoCrypto()
    {

        Dictionary<string, object> m = new Dictionary<string, object>(userInfo);
        if (userInfo.ContainsKey("Level")) m["Level"] = getLevel();
        if (userInfo.ContainsKey("OreolId")) m["OreolId"] = getOreolId();
        if (userInfo.ContainsKey("Raiting")) m["Raiting"] = getRaiting();

        return Json.Serialize(m);
    }

    /// <summary>
    /// NextOreolId lives in PlayerPrefs, not in the JSON save; setPvPVins writes it whenever the
    /// OreolId goes up.
    /// </summary>
    public static void setNextOreolId(int id)
    {
        PlayerPrefs.SetInt("NextOreolId", id);
    }
    public static int getNextOreolId()
    {
        return PlayerPrefs.GetInt("NextOreolId", 0);
    }

    /// <summary>
    /// Stores the string as given in PlayerPrefs; an empty string is returned by the getter when
    /// nothing was stored.
    /// </summary>
    public static void setPVPChallenges(string s)
    {
        PlayerPrefs.SetString("PVPChallenges", s);
    }
    public static string getPVPChallenges()
    {
        return PlayerPrefs.GetString("PVPChallenges", string.Empty);
    }
    /// <summary>
    /// Compares each stored favorite's userId with uid using string Equals, which is case-sensitive
    /// and ordinal. With no favorites the loop does not run and the result is false.
    /// </summary>
    public bool isAllreadyInFavorites(string uid)
    {
        List<object> favoritesObj = getFavoritesObj();
        foreach (object o in favoritesObj)
        {
            UserInfo ui = UserInfo.fromDict((Dictionary<string, object>)o);
            if (ui.userId.Equals(uid))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Builds new UserInfo objects from the stored dictionaries on every call, so edits to the
    /// returned objects do not reach the save; addFavorites is the path that writes.
    /// </summary>
    public List<UserInfo> getFavorites()
    {
        List<UserInfo> lres = new List<UserInfo>();
        if (instance.userInfo.ContainsKey("favorites"))
        {
            List<object> l = (List<object>)instance.userInfo["favorites"];
            foreach (object o in l)
            {
                UserInfo ui1 = UserInfo.fromDict((Dictionary<string, object>)o);
                lres.Add(ui1);
            }
        }
        return lres;
    }
    /// <summary>
    /// When favorites exist this returns the stored list itself, so changes made through it change
    /// the save directly. The empty list returned when the key is missing is not attached, so
    /// anything added to it is lost.
    /// </summary>
    public List<object> getFavoritesObj()
    {
        List<object> lres = new List<object>();
        if (instance.userInfo.ContainsKey("favorites"))
        {
            return (List<object>)instance.userInfo["favorites"];
        }
        return lres;
    }

    /// <summary>
    /// Upsert by userId: the first entry with the same id is removed and the new dictionary is
    /// appended, so the list holds one entry per id and the latest addition sits last. The
    /// parameter hides the field, so the store is reached through instance. The change stays in
    /// memory until save() runs.
    /// </summary>
    public void addFavorites(UserInfo userInfo)
    {
        List<object> l;
        if (instance.userInfo.ContainsKey("favorites"))
        {
            l = (List<object>)instance.userInfo["favorites"];
            for (int i = 0; i < l.Count; i++)
            {
                UserInfo ui = UserInfo.fromDict((Dictionary<string, object>)l[i]);
                if (ui.userId.Equals(userInfo.userId))
                {
                    l.RemoveAt(i);
                    break;
                }
            }
            l.Add(userInfo.toDict());
        }
        else
        {
            l = new List<object>();
            l.Add(userInfo.toDict());
            instance.userInfo.Add("favorites", l);
        }
    }


    /// <summary>
    /// Returns unlocked items of the given type whose item_number is positive, keyed by item_id.
    /// Stored entries with zero or negative counts are skipped. Each value is a fresh object from
    /// fromDict, so edits must be written back through addVirtualShopItem or
    /// setVirtualItemUnlocked. addVirtualShopItem uses the Count of this result as the number of
    /// open slots already taken.
    /// </summary>
    public Dictionary<string, VirtualShopItem> getVirtualShopItemsForType(string type)
    {
        Dictionary<string, VirtualShopItem> virtualShopItems = new Dictionary<string, VirtualShopItem>();
        if (instance.userInfo.ContainsKey ("VirtualShopItems"))
        {
            Dictionary<string, object> d = (Dictionary<string, object>)instance.userInfo["VirtualShopItems"];
            foreach (KeyValuePair<string, object> kvp in d)
            {
                VirtualShopItem vsi = VirtualShopItem.fromDict((Dictionary<string, object>)kvp.Value);
                if (vsi.item_type.Equals (type) && (vsi.item_number > 0) && (!vsi.isItemLocked))
                {
                    virtualShopItems.Add(vsi.item_id, vsi);
                }
            }
        }
        return virtualShopItems;
    }
    /// <summary>
    /// Same scan as getVirtualShopItemsForType but keeps only locked items; setInventoryOpenSlot
    /// uses it to choose which items to unlock.
    /// </summary>
    public Dictionary<string, VirtualShopItem> getVirtualShopItemsLockedForType(string type)
    {
        Dictionary<string, VirtualShopItem> virtualShopItems = new Dictionary<string, VirtualShopItem>();
        if (instance.userInfo.ContainsKey("VirtualShopItems"))
        {
            Dictionary<string, object> d = (Dictionary<string, object>)instance.userInfo["VirtualShopItems"];
            foreach (KeyValuePair<string, object> kvp in d)
            {
                VirtualShopItem vsi = VirtualShopItem.fromDict((Dictionary<string, object>)kvp.Value);
                if (vsi.item_type.Equals(type) && (vsi.item_number > 0) && (vsi.isItemLocked))
                {
                    virtualShopItems.Add(vsi.item_id, vsi);
                }
            }
        }
        return virtualShopItems;
    }

    /// <summary>
    /// Scans the values and compares item_id instead of looking up the key, and ignores the lock
    /// flag. Returns null when no stored item has that id with a positive count.
    /// </summary>
    public VirtualShopItem getVirtualShopItem(string id)
    {
        if (instance.userInfo.ContainsKey("VirtualShopItems"))
        {
            Dictionary<string, object> d = (Dictionary<string, object>)instance.userInfo["VirtualShopItems"];
            foreach (KeyValuePair<string, object> kvp in d)
            {
                VirtualShopItem vsi = VirtualShopItem.fromDict((Dictionary<string, object>)kvp.Value);
                if (vsi.item_id.Equals(id) && (vsi.item_number > 0))
                {
                    return vsi;
                }
            }
        }
        return null;
    }

	/// <summary>
	/// Unlocked items of every type with a positive count; a fresh dictionary is built on each
	/// call.
	/// </summary>
	public Dictionary<string, VirtualShopItem> getVirtualShopItems()
	{
        Dictionary<string, VirtualShopItem> virtualShopItems = new Dictionary<string, VirtualShopItem>();
        if (instance.userInfo.ContainsKey("VirtualShopItems"))
        {
            Dictionary<string, object> d = (Dictionary<string, object>)instance.userInfo["VirtualShopItems"];
            foreach (KeyValuePair<string, object> kvp in d)
            {
                VirtualShopItem vsi = VirtualShopItem.fromDict((Dictionary<string, object>)kvp.Value);
                if ((!vsi.isItemLocked) && (vsi.item_number>0))
                {
                    virtualShopItems.Add(vsi.item_id, vsi);
                }
            }
        }
        return virtualShopItems;
	}
    /// <summary>
    /// Locked items of every type with a positive count; the counterpart of getVirtualShopItems.
    /// </summary>
    public Dictionary<string, VirtualShopItem> getVirtualShopItemsLocked()
    {
        Dictionary<string, VirtualShopItem> virtualShopItems = new Dictionary<string, VirtualShopItem>();
        if (instance.userInfo.ContainsKey("VirtualShopItems"))
        {
            Dictionary<string, object> d = (Dictionary<string, object>)instance.userInfo["VirtualShopItems"];
            foreach (KeyValuePair<string, object> kvp in d)
            {
                VirtualShopItem vsi = VirtualShopItem.fromDict((Dictionary<string, object>)kvp.Value);
                if ((vsi.isItemLocked) && (vsi.item_number > 0))
                {
                    virtualShopItems.Add(vsi.item_id, vsi);
                }
            }
        }
        return virtualShopItems;
    }

    /// <summary>
    /// Return codes: 0 for null input, 1 when a "coin" item was turned into coins, 2 when an
    /// existing stack changed or a new item got an open slot, 3 when a new item was stored locked.
    /// A count of 0 means use vsi.item_number; any other count is used instead, and a negative
    /// count on an existing stack subtracts. Every non-null path ends in save().
    /// </summary>
    public int addVirtualShopItem(VirtualShopItem vsi, int count=0)
    {   
        if (vsi == null) return 0;
        // Coin items never enter the inventory; addCoins already saves through setCoins, then save
        // runs once more. This check uses "coin", while addShopItem checks "coins".
        if (vsi.item_type.Equals("coin"))
        {
            addCoins(vsi.item_number);
            save();
            return 1;
        }
        
        Dictionary<string, object> virtualShopItems;
        // Creates and attaches the container on first use so both branches below can write into
        // it.
        if (instance.userInfo.ContainsKey("VirtualShopItems"))
        {
            virtualShopItems = (Dictionary<string, object>)instance.userInfo["VirtualShopItems"];
        }
        else
        {
            virtualShopItems = new Dictionary<string, object>();
            instance.userInfo.Add("VirtualShopItems", virtualShopItems);
        }
        bool isLocked=false;
        // Existing stack: with 2 stored and vsi.item_number 3, count 0 gives 5; count -2 gives 0,
        // which removes the entry. The lock flag is kept, no badge is set, and the result is 2
        // even when the stack is locked.
        if (virtualShopItems.ContainsKey(vsi.item_id))
        {
            VirtualShopItem vsi1 = VirtualShopItem.fromDict((Dictionary<string, object>)virtualShopItems[vsi.item_id]);
            if (count == 0)
                vsi1.item_number = vsi1.item_number + vsi.item_number;
            else
                vsi1.item_number = vsi1.item_number + count;
            virtualShopItems[vsi.item_id] = vsi1.toDict();
            isLocked = vsi1.isItemLocked;
            if (vsi1.item_number <= 0)
            {
                virtualShopItems.Remove(vsi.item_id);
            }
            save();
            return 2;
        }
        else
        {
            // The toDict/fromDict round trip makes a separate object, so setting the count or lock
            // flag does not change the caller's vsi.
            VirtualShopItem vsi1 = VirtualShopItem.fromDict(vsi.toDict());
            if (count != 0) vsi1.item_number = count;
            // The new item is locked when unlocked items of its type already fill the open slots.
            // With 3 open slots and 3 unlocked ships of positive count, a new ship is stored
            // locked and the result is 3; with 2 it is unlocked and the result is 2.
            // getInventoryOpenSlot may first create the slot count, which itself saves.
            vsi1.isItemLocked = getVirtualShopItemsForType(vsi.item_type).Count >= instance.getInventoryOpenSlot(vsi.item_type);
            isLocked = vsi1.isItemLocked;
            virtualShopItems.Add(vsi1.item_id, vsi1.toDict());
            // Only unlocked new items of type "bomb" or "ship" raise their own badges; other types
            // only get the user-info badge below.
            if (!isLocked)
            {
                if (vsi.item_type.Equals("bomb"))
                {
                    setBombBageOn(true);
                }
                else if (vsi.item_type.Equals("ship"))
                {
                    setShipBageOn(true);
                }
            }
        }
        // Only the new-item branch reaches this point, because the existing-stack branch returns
        // early.
        if (!isLocked)
        {
            setUserInfoBageOn(true);
        }
        save();
        return isLocked ? 3 : 2;
    }

    /// <summary>
    /// Sets isItemLocked to the opposite of unlocked and saves, only when the id is stored; pass
    /// false to lock. For an unknown id nothing is saved, though an empty container may have been
    /// attached in memory.
    /// </summary>
    public void setVirtualItemUnlocked(string id, bool unlocked = true)
    {
        Dictionary<string, object> virtualShopItems;
        if (instance.userInfo.ContainsKey("VirtualShopItems"))
        {
            virtualShopItems = (Dictionary<string, object>)instance.userInfo["VirtualShopItems"];
        }
        else
        {
            virtualShopItems = new Dictionary<string, object>();
            instance.userInfo.Add("VirtualShopItems", virtualShopItems);
        }

        if (virtualShopItems.ContainsKey(id))
        {
            VirtualShopItem vsi1 = VirtualShopItem.fromDict((Dictionary<string, object>)virtualShopItems[id]);
            vsi1.isItemLocked = !unlocked;
            virtualShopItems[id] = vsi1.toDict();
            save();
        }
    }

    /// <summary>
    /// Returns every stored shop item whatever its count or type. addShopItem stores each entry
    /// under its own item_id, so the keys of the result match the store.
    /// </summary>
    public Dictionary<string, ShopItem> getShopItems()
    {
        Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>();
        if (instance.userInfo.ContainsKey("shopItems"))
        {
            Dictionary<string, object> d = (Dictionary<string, object>)instance.userInfo["shopItems"];
            foreach (KeyValuePair<string, object> kvp in d)
            {
                ShopItem si = ShopItem.fromDict((Dictionary<string, object>)kvp.Value);
                shopItems.Add(si.item_id, si);
            }
        }
        return shopItems;
    }

    /// <summary>
    /// A "coins" item adds count to the coins, not item_number, so a count of 0 adds nothing;
    /// "subs_coins" returns without storing anything. Any other type sets the user-info badge
    /// first, then merges the count as addVirtualShopItem does, but without locks and without
    /// removing stacks that fall to zero or below. Ends with save().
    /// </summary>
    public void addShopItem(ShopItem si, int count=0)
    {
        if (si == null) return;
        if (si.item_type.Equals("coins"))
        {
            addCoins(count);
            return;
        }
        else if(si.item_type.Equals("subs_coins"))
        {
            return;
        }
        setUserInfoBageOn(true);
        Dictionary<string, object> shopItems;
        if (instance.userInfo.ContainsKey("shopItems"))
        {
            shopItems = (Dictionary<string, object>)instance.userInfo["shopItems"];
        }
        else
        {
            shopItems = new Dictionary<string, object>();
            instance.userInfo.Add("shopItems", shopItems);
        }
        if (shopItems.ContainsKey(si.item_id))
        {
            ShopItem si1 = ShopItem.fromDict((Dictionary<string, object>)shopItems[si.item_id]);
            if (count == 0)
                si1.item_number = si1.item_number + si.item_number;
            else
                si1.item_number = si1.item_number + count;
            shopItems[si.item_id] = si1.toDict();
        }
        else
        {
            ShopItem si1 = ShopItem.fromDict(si.toDict());
            if (count != 0) si1.item_number = count;
            shopItems.Add(si1.item_id, si1.toDict());
        }
        save();
    }

    /// <summary>
    /// One PlayerPrefs flag per tutorial step number; the getter treats only the value 1 as shown.
    /// </summary>
    public void setAdditionalTutorialStepShowed(int t)
    {
        PlayerPrefs.SetInt ("AdditionalTutorialStepShowed_"+t.ToString(),1);
    }
    public bool getAdditionalTutorialStepShowed(int t)
    {
        return PlayerPrefs.GetInt("AdditionalTutorialStepShowed_" + t.ToString(), 0)==1;
    }
    /// <summary>
    /// One-way flags kept in PlayerPrefs; no method here clears them.
    /// </summary>
    public static void setPvpTutorialComplited()
    {
        PlayerPrefs.SetInt("PvpTutorialComplited", 1);
    }
    public static bool getPvpTutorialComplited()
    {
        return PlayerPrefs.GetInt("PvpTutorialComplited", 0)==1;
    }
    public static  void setTutorialComplited()
	{
        PlayerPrefs.SetInt("TutorialComplited", 1);
	}
	public static bool getTutorialComplited()
	{
        return PlayerPrefs.GetInt("TutorialComplited", 0) == 1;
	}


    /// <summary>
    /// Flushes PlayerPrefs at once with Save, unlike most setters here, so the state is written to
    /// disk immediately.
    /// </summary>
    public  void setTutorialState(int state)
    {
        Debug.Log("setTutorialState = " + state);
        PlayerPrefs.SetInt("TutorialState", state);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// A state that was never set reads as 1.
    /// </summary>
    public  int getTutorialState()
    {
        return PlayerPrefs.GetInt("TutorialState", 1);
    }

    /// <summary>
    /// Both checks use the same counter with thresholds 17 and 23, so a state of 20 counts as
    /// offline complete but not online complete.
    /// </summary>
    public bool isTutorialOfflineComplited()
    {
        return getTutorialState()>=17;
    }
    public bool isTutorialOnlineComplited()
    {
        return getTutorialState() >= 23;
    }

    #region boost
    /// <summary>
    /// Stored in userInfo as UTC, so it goes to the server on the next save(); until then it is
    /// only in memory. The format string must match the ParseExact pattern in the getter.
    /// </summary>
    public void setLastLevelCompliteTime(int levelNumber)
    {
        string key = "LastLevelCompliteTime_" + levelNumber.ToString();
        string strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", DateTime.UtcNow);
        if (instance.userInfo.ContainsKey(key))
        {
            instance.userInfo[key] = strTime;
        }
       else
        {
            instance.userInfo.Add(key, strTime);
        }
    }
    /// <summary>
    /// Returns 1970-01-01 when the level was never recorded, so elapsed-time checks treat it as
    /// long ago. ParseExact throws if the stored string does not match the pattern.
    /// </summary>
    public DateTime getLastLevelCompliteTime(int levelNumber)
    {
        string key = "LastLevelCompliteTime_" + levelNumber.ToString();
        if (instance.userInfo.ContainsKey(key))
        {
            return DateTime.ParseExact((string)instance.userInfo[key], "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            return new DateTime(1970, 1, 1, 0, 0, 0);
        }
    }
    #endregion

    #region additional time
    /// <summary>
    /// Device-only, one PlayerPrefs key per challenge id, flushed at once. The time is formatted as
    /// passed, with no conversion to UTC, so callers must compare it with a time of the same kind.
    /// </summary>
    public void setBotAnswerTime(string challengeId, DateTime time)
    {
        string strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", time);
        PlayerPrefs.SetString("BotAnswerTime_" + challengeId, strTime);
        PlayerPrefs.Save();
    }
   /// <summary>
   /// Returns 1970-01-01 when no time is stored, the same default as the other time getters.
   /// </summary>
   public DateTime getBotAnswerTime(string challengeId)
   {
       string strTime = PlayerPrefs.GetString("BotAnswerTime_" + challengeId, string.Empty); 
       if(strTime.Length>0)
       {
           return DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
       }
       else
       {
           return new DateTime(1970,1,1,0,0,0);
       }
   }
   /// <summary>
   /// After removal the getter returns its 1970 default again; the deletion is flushed at once.
   /// </summary>
   public  void removeBotAnswerTime(string challengeId)
   {
       PlayerPrefs.DeleteKey("BotAnswerTime_" + challengeId);
       PlayerPrefs.Save();
   }
    #endregion

    /// <summary>
    /// Negative values lower the count; the setter clamps at 0. With 1 stored, adding -3 stores 0.
    /// </summary>
    public void addWatchVideoCount(int i)
    {
        setWatchVideoCount(getWatchVideoCount() + i);
    }
    /// <summary>
    /// Clamps negative input to 0 and stores a long; nothing is saved here.
    /// </summary>
    public void setWatchVideoCount(int i)
    {
        if(i<0)
        {
            i = 0;
        }
        string key="WatchVideoCount";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)i;
        }
        else
        {
            userInfo.Add(key, (long)i);
        }
    }
    /// <summary>
    /// A missing key is filled with ConfigManager.getMaxWatchVideoCount(), so a new save starts at
    /// that maximum rather than at 0.
    /// </summary>
    public int getWatchVideoCount()
    {
        string key = "WatchVideoCount";
        if (!userInfo.ContainsKey(key))
        {
            userInfo.Add(key, (long)ConfigManager.getMaxWatchVideoCount());
        }

        return  (int)((long)userInfo[key]);

    }

    /// <summary>
    /// One flag per bot index, stored as 1; no method here sets it back to 0.
    /// </summary>
    public void setBotAlreadyAttacked(int i)
    {
        string key = "BotAlreadyAttacked"+ i.ToString();
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)1;
        }
        else
        {
            userInfo.Add(key, (long)1);
        }
    }
    public bool getBotAlreadyAttacked(int i)
    {
        string key = "BotAlreadyAttacked" + i.ToString();
        if (userInfo.ContainsKey(key))
        {
            return (int) ((long) userInfo[key]) == 1;
        }
        return false;
    }

    #region boost
    /// <summary>
    /// Device-only PlayerPrefs time per attack id, formatted as passed and flushed at once.
    /// </summary>
    public void setBotAttackTime(int attackId, DateTime time)
    {
        string strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", time);
        PlayerPrefs.SetString("BotAttackTime_" + attackId.ToString(), strTime);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Returns 1970-01-01 when no time is stored for this attack.
    /// </summary>
    public DateTime getBotAttackTime(int attackId)
    {
        string strTime = PlayerPrefs.GetString("BotAttackTime_" + attackId.ToString(), string.Empty);
        if (strTime.Length > 0)
        {
            return DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            return new DateTime(1970, 1, 1, 0, 0, 0);
        }
    }
    /// <summary>
    /// Deletes the key and flushes, so the getter returns its 1970 default again.
    /// </summary>
    public void removeBotAttackTime(int attackId)
    {
      PlayerPrefs.DeleteKey("BotAttackTime_" + attackId.ToString());
      PlayerPrefs.Save();
    }
    #endregion

    /// <summary>
    /// Items whose isOld() is true are dropped, then the new list replaces the old one, so events
    /// not passed in are forgotten. The change stays in memory until save().
    /// </summary>
    public void setEventsInfo(List<EventItem> eventsInfo)
    {
        List<object> l_o = new List<object>();
        for(int i=0;i<eventsInfo.Count;i++)
        {
            if(!eventsInfo[i].isOld())
            {
               l_o.Add(eventsInfo[i].toDictForSave());
            }

        }

        if (!userInfo.ContainsKey("CurrentEventInfo"))
        {
            instance.userInfo.Add("CurrentEventInfo", l_o);
        }
        else
        {
            instance.userInfo["CurrentEventInfo"] = l_o;
        }
    }
    /// <summary>
    /// Entries for which fromDictForSave returns null are skipped; the others keep their stored
    /// order.
    /// </summary>
    public List<EventItem> getEventsInfo()
    {
        if(userInfo.ContainsKey("CurrentEventInfo"))
        {
            List<object> l_o = (List<object>)userInfo["CurrentEventInfo"];
            List<EventItem> l_ei = new List<EventItem>();
            for (int i = 0; i < l_o.Count;i++ )
            {
                EventItem ei1 = EventItem.fromDictForSave((Dictionary<string, object>)l_o[i]);
                if(ei1!=null)
                l_ei.Add(ei1);
            }
            return l_ei;
        }
        return new List<EventItem>();
    }

    //session time
    public void addSessionNumber(int count)
    {
        // getSessionNumber defaults to 1, so adding 1 to a new save stores 2.
        setSessionNumber(getSessionNumber() + count);
    }
    /// <summary>
    /// Stores the session number as a long; nothing is saved here.
    /// </summary>
    public void setSessionNumber(int sessionNumber)
    {
        if (userInfo.ContainsKey("SessionNumber"))
        {
            userInfo["SessionNumber"] = (long)sessionNumber;
        }
        else
        {
            userInfo.Add("SessionNumber", (long)sessionNumber);
        }
    }
    /// <summary>
    /// Returns 1 when missing without storing it.
    /// </summary>
    public int getSessionNumber()
    {
        if (!userInfo.ContainsKey("SessionNumber"))
        {
            return 1;
        }
        return (int)((long)userInfo["SessionNumber"]);
    }

    /// <summary>
    /// Returns null when no subscription is stored. The key is spelled "CurrentSuscription" and
    /// must match in this getter and its setter.
    /// </summary>
    public SubscriptionCoinsInfo getCurrentSubscription()
    {
        if (!userInfo.ContainsKey("CurrentSuscription"))
        {
            return null;
        }
        return SubscriptionCoinsInfo.fromDict((Dictionary<string, object>)userInfo["CurrentSuscription"]);
    }
    /// <summary>
    /// Passing null removes the stored subscription; otherwise it is replaced. Nothing is saved
    /// here.
    /// </summary>
    public void setCurrentSubscription(SubscriptionCoinsInfo subs)
    {
        if (subs == null)
        {
            if (userInfo.ContainsKey("CurrentSuscription"))
            {
                userInfo.Remove("CurrentSuscription");
            }
            return;
        }
        if (userInfo.ContainsKey("CurrentSuscription"))
        {
            userInfo["CurrentSuscription"] = subs.toDict();
        }
        else
        {
            userInfo.Add("CurrentSuscription", subs.toDict());
        }
    }

    /// <summary>
    /// Decodes fresh WheelSector objects on each call; edits reach the save only through
    /// setWheelSectors.
    /// </summary>
    public List<WheelSector> getWheelSectors()
    {
        List<WheelSector> lres = new List<WheelSector>();
        if (instance.userInfo.ContainsKey("WheelSectorItems"))
        {
            List<object> l = (List<object>)instance.userInfo["WheelSectorItems"];
            foreach (object o in l)
            {
                lres.Add(WheelSector.fromDict((Dictionary<string, object>)o));
            }
        }
        return lres;
    }

    /// <summary>
    /// Replaces the whole list with the given sectors; unlike setPvpShipsDisposal it does not save.
    /// </summary>
    public void setWheelSectors(List<WheelSector> ws)
    {
        if (userInfo.ContainsKey("WheelSectorItems"))
        {
            userInfo.Remove("WheelSectorItems");
        }
        List<object> l = new List<object>();
        foreach (WheelSector w in ws)
        {
            l.Add(w.toDict());
        }
        userInfo.Add("WheelSectorItems", l);
    }

    /// <summary>
    /// Decodes fresh ShipMapData objects on each call; an empty list means none stored.
    /// </summary>
    public List<ShipMapData> getPvpShipsDisposal()
    {
        List<ShipMapData> lres = new List<ShipMapData>();
        if (instance.userInfo.ContainsKey("PvpShipsDisposal"))
        {
            List<object> l = (List<object>)instance.userInfo["PvpShipsDisposal"];
            foreach (object o in l)
            {
                lres.Add(ShipMapData.fromDict((Dictionary<string, object>)o));
            }
        }
        return lres;
    }

    /// <summary>
    /// Replaces the whole list and saves immediately.
    /// </summary>
    public void setPvpShipsDisposal(List<ShipMapData> d)
    {
        if (userInfo.ContainsKey("PvpShipsDisposal"))
        {
            userInfo.Remove("PvpShipsDisposal");
        }
        List<object> l = new List<object>();
        foreach (ShipMapData w in d)
        {
            l.Add(w.toDict());
        }
        userInfo.Add("PvpShipsDisposal", l);
        save();
    }


    /// <summary>
    /// Only a setter; the value enters the JSON on the next save().
    /// </summary>
    public  void setAppVersion(string AppVersion)
    {
        string key="AppVersion";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = AppVersion;
        }
        else
        {
            userInfo.Add(key, AppVersion);
        }

    }

    // game time
    public void addGameTime(int second)
    {
        // Seconds accumulate in an int in memory; a missing counter starts at 0 through
        // getGameTime.
        setGameTime(getGameTime() + second);
    }
    public void setGameTime(int second)
    {
        if (userInfo.ContainsKey("GameTime"))
        {
            userInfo["GameTime"] = (long)second;
        }
        else
        {
            userInfo.Add("GameTime", (long)second);
        }
    }
    /// <summary>
    /// Inserts 0 when the counter is missing.
    /// </summary>
    public int getGameTime()
    {
        if (!userInfo.ContainsKey("GameTime"))
        {
            userInfo.Add("GameTime", (long)0);
        }
        return (int)((long)userInfo["GameTime"]);
    }

    //level try
    public  void setLevelTry(int level)
    {
        // Marks a level as tried by storing 1; no method here clears it.
        string key="LevelTry_"+level.ToString();
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)1;
        }
        else
        {
            userInfo.Add(key, (long)1);
        }
    }
    public bool getLevelTry(int level)
    {
        string key = "LevelTry_" + level.ToString();
        int t = 0;
        if (userInfo.ContainsKey(key))
        {
            t = (int)((long)userInfo[key]);
        }
        return t > 0;
    }

    //last level gamed
    public void setLastLevelGamed(int level)
    {
        // The last level played is a plain long; the getter defaults to 1.
        string key = "LastLevelGamed";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)level;
        }
        else
        {
            userInfo.Add(key, (long)level);
        }
    }
    public int getLastLevelGamed()
    {
        string key = "LastLevelGamed";
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key]);
        }
        return 1;
    }

    /// <summary>
    /// Overwrites the stored stars with the given value even when it is lower than before.
    /// </summary>
    public  void setLevelStar(int level, int star)
    {
        string key = "LevelStar_" + level.ToString();
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)star;
        }
        else
        {
            userInfo.Add(key, (long)star);
        }
    }
    /// <summary>
    /// Returns 0 when the level has no stored stars.
    /// </summary>
    public  int getLevelStar(int level)
    {
        string key = "LevelStar_" + level.ToString();
        int t = 0;
        if (userInfo.ContainsKey(key))
        {
            t = (int)((long)instance.userInfo[key]);
        }
        return t;
    }

    /// <summary>
    /// Completion flag per level, stored as 1; getLastComplitedLevel reads these flags in order.
    /// </summary>
    public  void setLevelComplited(int level)
    {
        string key = "LevelComplited_" + level.ToString();
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)1;
        }
        else
        {
            userInfo.Add(key, (long)1);
        }
    }
    public  bool getLevelComplited(int level)
    {
        string key = "LevelComplited_" + level.ToString();
        int t = 0;
        if (userInfo.ContainsKey(key))
        {
            t = (int)((long)instance.userInfo[key]);
        }
        return t > 0;
    }
    /// <summary>
    /// Counts only the unbroken run from level 1: with 5 levels and levels 1, 2 and 4 complete it
    /// returns 2; with none it returns 0; with all it returns the level count.
    /// </summary>
    public int getLastComplitedLevel()
    {
        int lastComplited=0;
        for(int i=0;i< ConfigManager.instance.getLevelCount();i++)
        {
            if(!getLevelComplited(i+1))
            {
                return lastComplited;
            }
            lastComplited=(i+1);
        }
        return lastComplited;
    }

    #region количество слотов в инвенторе
    /// <summary>
    /// Stores the new slot count, then unlocks up to ConfigManager.getSlotBuyCount() locked items
    /// of this type in dictionary order, each through setVirtualItemUnlocked which saves, then
    /// saves once more. The loop walks the separate dictionary returned by
    /// getVirtualShopItemsLockedForType, so writing the stored items back during the loop is
    /// allowed. With 2 locked ships and a buy count of 1, only the first one enumerated is
    /// unlocked.
    /// </summary>
    public  void setInventoryOpenSlot(string type, int slotCount)
    {
        string key = "InventoryOpenSlot"+type;
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = Crypt.EncodeL(slotCount);
        }
        else
        {
            userInfo.Add(key, Crypt.EncodeL(slotCount));
        }

        Dictionary<string, VirtualShopItem> lockedItems = instance.getVirtualShopItemsLockedForType(type);
        int countUnlocked = 0;
        foreach(KeyValuePair<string, VirtualShopItem> kvp in lockedItems)
        {
            if (countUnlocked < ConfigManager.getSlotBuyCount())
            {
                setVirtualItemUnlocked(kvp.Key);
            }
            countUnlocked++;
        }
        save();
    }
    /// <summary>
    /// With 4 open slots, adding 2 stores 6; when the key is missing the getter first stores the
    /// start count and saves.
    /// </summary>
    public  void addInventoryOpenSlot(string type, int slotCount)
    {
        setInventoryOpenSlot(type, getInventoryOpenSlot(type)+ slotCount);
    }
    /// <summary>
    /// A missing key makes this read call setInventoryOpenSlot with the start count, which also
    /// unlocks items and saves, so reading can write.
    /// </summary>
    public  int getInventoryOpenSlot(string type)
    {
        string key = "InventoryOpenSlot"+type;
        if (!userInfo.ContainsKey(key))
        {
            setInventoryOpenSlot(type, ConfigManager.getInventoryStartOpenSlotsCount());
        }


        return (int)Crypt.DecodeL((string)userInfo[key]);
    }
    #endregion

    #region колличнство мест в стартовой рансановке
    /// <summary>
    /// Encoded and kept in memory only; setLevel overwrites it whenever the level rises.
    /// </summary>
    public  void setCountPlacesInBattlefield(int slotCount)
    {
        string key = "CountPlacesInBattlefield";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = Crypt.EncodeL(slotCount);
        }
        else
        {
            userInfo.Add(key, Crypt.EncodeL(slotCount));
        }
    }
    /// <summary>
    /// Inserts ConfigManager.getStartCountPlacesInBattlefield() when the key is missing.
    /// </summary>
    public  int getCountPlacesInBattlefield()
    {
        string key = "CountPlacesInBattlefield";
        if (!userInfo.ContainsKey(key))
        {
            setCountPlacesInBattlefield(ConfigManager.getStartCountPlacesInBattlefield());
        }


        return (int)Crypt.DecodeL((string)userInfo[key]);
    }
    #endregion

    #region рейтинг
    /// <summary>
    /// Clamps negative ratings to 0 before encoding.
    /// </summary>
    public  void setRaiting(int newRaiting)
    {
        string key = "Raiting";
        if (newRaiting < 0) newRaiting = 0;
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = Crypt.EncodeL(newRaiting);
        }
        else
        {
            userInfo.Add(key, Crypt.EncodeL(newRaiting));
        }
    }
    /// <summary>
    /// A missing key stores -1; since setRaiting clamps at 0, -1 can only come from this default.
    /// getStrSaveNoCrypto sends the decoded value.
    /// </summary>
    public  int getRaiting()
    {
        string key = "Raiting";
        if (!userInfo.ContainsKey(key))
        {
            userInfo.Add(key, Crypt.EncodeL(-1));
        }

        return (int)Crypt.DecodeL((string)userInfo[key]);
    }
    #endregion

    #region опыт
    /// <summary>
    /// Plain string, not encoded, and not saved here.
    /// </summary>
    public void setPushToken(string newPushToken)
    {
        string key = "PushToken";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = newPushToken;
        }
        else
        {
            userInfo.Add(key, newPushToken);
        }

    }
    /// <summary>
    /// Returns true when at least one level was gained.
    /// </summary>
    public bool addExperiense(int addExperiense)
    {
        return setExperiense(getExperiense() + addExperiense);
    }
    /// <summary>
    /// Moves experience into levels while it covers the next requirement: at level 1, needing 100
    /// for level 2 and 200 for level 3, setting 350 leaves 250 at level 2, then 50 at level 3,
    /// stores 50 and returns true. Each step goes through addLevel and setLevel, which also updates
    /// battlefield places. The loop ends only once the remainder is below the next requirement.
    /// Nothing is saved here.
    /// </summary>
    public  bool setExperiense(int newExperiense)
    {
        string key = "Experiense";
        bool levelUp = false;

        while (newExperiense>= ConfigManager.getExperienseForLevel(getLevel() + 1))
        {
            newExperiense = newExperiense - ConfigManager.getExperienseForLevel(getLevel() + 1);
            addLevel(1);
            int level=getLevel();
            Analitycs.senEvent("Level_up", "level_number", level.ToString());
            // Extra analytics events only for levels 2, 3, 5 and 10, besides the general event
            // sent for every level.
            if (level == 2 || level == 3 || level == 5 || level == 10)
            {
                Analitycs.senEvent("Level_up_" + level.ToString(), "level_number", level.ToString());

                Dictionary<string, object> p = new Dictionary<string, object>();
                p.Add("level", level);
                Analitycs.senEventToPayementAnalitics("Level_up_" + level.ToString(), p);

            }
            UserLevel ul = ConfigManager.getInfoForLevel(level);
            levelUp = true;

        }

        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = Crypt.EncodeL(newExperiense);
        }
        else
        {
            userInfo.Add(key, Crypt.EncodeL(newExperiense));
        }

        return levelUp;
    }
    public  int getExperiense()
    {
        string key = "Experiense";
        if (userInfo.ContainsKey(key))
        {
            return (int)Crypt.DecodeL((string)userInfo[key]);
        }
        return 0;
    }
    #endregion

    #region монетки
    /// <summary>
    /// Negative values subtract; the setter clamps at 0 and saves.
    /// </summary>
    public  void addCoins(int addCoins)
    {
        setCoins(getCoins() + addCoins);
    }

    /// <summary>
    /// Clamps and saves on every call, so each change writes PlayerPrefs and sends a copy to the
    /// server.
    /// </summary>
    public  void setCoins(int newCoins)
    {
        if (newCoins < 0) newCoins = 0;

        if (userInfo.ContainsKey("Coins"))
        {
            userInfo["Coins"] = Crypt.EncodeL(newCoins);
        }
        else
        {
            userInfo.Add("Coins", Crypt.EncodeL(newCoins));
        }
        save();
    }
    /// <summary>
    /// A missing key is filled with ConfigManager.getStartCoins(), kept in memory until the next
    /// save.
    /// </summary>
    public  int getCoins()
    {

        if (!userInfo.ContainsKey("Coins"))
        {
            userInfo.Add("Coins", Crypt.EncodeL(ConfigManager.getStartCoins()));
        }

        return (int)Crypt.DecodeL((string)userInfo["Coins"]);
    }

    #endregion

    #region кубки
    /// <summary>
    /// Adds wins through setPvPVins so the OreolId check runs on every change.
    /// </summary>
    public  void addPvPVins(int addPvPVins)
    {
        setPvPVins(getPvPVins() + addPvPVins);
    }

    /// <summary>
    /// The OreolId rises by at most one per call, and only while it is below 6. With id 2,
    /// getOreolVins(3) of 10 and new wins of 12, the id becomes 3 and NextOreolId becomes 3; if 12
    /// also met the next threshold, another call is needed. Wins are then stored and saved.
    /// </summary>
    public  void setPvPVins(int newPvPVins)
    {
        if (getOreolId() < 6)
        {
            int need_vins = ConfigManager.getOreolVins(getOreolId() + 1);
            if (newPvPVins >= need_vins)
            {
                setOreolId(getOreolId() + 1);
                setNextOreolId(getOreolId());
            }
        }

        if (userInfo.ContainsKey("PvPVins"))
        {
            userInfo["PvPVins"] = Crypt.EncodeL(newPvPVins);
        }
        else
        {
            userInfo.Add("PvPVins", Crypt.EncodeL(newPvPVins));
        }

        save();
    }
    /// <summary>
    /// Inserts an encoded 0 when the key is missing.
    /// </summary>
    public  int getPvPVins()
    {
        if (!userInfo.ContainsKey("PvPVins"))
        {
            userInfo.Add("PvPVins", Crypt.EncodeL((long)0));
        }

        return (int)Crypt.DecodeL((string)userInfo["PvPVins"]);
    }
    #endregion

    #region кол-во бесплатных покупок слота
    /// <summary>
    /// Encoded counter; setInventoryOpenSlot uses ConfigManager.getSlotBuyCount(), not this value.
    /// </summary>
    public  void addSlotBuyCount(int addCount)
    {
        setSlotBuyCount(getSlotBuyCount()+ addCount);
    }

    public  void setSlotBuyCount(int newCount)
    {
        string keyS = "SlotBuyCount";

        if (!userInfo.ContainsKey(keyS))
        {
            userInfo.Add(keyS, Crypt.EncodeL(newCount));
        }
        else
        {
            userInfo[keyS] = Crypt.EncodeL(newCount);
        }
    }
    /// <summary>
    /// A missing key is written as an encoded 1 through the indexer.
    /// </summary>
    public  int getSlotBuyCount()
    {
        string keyS = "SlotBuyCount";
        if (!userInfo.ContainsKey(keyS))
        {
            userInfo[keyS] = Crypt.EncodeL(1);
        }

        return (int)Crypt.DecodeL((string)userInfo[keyS]);
    }

    #endregion

    #region уровень и кол-во очков открываемых
    /// <summary>
    /// setExperiense calls this once per level gained.
    /// </summary>
    public  void addLevel(int addLevel)
    {
        setLevel(getLevel() + addLevel);
    }

    /// <summary>
    /// prevLevel is read first, which also creates the key if missing. Battlefield places are
    /// recomputed only when the level rises: start + step × (newLevel / interval), with integer
    /// division. With start 3, step 1, interval 5 and newLevel 12, places become 3 + 1 × 2 = 5.
    /// Lowering the level leaves places unchanged.
    /// </summary>
    public  void setLevel(int newLevel)
    {
        int prevLevel= getLevel();
            string key = "Level";

            if (!userInfo.ContainsKey(key))
            {
                userInfo.Add(key, Crypt.EncodeL(newLevel));
            }
            else
            {
                userInfo[key] = Crypt.EncodeL(newLevel);
            }

        if (newLevel > prevLevel)
        {
            instance.setCountPlacesInBattlefield(ConfigManager.getStartCountPlacesInBattlefield() +
                (ConfigManager.getLevelIntervalValueIncreasePlacesInBattlefield() * (newLevel / ConfigManager.getLevelIntervalIncreasePlacesInBattlefield()))
                );
        }

    }
    /// <summary>
    /// A missing key is written as an encoded 1.
    /// </summary>
    public  int getLevel()
    {
        string key = "Level";
        if (!userInfo.ContainsKey(key))
        {
            userInfo[key] = Crypt.EncodeL(1);
        }

        return (int)Crypt.DecodeL((string)userInfo[key]);
    }
    #endregion

    #region имя
    /// <summary>
    /// Identity and profile strings are stored plainly, not encoded, and not saved by these
    /// setters.
    /// </summary>
    public  void setPlayerLogin(string newPlayerName)
    {
        string key = "userLogin";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = newPlayerName;
        }
        else
        {
            userInfo.Add(key, newPlayerName);
        }
    }
    public  string getPlayerLogin()
    {
        string key = "userLogin";
        if (userInfo.ContainsKey(key))
        {
            return (string)userInfo[key];
        }
        return string.Empty;
    }


    public  void setPlayerName(string newPlayerName)
    {
        string key = "userName";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = newPlayerName;
        }
        else
        {
            userInfo.Add(key, newPlayerName);
        }
    }
    public  string getPlayerName()
    {
        string key = "userName";
        if (userInfo.ContainsKey(key))
        {
            return (string)userInfo[key];
        }
        return string.Empty;
    }


    public  void setPlayerAvatar(string newPlayerAvatar)
    {
        string key = "userAvatar";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = newPlayerAvatar;
        }
        else
        {
            userInfo.Add(key, newPlayerAvatar);
        }
    }
    /// <summary>
    /// A missing avatar is filled with "f1" and kept.
    /// </summary>
    public  string getPlayerAvatar()
    {
        string key = "userAvatar";
        if (!userInfo.ContainsKey(key))
        {
            userInfo.Add(key, "f1");
        }
 
        return (string)userInfo[key];
    }

    /// <summary>
    /// Plain string id; the getter returns an empty string when none is stored.
    /// </summary>
    public  void setGSPlayerId(string newPlayerId)
    {
        string key = "GSPlayerId";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = newPlayerId;
        }
        else
        {
            userInfo.Add(key, newPlayerId);
        }
    }
    public  string getGSPlayerId()
    {
        string key = "GSPlayerId";
        if (userInfo.ContainsKey(key))
        {
            return (string)userInfo[key];
        }
        return string.Empty;
    }

    /// <summary>
    /// Stored under the key "facebookId"; the getter returns an empty string when none is stored.
    /// </summary>
    public  void setFBId(string newPlayerId)
    {
        string key = "facebookId";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = newPlayerId;
        }
        else
        {
            userInfo.Add(key, newPlayerId);
        }
    }
    public  string getFBId()
    {
        string key = "facebookId";
        if (userInfo.ContainsKey(key))
        {
            return (string)userInfo[key];
        }
        return string.Empty;
    }
   
    #endregion

    #region позиция
    /// <summary>
    /// Stored as double so the JSON keeps the fraction.
    /// </summary>
    public  void setLatitide(float Latitide)
    {
        string key = "Latitide";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (double)Latitide;
        }
        else
        {
            userInfo.Add(key, (double)Latitide);
        }
    }
    public  float getLatitide()
    {
        string key = "Latitide";
        if (userInfo.ContainsKey(key))
        {
            return (float)Convert.ToDouble(userInfo[key]);
        }
        return 0;
    }

    public  void setLongditute(float Longditute)
    {
        string key = "Longditute";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (double)Longditute;
        }
        else
        {
            userInfo.Add(key, (double)Longditute);
        }
    }
    /// <summary>
    /// Same reading rule as getLatitide; 0 when missing.
    /// </summary>
    public  float getLongditute()
    {
        string key = "Longditute";
        if (userInfo.ContainsKey(key))
        {
            return (float)Convert.ToDouble(userInfo[key]);
        }
        return 0;
    }

    /// <summary>
    /// Plain strings; the getters return an empty string when nothing is stored.
    /// </summary>
    public  void setCity(string city)
    {
        string key = "City";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = city;
        }
        else
        {
            userInfo.Add(key, city);
        }
    }
    public  string getCity()
    {
        string key = "City";
        if (userInfo.ContainsKey(key))
        {
            return (string)userInfo[key];
        }
        return string.Empty;
    }

    public  void setCountry(string country)
    {
        string key = "Country";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = country;
        }
        else
        {
            userInfo.Add(key, country);
        }
    }
    public  string getCountry()
    {
        string key = "Country";
        if (userInfo.ContainsKey(key))
        {
            return (string)userInfo[key];
        }
        return string.Empty;
    }
    #endregion

    #region орел
    /// <summary>
    /// Encoded; written by setPvPVins as wins reach each threshold.
    /// </summary>
    public  void setOreolId(int oreolId)
    {
        string key = "OreolId";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] =Crypt.EncodeL(oreolId);
        }
        else
        {
            userInfo.Add(key, Crypt.EncodeL(oreolId));
        }
    }
    /// <summary>
    /// Returns 0 when missing without inserting it, so getStrSaveNoCrypto sends it only once it has
    /// been set.
    /// </summary>
    public  int getOreolId()
    {
        string key = "OreolId";
        if (userInfo.ContainsKey(key))
        {
            return (int)Crypt.DecodeL((string)userInfo[key]);
        }
        return 0;
    }
    #endregion

    #region Назначения дополнительным серверам
    /// <summary>
    /// Unlike most string setters here, this one saves immediately.
    /// </summary>
    public void setABConfigId(string ABConfigId)
    {
        string key = "ABConfigId";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = ABConfigId;
        }
        else
        {
            userInfo.Add(key, ABConfigId);
        }
        save();
    }
    public string getABConfigId()
    {
        string key = "ABConfigId";
        if (userInfo.ContainsKey(key))
        {
            return (string)userInfo[key];
        }
        return string.Empty;
    }
    
    #endregion

    /// <summary>
    /// Only a setter; the value enters the JSON on the next save().
    /// </summary>
    public void setLang(string langId)
    {
        string key = "langId";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = langId;
        }
        else
        {
            userInfo.Add(key, langId);
        }
    }
    /// <summary>
    /// Stores a boolean rather than a long, and only ever true.
    /// </summary>
    public void setItFakeUser()
    {
        string key = "fakeUser";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = true;
        }
        else
        {
            userInfo.Add(key,true);
        }
    }
    /// <summary>
    /// Stored as long 1 or 0 like the other flags; the getter returns true when nothing is stored.
    /// </summary>
    public void setSoundOn(bool m)
    {
        string key = "SoundOn";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (m?(long)1:0);
        }
        else
        {
            userInfo.Add(key, (m ? (long)1 : 0));
        }
    }
    public bool getSoundOn()
    {
        string key = "SoundOn";
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key])==1;
        }
       return true;
    }

    /// <summary>
    /// Same storage as setSoundOn; notifications read as on when nothing is stored.
    /// </summary>
    public  void setNotifyOn(bool m)
    {
        string key = "NotifyOn";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (m ? (long)1 : 0);
        }
        else
        {
            userInfo.Add(key, (m ? (long)1 : 0));
        }
    }
    public bool getNotifyOn()
    {
        string key = "NotifyOn";
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key]) == 1;
        }
        return true;
    }
   

    /// <summary>
    /// One flag per challenge id, stored as long 1 or 0; unviewed when absent.
    /// </summary>
    public  void setChellengeViewed(string chid, bool b=true)
    {
        string key = "ChellengeViewd_"+chid;
        if (!userInfo.ContainsKey(key))
        {
            userInfo.Add(key, (b ? (long)1 : (long)0));
        }
        else
        {
            userInfo[key] = (b ? (long)1 : (long)0);
        }

    }
    public  bool isChellengeViewed(string chid)
    {
        string key = "ChellengeViewd_" + chid;
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key]) == 1 ;
        }
        return false;
    }

    /// <summary>
    /// Flag stored as long 1 or 0; false when absent.
    /// </summary>
    public  void setPlayerNameChanged(bool m)
    {
        string key = "PlayerNameChanged";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (m ? (long)1 : 0);
        }
        else
        {
            userInfo.Add(key, (m ? (long)1 : 0));
        }
    }
    public  bool getPlayerNameChanged()
    {
        string key = "PlayerNameChanged";
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key]) == 1 ;
        }
        return false;
    }

    /// <summary>
    /// Flag stored as long 1 or 0; false when absent.
    /// </summary>
    public  void setRateMeClicked(bool m)
    {
        string key = "RateMeClicked";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (m ? (long)1 : 0);
        }
        else
        {
            userInfo.Add(key, (m ? (long)1 : 0));
        }
    }
    public  bool getRateMeClicked()
    {
        string key = "RateMeClicked";
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key]) == 1 ;
        }
        return false;
    }

    /// <summary>
    /// Adds one through the getter; the first call stores 1.
    /// </summary>
    public  void addOneCountShowRateMeBage()
    {
        string key = "countShowRateMeBage";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)(getCountShowRateMeBage()+1);
        }
        else
        {
            userInfo.Add(key, (long)1);
        }
    }
    public  int getCountShowRateMeBage()
    {
        string key = "countShowRateMeBage";
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key]);
        }
        return 0;
    }

    /// <summary>
    /// Purchase count kept as a plain long; missing reads as 0.
    /// </summary>
    public void addPurchaseCount(int c)
    {
        setPurchaseCount(getPurchaseCount() + c);
    }
    public void setPurchaseCount(int c)
    {
        string key = "PurchaseCount";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)c;
        }
        else
        {
            userInfo.Add(key, (long)c);
        }
    }
    public int getPurchaseCount()
    {
        string key = "PurchaseCount";
        if (userInfo.ContainsKey(key))
        {
            return (int)((long)userInfo[key]);
        }
        return 0;
    }

    /// <summary>
    /// Plain long count, not saved here.
    /// </summary>
    public void setCountWheelSpins(int c)
    {
        string key = "countWheelSpins";
        if (userInfo.ContainsKey(key))
        {
            userInfo[key] = (long)c;
        }
        else
        {
            userInfo.Add(key, (long)c);
        }
    }

    /// <summary>
    /// A missing count is filled with ConfigManager.wheelMaxSpinCount(), so a new save starts at
    /// the maximum.
    /// </summary>
    public int getCountWheelSpins()
    {
        string key = "countWheelSpins";
        if (!userInfo.ContainsKey(key))
        {
            userInfo.Add(key, (long)ConfigManager.wheelMaxSpinCount());
        }
        return (int)((long)userInfo[key]);
    }

    /// <summary>
    /// Moves to 21:00 UTC of the next calendar day: adding 45 - Hour hours always lands on hour 45,
    /// which is the next day at 21, then the minutes are subtracted. 10:37:12 becomes next day
    /// 21:37:12, then 21:00:12; seconds are not cleared. The value stored under this key is a
    /// future time.
    /// </summary>
    public void setNextWheelSpinsAddTime()
    {
        string key = "LastWheelSpinsAddTime";
        DateTime newAddTime = DateTime.UtcNow;
        newAddTime=newAddTime.AddHours(45 - newAddTime.Hour);
        newAddTime=newAddTime.AddMinutes(-newAddTime.Minute);

        string strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", newAddTime);
        if (instance.userInfo.ContainsKey(key))
        {
            instance.userInfo[key] = strTime;
        }
        else
        {
            instance.userInfo.Add(key, strTime);
        }

    }
    /// <summary>
    /// A missing value returns a time 180 days ago, so it counts as already passed.
    /// </summary>
    public DateTime getNextWheelSpinsAddTime()
    {
        string key = "LastWheelSpinsAddTime";
        if (instance.userInfo.ContainsKey(key))
        {
            return DateTime.ParseExact((string)instance.userInfo[key], "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            return DateTime.UtcNow.AddDays(-180);
        }
    }

    /// <summary>
    /// The item id is used directly as the PlayerPrefs key, so it shares the key space with every
    /// other PlayerPrefs key in this class.
    /// </summary>
    public static void setCost(string itemId, string cost)
    {
        PlayerPrefs.SetString(itemId, cost);
    }
    public static string  getCost(string itemId)
    {
        return PlayerPrefs.GetString(itemId, string.Empty);
    }

    /// <summary>
    /// Badge flags are device-only PlayerPrefs values; addVirtualShopItem and addShopItem turn them
    /// on.
    /// </summary>
    public static bool isBombBageOn()
    {
        return PlayerPrefs.GetInt("BombBageOn", 0) == 1;
    }
    public static void setBombBageOn(bool b)
    {
        PlayerPrefs.SetInt("BombBageOn", b ? 1 : 0);
    }
    public static bool isShipBageOn()
    {
        return PlayerPrefs.GetInt("ShipBageOn", 0) == 1;
    }
    public static void setShipBageOn(bool b)
    {
        PlayerPrefs.SetInt("ShipBageOn", b ? 1 : 0);
    }
    public static void setUserInfoBageOn(bool b)
    {
        PlayerPrefs.SetInt("UserInfoBageOn", b ? 1 : 0);
    }
    public static bool isUserInfoBageOn()
    {
        return PlayerPrefs.GetInt("UserInfoBageOn", 0) == 1;
    }

    #region обратный отсчет для монет
    /// <summary>
    /// Stores when the coin timer ends: the current UTC time plus
    /// ConfigManager.getTimeForCoinsTimer() minutes. An analytics event is sent on each call.
    /// </summary>
    public static void setCoinsGetTime()
    {
        Analitycs.senEvent("Coins_restored", "", "");
        DateTime newGetCoinsTime = DateTime.UtcNow;
        newGetCoinsTime = newGetCoinsTime.AddMinutes(ConfigManager.getTimeForCoinsTimer());
        string strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", newGetCoinsTime);
        PlayerPrefs.SetString("CoinsGetTime", strTime);
    }
    /// <summary>
    /// When nothing is stored, returns the current UTC time cut to whole seconds, so the timer
    /// reads as already over.
    /// </summary>
    public static DateTime getCoinsGetTime()
    {
        string strTime = PlayerPrefs.GetString("CoinsGetTime", string.Empty);
        if (strTime.Length == 0)
        {
            return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second);
        }
        return DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }
    #endregion


    #region обратный отсчет для бейджа друзей через сутки
    /// <summary>
    /// If no time is stored or it has passed, picks a new one 22 to 26 hours ahead, since Next
    /// excludes its upper bound. While a future time is stored, calls change nothing, so the badge
    /// stays hidden until then. A new Random is created on each call.
    /// </summary>
    public static void hideInviteFriendsBage()
    {
        string strTime = PlayerPrefs.GetString("InviteFriendsBageOn", string.Empty);
        DateTime showTime;
        if (strTime.Length == 0)
        {
            showTime = DateTime.UtcNow;
        }
        else
        {
            showTime = DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        double delta = (showTime - DateTime.UtcNow).TotalSeconds;
        if (delta <= 0)
        {
            System.Random rnd = new System.Random();
            showTime = DateTime.UtcNow.AddHours((double)rnd.Next(22, 27));

            strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", showTime);
            PlayerPrefs.SetString("InviteFriendsBageOn", strTime);
        }

    }
    /// <summary>
    /// On when nothing is stored or the stored time has been reached.
    /// </summary>
    public static bool isInviteFriendsBageOn()
    {
        string strTime = PlayerPrefs.GetString("InviteFriendsBageOn", string.Empty);
        DateTime showTime;
        if (strTime.Length == 0)
        {
            showTime = DateTime.UtcNow;
        }
        else
        {
            showTime = DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        double delta = (showTime - DateTime.UtcNow).TotalSeconds;
        if (delta <= 0)
        {
            return true;
        }
        return false;
    }
    #endregion


    #region обратный отсчет для бейджа вызовов через сутки
    /// <summary>
    /// Same countdown as the invite-friends badge, kept under its own key.
    /// </summary>
    public static void hideChallengeBage()
    {
        string strTime = PlayerPrefs.GetString("ChallengeBageOn", string.Empty);
        DateTime showTime;
        if (strTime.Length == 0)
        {
            showTime = DateTime.UtcNow;
        }
        else
        {
            showTime = DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        double delta = (showTime - DateTime.UtcNow).TotalSeconds;
        if (delta <= 0)
        {
            System.Random rnd = new System.Random();
            showTime = DateTime.UtcNow.AddHours((double)rnd.Next(22, 27));

            strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", showTime);
            PlayerPrefs.SetString("ChallengeBageOn", strTime);
        }

    }
    /// <summary>
    /// On when nothing is stored or the stored time has been reached.
    /// </summary>
    public static bool isChallengeBageOn()
    {
        string strTime = PlayerPrefs.GetString("ChallengeBageOn", string.Empty);
        DateTime showTime;
        if (strTime.Length == 0)
        {
            showTime = DateTime.UtcNow;
        }
        else
        {
            showTime = DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        double delta = (showTime - DateTime.UtcNow).TotalSeconds;
        if (delta <= 0)
        {
            return true;
        }
        return false;
    }
    #endregion

    #region обратный отсчет для бейджа рейтинга через сутки
    /// <summary>
    /// Same countdown as the invite-friends badge, kept under its own key.
    /// </summary>
    public static void hideRaitingBage()
    {
        string strTime = PlayerPrefs.GetString("RaitingBageOn", string.Empty);
        DateTime showTime;
        if (strTime.Length == 0)
        {
            showTime = DateTime.UtcNow;
        }
        else
        {
            showTime = DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        double delta = (showTime - DateTime.UtcNow).TotalSeconds;
        if (delta <= 0)
        {
            System.Random rnd = new System.Random();
            showTime = DateTime.UtcNow.AddHours((double)rnd.Next(22, 27));

            strTime = string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", showTime);
            PlayerPrefs.SetString("RaitingBageOn", strTime);
        }

    }
    /// <summary>
    /// On when nothing is stored or the stored time has been reached.
    /// </summary>
    public static bool isRaitingBageOn()
    {
        string strTime = PlayerPrefs.GetString("RaitingBageOn", string.Empty);
        DateTime showTime;
        if (strTime.Length == 0)
        {
            showTime = DateTime.UtcNow;
        }
        else
        {
            showTime = DateTime.ParseExact(strTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        double delta = (showTime - DateTime.UtcNow).TotalSeconds;
        if (delta <= 0)
        {
            return true;
        }
        return false;
    }
    #endregion

    #region таб инвенторя
    /// <summary>
    /// The last inventory tab is device-only; the getter defaults to "ship".
    /// </summary>
    public static void setInventoryLastInset(string insetType)
    {
        PlayerPrefs.SetString("insetType", insetType);
    }
    public static string getInventoryLastInset()
    {
        return PlayerPrefs.GetString("insetType", "ship");
    }
    #endregion
    #region дата регистрации первоначально
    /// <summary>
    /// Stored exactly as passed, with no parsing.
    /// </summary>
    public static void setRegistrationDate(string registrationDate)
    {
        PlayerPrefs.SetString("RegistrationDate", registrationDate);
    }
    public static string getRegistrationDate()
    {
        return PlayerPrefs.GetString("RegistrationDate", string.Empty);
    }
    #endregion

    /// <summary>
    /// Reads as true when never set.
    /// </summary>
    public static void setVersionIsOk(bool t=true)
    {
        PlayerPrefs.SetInt("VersionIsOk", t ? 1 : 0);
    }
    public static bool getVersionIsOk()
    {
        return PlayerPrefs.GetInt("VersionIsOk", 1) == 1;
    }

    /// <summary>
    /// One-way flag per soc value; no method here clears it.
    /// </summary>
    public static bool getInviteRevardGeted(string soc)
	{
      return  PlayerPrefs.GetInt("InviteRevardGeted_" + soc, 0) == 1;
	}
    public static void setInviteRevardGeted(string soc)
	{
        PlayerPrefs.SetInt("InviteRevardGeted_" + soc, 1);
	}
}
