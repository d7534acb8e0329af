/*
 * Connects the game to GameSparks, signs the player in, and forwards server replies to the game's
 * controllers and saves. StartUnit or connectToGameSparks spawns the SDK controller prefab and
 * hooks the availability, authentication and script-message callbacks. When the service becomes
 * available, GameSparksAvailable registers or authenticates the stored player.
 * GameSparksAuthenticated then pulls battles and account details and pushes the local save back
 * through SaveUserInfo. A caller's completion callback is parked in setUserInfoDelegate and
 * delivered once, by SaveUserInfo or by a five-second timeout, whichever runs first. The remaining
 * public methods each send one request and report through a delegate.
 */
using UnityEngine;
using System.Collections;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using System;
using GameSparks.Api.Responses;
using System.Collections.Generic;
using MiniJSON;


public class ServerConnectManager : MonoBehaviour
{
    /// <summary>
    /// Multicast holder for the pending completion callback. It always starts from
    /// setUserInfoComplited so it is never null, and it is reset to that no-op after each
    /// invocation so a caller's delegate fires at most once.
    /// </summary>
    private requestEndDelegate setUserInfoDelegate;

    /// <summary>
    /// Filled asynchronously by InternetAvailibleTest, so it holds the result of the last finished
    /// check and is false until the first one completes.
    /// </summary>
    private bool _isInternetAvailible;

    /// <summary>
    /// Set to true when a connection attempt starts, not when it succeeds; only the timeout clears
    /// it on failure. This blocks a second prefab from being spawned while one attempt is pending.
    /// </summary>
    private bool _isConnected;
    public bool isConnected
    {
        get { return _isConnected; }
    }

    /// <summary>
    /// The spawned SDK controller object, kept so the timeout can destroy it when the service never
    /// became available.
    /// </summary>
    private GameObject gamesparcsControllerGo;

    /// <summary>
    /// External hook run after a successful sign-in, through loadConfigs; it may be left null.
    /// </summary>
    public static canLoadConfigs loadConfigsDel;

    private static ServerConnectManager _instance = null;
    public static ServerConnectManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Each Awake overwrites the static instance, so the last ServerConnectManager to wake is the
    /// one other code reaches.
    /// </summary>
    public void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Connects only when a player name is already stored; a first-time player has none, so no
    /// connection starts here.
    /// </summary>
    public void StartUnit()
    {
        Debug.Log("ENGGAME ServerConnectManager::StartUnit");

        setUserInfoDelegate = setUserInfoComplited;

        _isConnected = false;
        if (getPlayerName().Length > 0)
        {
            connectToGameSparks((p) =>
            {
                // no action need
            });
        }
        Debug.Log("ENGGAME ServerConnectManager::ServerConnectManager");
        GS.GameSparksAvailable = GameSparksAvailable;
        GS.GameSparksAuthenticated = GameSparksAuthenticated;
        // Removing before adding keeps GetMessages subscribed exactly once, even when this runs
        // again or after connectToGameSparks.
        ScriptMessage.Listener -= GetMessages;
        ScriptMessage.Listener += GetMessages;

        InternetAvailibleTest();

    }

