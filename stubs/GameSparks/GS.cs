// Stand-in for the GameSparks client SDK and the game's server: the connection (GS, GSData, ScriptMessage) and the component of the gameSpacsController view.
using System;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using UnityEngine;

namespace GameSparks.Core
{
    // The connection. Available while a live GameSparksUnity (the gameSpacsController view's component) has started;
    // authenticated once an AuthenticationRequest succeeded on that connection.
    public static class GS
    {
        public static Action<bool> GameSparksAvailable;
        public static Action<string> GameSparksAuthenticated;

        static bool available;
        static GameSparksUnity service;
        static string playerId;
        static List<Pending> pending = new List<Pending>();

        public static bool Available
        {
            get { return available && service != null; }
        }

        public static bool Authenticated
        {
            get { return Available && playerId != null; }
        }

        public static void Reconnect()
        {
            // the local store is always reachable: nothing to do, the connection stays available
        }

        // --- used by the stand-in itself ---

        internal static string PlayerId
        {
            get { return Authenticated ? playerId : null; }
        }

        internal static void Connect(GameSparksUnity s)
        {
            service = s;
            available = true;
            playerId = null;
            if (GameSparksAvailable != null)
            {
                GameSparksAvailable(true);
            }
        }

        internal static void SetPlayer(string id)
        {
            playerId = id;
        }

        // An answer waiting for delivery, with the connection it was sent on (null: sent while not connected).
        class Pending
        {
            public GameSparksUnity connection;
            public bool sentConnected;
            public Action deliver;
        }

        // Queues a response callback: it runs on a later frame, from the connection's Update, never inside Send.
        // Answers sent on a connection die with it (as on a closed socket); those sent while not connected are
        // handed out by the next connection's Update, or at the next Send if no connection is alive.
        internal static void Queue(Action deliver)
        {
            bool alive = service != null;
            if (!alive)
            {
                Deliver(null);
            }
            Pending p = new Pending();
            p.connection = alive ? service : null;
            p.sentConnected = alive;
            p.deliver = deliver;
            pending.Add(p);
        }

        // Delivers what is due now (what was queued before this call) for that connection (null: none alive).
        internal static void Deliver(GameSparksUnity by)
        {
            if (pending.Count == 0) return;
            List<Pending> now = pending;
            pending = new List<Pending>();
            foreach (Pending p in now)
            {
                if (p.sentConnected && p.connection == null)
                {
                    continue; // its connection is gone: never answered
                }
                if (p.sentConnected && p.connection != by)
                {
                    pending.Add(p); // another live connection's answer
                    continue;
                }
                try
                {
                    p.deliver();
                }
                catch (Exception e)
                {
                    Debug.LogError("GameSparks callback failed: " + e);
                }
            }
        }

        internal static bool IsCurrent(GameSparksUnity s)
        {
            return s == service;
        }
    }

    // A JSON object as the SDK hands it out (MiniJSON types: Dictionary<string,object>, List<object>, long, double, string, bool).
    public class GSData
    {
        readonly Dictionary<string, object> data;

        public GSData(Dictionary<string, object> data)
        {
            this.data = data ?? new Dictionary<string, object>();
        }

        public int? GetInt(string key)
        {
            object v;
            if (!data.TryGetValue(key, out v) || v == null) return null;
            try
            {
                if (v is string) return int.Parse((string)v, CultureInfo.InvariantCulture);
                return Convert.ToInt32(v, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public float? GetFloat(string key)
        {
            object v;
            if (!data.TryGetValue(key, out v) || v == null) return null;
            try
            {
                if (v is string) return float.Parse((string)v, CultureInfo.InvariantCulture);
                return Convert.ToSingle(v, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetString(string key)
        {
            object v;
            if (!data.TryGetValue(key, out v) || v == null) return null;
            if (v is string) return (string)v;
            if (v is Dictionary<string, object> || v is List<object>) return Json.Serialize(v);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public List<object> GetObjectList(string key)
        {
            object v;
            if (!data.TryGetValue(key, out v)) return null;
            List<object> list = v as List<object>;
            if (list == null) return null;
            List<object> res = new List<object>();
            foreach (object o in list)
            {
                if (o is Dictionary<string, object>) res.Add(o);
            }
            return res;
        }

        public string JSON
        {
            get { return Json.Serialize(data); }
        }
    }

    // The component of the view Prefabs/gameSpacsController: instantiating the view connects, destroying it disconnects.
    public class GameSparksUnity : MonoBehaviour
    {
        float sincePoll;

        void Start()
        {
            GS.Connect(this);
        }

        void Update()
        {
            if (!GS.IsCurrent(this)) return;
            GS.Deliver(this);
            sincePoll += Time.deltaTime;
            if (sincePoll >= 1f)
            {
                sincePoll = 0f;
                string me = GS.PlayerId;
                if (me != null)
                {
                    List<Dictionary<string, object>> messages = GameSparks.Server.GSServer.TakeMessages(me);
                    foreach (Dictionary<string, object> m in messages)
                    {
                        GameSparks.Api.Messages.ScriptMessage msg = new GameSparks.Api.Messages.ScriptMessage(
                            m.ContainsKey("extCode") ? m["extCode"] as string : null,
                            new GSData(m.ContainsKey("data") ? m["data"] as Dictionary<string, object> : null));
                        if (GameSparks.Api.Messages.ScriptMessage.Listener == null) continue;
                        try
                        {
                            GameSparks.Api.Messages.ScriptMessage.Listener(msg);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("GameSparks message handler failed: " + e);
                        }
                    }
                }
            }
        }
    }
}

namespace GameSparks.Api
{
    // the game imports this namespace without naming anything in it
    internal static class ApiNamespace
    {
    }
}

namespace GameSparks.Api.Messages
{
    // A message the server's scripts send to this player ("battleWin" / "battleLose" with battleInfo and battleId).
    public class ScriptMessage
    {
        public static Action<ScriptMessage> Listener;

        readonly string extCode;
        readonly GameSparks.Core.GSData data;

        internal ScriptMessage(string extCode, GameSparks.Core.GSData data)
        {
            this.extCode = extCode;
            this.data = data;
        }

        public string ExtCode
        {
            get { return extCode; }
        }

        public GameSparks.Core.GSData Data
        {
            get { return data; }
        }
    }
}
