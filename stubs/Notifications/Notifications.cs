// Stand-in for the device's local and push notifications: keeps the scheduled local notifications in a list and logs
// them; there is no push token. Like the device's app settings, it honours the game's saved switch (UserInfo.NotifyOn).
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class Notifications : MonoBehaviour
{
    public class Scheduled
    {
        public string text;
        public string title;
        public int seconds;
    }

    public static Notifications instance = null;

    public List<Scheduled> scheduled = new List<Scheduled>();

    public void Awake()
    {
        instance = this;
    }

    public void StartUnit()
    {
        Debug.Log("Notifications: local notifications stand-in started");
    }

    public void clearLocalNotifications()
    {
        scheduled.Clear();
    }

    public string getPushToken()
    {
        return null;
    }

    public void scheduleLocalNotification(string text, string title, int seconds)
    {
        Dictionary<string, object> save = Json.Deserialize(PlayerPrefs.GetString("UserInfo", "{}")) as Dictionary<string, object>;
        if (save != null && save.ContainsKey("NotifyOn") && System.Convert.ToInt64(save["NotifyOn"]) == 0)
        {
            return;
        }
        scheduled.Add(new Scheduled() { text = text, title = title, seconds = seconds });
        Debug.Log("Notifications: in " + seconds + " s: " + title + ": " + text);
    }
}