    private IEnumerator checkInternetConnection(Action<bool> action)
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
    }

    private void InternetAvailibleTest()
    {
        StartCoroutine(checkInternetConnection((isAvailable) =>
        {
            _isInternetAvailible = isAvailable;
        }));
    }

    /// <summary>
    /// Already connected: reconnect only if the SDK reports itself available. Not connected: follow
    /// the same stored-name rule as StartUnit.
    /// </summary>
    public void StartUnitFromSleep()
    {
        Debug.Log("ENGGAME ServerConnectManager::StartUnitFromSleep");
        if (_isConnected)
        {
            if (GS.Available)
            {
                GS.Reconnect();
            }
        }
        else
        {
            if (getPlayerName().Length > 0)
            {
                connectToGameSparks((p) =>
                {
                    // no action need
                });
            }
        }
    }

    /// <summary>
    /// Run by name through Invoke five seconds after connectToGameSparks. If SaveUserInfo has
    /// already delivered and reset the delegate, this only calls the no-op.
    /// </summary>
    private void connectToGameSparksTimeout()
    {
        if (GS.Available)
        {
            setUserInfoDelegate(true);
            setUserInfoDelegate = setUserInfoComplited;
        }
        else
        {
            _isConnected = false;
            setUserInfoDelegate(false);
            setUserInfoDelegate = setUserInfoComplited;
            // Destroying the controller lets the next connectToGameSparks spawn a fresh one, since
            // _isConnected is now false again.
            Destroy(gamesparcsControllerGo);
        }
    }
    public void connectToGameSparks(requestEndDelegate del)
    {
        // A repeated call while connected or connecting answers true at once and does not wait for
        // the pending attempt.
        if (_isConnected)
        {
            del(true);
            return;
        }
        _isConnected = true;
        // Handlers are assigned after spawning the prefab, overriding whatever the SDK held, so
        // availability and sign-in events reach this class.
        gamesparcsControllerGo = PrefabWorkController.Instantiate("Prefabs/gameSpacsController");
        GS.GameSparksAvailable = GameSparksAvailable;
        GS.GameSparksAuthenticated = GameSparksAuthenticated;
        ScriptMessage.Listener -= GetMessages;
        ScriptMessage.Listener += GetMessages;

        Invoke("connectToGameSparksTimeout", 5f);

        // Rebuilding from the no-op drops any earlier caller's callback that was still pending,
        // leaving only this del.
        setUserInfoDelegate = setUserInfoComplited;
        setUserInfoDelegate += del;
    }
    /// <summary>
    /// Only battleWin and battleLose messages carry battle data. A battle unknown to PVPController
    /// is added and shown; a known one is skipped. Every message, of any kind, refreshes the rating
    /// and the current window.
    /// </summary>
    public void GetMessages(ScriptMessage message)
    {
        Debug.Log("DORRERA ServerConnectManager::GetMessages 1");

        if (message.ExtCode == "battleWin" || message.ExtCode == "battleLose")
        {
            string battleInfoStr = message.Data.GetString("battleInfo");
            string battleId = message.Data.GetString("battleId");

            BattleInfo bi = PVPController.instance.getChallengeById(battleId);
            if (bi == null)
            {
                PVPController.instance.AddChallenge(BattleInfo.fromString(battleInfoStr));
                PVPController.instance.showNewChallenge(battleId);
            }
            Debug.Log("DORRERA ServerConnectManager::GetMessages 2");

        }
        updatePlayerRaiting();

        WinManager.instance.ActiveCurrent();

    }

    private void loadConfigs()
    {
        Debug.Log("DORRERA ServerConnectManager::loadConfigs 1");
        if (loadConfigsDel != null)
        {
            loadConfigsDel();
        }
    }

    /// <summary>
    /// Always answers with a list. It is empty when the service is unavailable, the request fails
    /// or the success flag is not 1.
    /// </summary>
    public void GetGlobalRaiting(leaderboardDelegate del)
    {
        List<UserInfo> users = new List<UserInfo>();
        if (!GS.Available)
        {
            del(users);
            return;
        }
        new LogEventRequest_GetLeaderBoardUsers().Send((response) =>
        {
            if (response.HasErrors)
            {
            }
            else
            {
                if (Convert.ToInt32(response.ScriptData.GetInt("isSuccessfully")) == 1)
                {
                    List<object> usersArr = response.ScriptData.GetObjectList("users");
                    foreach (object obj in usersArr)
                    {
                        users.Add(UserInfo.fromDict((Dictionary<string, object>)obj));
                    }
                }
            }
            del(users);
        });
    }


    /// <summary>
    /// The delegate gets (null, false) when the service is unavailable or the request errors,
    /// (user, true) on a match, and (null, true) when the server answered but found none.
    /// </summary>
    public void FindMatchRandom(findMatchDelegate del)
    {

        if (!GS.Available)
        {
            del(null, false);
            return;
        }
        Debug.Log("=============================  FindMatchRandom  =========================");

        new LogEventRequest_MatchRandom().Send((response) =>
        {
            if (response.HasErrors)
            {
                del(null, false);
            }
            else
            {

                if (Convert.ToInt32(response.ScriptData.GetInt("isSuccessfully")) == 1)
                {


                    // The matched user is read from the whole ScriptData JSON, not from a nested
                    // field, so the server's user fields sit at the top level of the reply.
                    var dict = (Dictionary<string, object>)Json.Deserialize(response.ScriptData.JSON);
                    del(UserInfo.fromDict(dict), true);

                    return;
                }



                del(null, true);
            }
        });
    }


    /// <summary>
    /// Same result rules as FindMatchRandom, with the searched name sent to the server.
    /// </summary>
    public void FindMatchName(string name, findMatchDelegate del)
    {
        if (!GS.Available)
        {
            del(null, false);
            return;
        }
        Debug.Log("=============================  FindMatchName  =========================");

        new LogEventRequest_MatchName()
            .Set_userNameForSearch(name)
            .Send((response) =>
        {
            if (response.HasErrors)
            {
                del(null, false);
            }
            else
            {
                if (Convert.ToInt32(response.ScriptData.GetInt("isSuccessfully")) == 1)
                {

                    var dict = (Dictionary<string, object>)Json.Deserialize(response.ScriptData.JSON);
                    del(UserInfo.fromDict(dict), true);
                    return;
                }

                del(null, true);
            }
        });
    }

    /// <summary>
    /// The battle is sent as its string form; only the error flag decides the result, and no reply
    /// data is read.
    /// </summary>
    public void CreateBattle(BattleInfo battleInfo, requestEndDelegate del)
    {
        if (!GS.Available) { del(false); return; }

        new LogEventRequest_CreatePVPBattle()
            .Set_battleInfo(battleInfo.ToString())
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.Log(response.JSONString);
                    del(false);
                }
                else
                {
                    del(true);
                }
            });
    }

    /// <summary>
    /// When not authenticated this returns without calling del.
    /// </summary>
    public void GetMyBattles(requestEndDelegate del)
    {
        if (!GS.Authenticated) { return; }

        new LogEventRequest_GetMyPVPBattles().Send((response) =>
        {
            if (response.HasErrors)
            {
                del(false);
            }
            else
            {
                if (Convert.ToInt32(response.ScriptData.GetInt("isSuccessfully")) == 1)
                {
                    List<object> battles = response.ScriptData.GetObjectList("battles");

                    // Battles already held by PVPController, matched by id, are left untouched, so
                    // repeated calls do not duplicate challenges.
                    foreach (object obj in battles)
                    {
                        Dictionary<string, object> dict = (Dictionary<string, object>)obj;
                        BattleInfo bi = BattleInfo.fromDictionary((Dictionary<string, object>)dict["battleInfo"]);
                        BattleInfo currentBi = PVPController.instance.getChallengeById(bi.id);
                        if (currentBi == null)
                        {
                            PVPController.instance.AddChallenge(bi);
                        }
                    }
                    updatePlayerRaiting();
                    WinManager.instance.ActiveCurrent();
                    del(true);
                }
                else
                {
                    del(false);
                }
            }
        });
    }


    public void setPlayerName(string newPlayerName)
    {
        PlayerPrefs.SetString("PlayerName", newPlayerName);
    }

    public string getPlayerName()
    {
        // An empty string means no account has been registered on this device yet; StartUnit,
        // StartUnitFromSleep and GameSparksAvailable branch on that.
        return PlayerPrefs.GetString("PlayerName", string.Empty);
    }

    // the password made at registration; "1" for the accounts registered before it was kept
    private string getPlayerPassword()
    {
        return PlayerPrefs.GetString("PlayerPassword", "1");
    }

    private void updatePlayerRaiting()
    {
        new LogEventRequest_PosInRaiting().Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.Log("DORRERA ServerConnectManager::updatePlayerRaiting response error " + response.Errors.JSON);
            }
            else
            {
                if (Convert.ToInt32(response.ScriptData.GetInt("isSuccessfully")) == 1)
                {
                    // The rating arrives as a float, and Convert.ToInt32 rounds it to the nearest
                    // integer with ties to even: 1234.6 becomes 1235 and 12.5 becomes 12.
                    int newRaiting = Convert.ToInt32(response.ScriptData.GetFloat("playerRaiting"));

                    Saves.instance.setRaiting(newRaiting);
                }
                else
                {
                    Debug.Log("DORRERA ServerConnectManager::updatePlayerRaiting isSuccessfully = 0 ");
                }
            }
        });
    }



    /// <summary>
    /// Three paths. With no stored name, it registers a new account and then authenticates. With a
    /// name but no session, it only authenticates. If already authenticated, it goes straight to
    /// refreshing the rating and loading configs.
    /// </summary>
    private void GameSparksAvailable(bool available)
    {
        if (available)
        {
            Debug.Log("=============================  GameSparksAvailable  =========================");
            if (getPlayerName().Length < 1)
            {
                setPlayerName(Saves.instance.getPlayerLogin());
                // The stored password is 16 random bytes from a cryptographic generator, saved as
                // Base64, which gives a 24-character string.
                byte[] passwordBytes = new byte[16];
                System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(passwordBytes);
                PlayerPrefs.SetString("PlayerPassword", Convert.ToBase64String(passwordBytes));
                new RegistrationRequest()
                    .SetDisplayName(getPlayerName())
                    .SetUserName(getPlayerName())
                    .SetPassword(getPlayerPassword())
                    .Send((response) =>
                    {
                        if (response.HasErrors)
                        {
                            // Clearing the name on a failed registration makes the next
                            // availability event try registration again instead of logging in with
                            // an account that does not exist.
                            setPlayerName(string.Empty);
                            Debug.Log("GameSparksLogin error " + response.Errors.JSON);
                        }
                        else
                        {
                            Saves.instance.setPlayerName(getPlayerName());
                            new AuthenticationRequest()
                                .SetUserName(getPlayerName())
                                .SetPassword(getPlayerPassword())
                                .Send(_response =>
                                {
                                    if (_response.HasErrors)
                                    {
                                        Debug.Log("GameSparksLogin error " + _response.Errors.JSON);
                                    }
                                    else
                                    {
                                        updatePlayerRaiting();
                                        loadConfigs();
                                    }
                                });
                        }
                    });
            }
            else
            {

                if (GS.Authenticated)
                {
                    updatePlayerRaiting();
                    loadConfigs();
                }
                else
                {
                    new AuthenticationRequest()
                        .SetUserName(getPlayerName())
                        .SetPassword(getPlayerPassword())
                        .Send(_response =>
                            {
                                if (_response.HasErrors)
                                {
                                    Debug.Log("GameSparksLogin error " + _response.Errors.JSON);
                                }
                                else
                                {
                                    updatePlayerRaiting();
                                    loadConfigs();
                                }
                            });
                }

            }
            // This check runs right away, before any authentication request sent above has
            // replied, so favourites are refreshed only when a session already existed.
            if (GS.Authenticated)
            {
                List<object> uiList = new List<object>(Saves.instance.getFavoritesObj());

                // Only the first bot found is removed. The break is required because removing from
                // uiList while enumerating it would throw on the next step.
                foreach (object obj in uiList)
                {
                    UserInfo ui = UserInfo.fromDict((Dictionary<string, object>)obj);
                    if (Bot.isBot(ui))
                    {
                        uiList.Remove(obj);
                        break;
                    }

                }

                if (uiList.Count > 0)
                {
                    new LogEventRequest_updateUsersInfo().Set_usersInfo(Json.Serialize(uiList)).Send((response) =>
                    {
                        if (response.HasErrors)
                        {
                            Debug.Log("LogEventRequest_updateUsersInfo error " + response.Errors.JSON);
                        }
                        else
                        {
                            Debug.Log("LogEventRequest_updateUsersInfo " + response.ScriptData.JSON);
                            List<object> UsersInfoObj = response.ScriptData.GetObjectList("UsersInfoObj");

                            // Each returned user is passed back to addFavorites, so the saved
                            // favourites take the server's current data.
                            foreach (object obj in UsersInfoObj)
                            {
                                Saves.instance.addFavorites(UserInfo.fromDict((Dictionary<string, object>)obj));
                            }
                        }

                    });
                }
            }
        }
    }

    public delegate void getLinkToConfigDelegate(string configType, DateTime modifTime, string link);
    /// <summary>
    /// The delegate is called only on success, with the short code, the download's last-modified
    /// time and its URL; otherwise the caller hears nothing.
    /// </summary>
    public void updateConfig(string configType, getLinkToConfigDelegate del)
    {
        if (!GS.Available) { return; }

        new GetDownloadableRequest()
            .SetShortCode(configType)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    del(configType, response.LastModified.Value, response.Url);
                }
            });
    }

    /// <summary>
    /// Both conditions are needed: the SDK can be available before the player has signed in.
    /// </summary>
    public bool isConnectionOk
    {
        get
        {
            return GS.Available && GS.Authenticated;
        }
    }



    public bool isInternetAvailible
    {
        get
        {
            return _isInternetAvailible;
        }
    }


    /// <summary>
    /// Loads the player's battles, then reads account details. Location fields are stored only when
    /// the reply carries ScriptData. The language is saved and the local save is uploaded through
    /// SaveUserInfo either way.
    /// </summary>
    private void GameSparksAuthenticated(string s)
    {
        Debug.Log("DORRERA ServerConnectManager::GameSparksAuthenticated 1");
        GetMyBattles((a) =>
        {
            Debug.Log("DORRERA ServerConnectManager::GameSparksAuthenticated 4");
            WinManager.instance.ActiveCurrent();

        });

        new AccountDetailsRequest().Send((AccountDetailsResponse responseUI) =>
        {
            Debug.Log("DORRERA ServerConnectManager::GameSparksAuthenticated 3");
            if (responseUI.ScriptData != null)
            {
                Saves.instance.setGSPlayerId(responseUI.UserId);
                Saves.instance.setLatitide((float)responseUI.Location.Latitide);
                Saves.instance.setLongditute((float)responseUI.Location.Longditute);
                Saves.instance.setCity(responseUI.Location.City);
                Saves.instance.setCountry(responseUI.Location.Country);
                WinManager.instance.ActiveCurrent();
            }

            Saves.instance.setLang(Localization.localCode());
            SaveUserInfo(Saves.instance.getStrSaveNoCrypto());
        });

    }

    public void SaveUserInfo()
    {
        SaveUserInfo(Saves.instance.getStrSaveNoCrypto());
    }

    /// <summary>
    /// A new internet check starts on every call. When the service is unavailable this returns
    /// before touching setUserInfoDelegate, so a pending callback is left to the timeout.
    /// </summary>
    public void SaveUserInfo(string userInfo)
    {
        InternetAvailibleTest();
        if (!GS.Available) { return; }

        // Without a push token the push registration is skipped, but the display-name update and
        // the save upload still go ahead.
        string tokenString = Notifications.instance.getPushToken();
        if (tokenString != null)
        {
            Saves.instance.setPushToken(tokenString);
            new PushRegistrationRequest()
                .SetPushId(tokenString)
                .Send((responce) =>
                {
                    if (responce.HasErrors)
                    {
                        Debug.Log("DORRERA ServerConnectManager::GameSparksAuthenticated  tokenString error " + responce.Errors.JSON);
                    }
                    else
                    {
                        Debug.Log("DORRERA ServerConnectManager::GameSparksAuthenticated  tokenString sended 1.1");
                    }
                });
        }
        else
        {
            Debug.Log("DORRERA ServerConnectManager::SaveUserInfo cant get tokenString");
        }

        new ChangeUserDetailsRequest()
            .SetDisplayName(Saves.instance.getPlayerName())
            .Send((responseSUI) =>
            {
                // no action need
            });


        // The save is uploaded only when the player has a PVP ship disposal. Otherwise the pending
        // callback is told true without sending anything.
        if (Saves.instance.getPvpShipsDisposal().Count != 0)
        {
            new LogEventRequest_CC_SetUserInfo().Set_UserInfo(userInfo).Send((responseSUI) =>
            {
                // The rating is refreshed whether or not the upload failed; only the callback's
                // argument reflects the error.
                updatePlayerRaiting();
                setUserInfoDelegate(!responseSUI.HasErrors);
                setUserInfoDelegate = setUserInfoComplited;

            });
        }
        else
        {
            setUserInfoDelegate(true);
            setUserInfoDelegate = setUserInfoComplited;
        }
    }

    /// <summary>
    /// Intentionally empty. It is the base of setUserInfoDelegate, so invoking the delegate after a
    /// reset is harmless.
    /// </summary>
    private void setUserInfoComplited(bool isS)
    {

    }


}
