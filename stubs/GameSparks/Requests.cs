// Stand-in for the GameSparks client SDK and the game's server: the requests (each Send asks the local server and answers on a later frame).
using System;
using System.Collections.Generic;
using MiniJSON;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Server;

namespace GameSparks.Api.Requests
{
    // How every request travels: refused when not connected, otherwise the server does its work now (as if the request
    // left at once) and the answer is queued for the connection to deliver on a later frame.
    internal static class RequestSender
    {
        internal static void Send<T>(Action<T> callback, Func<string, Dictionary<string, object>> work,
            Func<string, T> make, Action<T> beforeCallback, Action<T> afterCallback)
        {
            Dictionary<string, object> answer;
            if (!GS.Available)
            {
                answer = GSServer.Error("error", "not connected");
            }
            else
            {
                try
                {
                    answer = work(GS.PlayerId);
                }
                catch (Exception e)
                {
                    answer = GSServer.Error("error", e.Message);
                }
            }
            T response = make(Json.Serialize(answer));
            GS.Queue(() =>
            {
                if (beforeCallback != null) beforeCallback(response);
                if (callback != null) callback(response);
                if (afterCallback != null) afterCallback(response);
            });
        }

        internal static void Send<T>(Action<T> callback, Func<string, Dictionary<string, object>> work, Func<string, T> make)
        {
            Send(callback, work, make, null, null);
        }
    }

    public class RegistrationRequest
    {
        string displayName;
        string userName;
        string password;

        public RegistrationRequest SetDisplayName(string displayName) { this.displayName = displayName; return this; }
        public RegistrationRequest SetUserName(string userName) { this.userName = userName; return this; }
        public RegistrationRequest SetPassword(string password) { this.password = password; return this; }

        public void Send(Action<RegistrationResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.Register(displayName, userName, password),
                (json) => new RegistrationResponse(json));
        }
    }

    public class AuthenticationRequest
    {
        string userName;
        string password;

        public AuthenticationRequest SetUserName(string userName) { this.userName = userName; return this; }
        public AuthenticationRequest SetPassword(string password) { this.password = password; return this; }

        public void Send(Action<AuthenticationResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.Authenticate(userName, password),
                (json) => new AuthenticationResponse(json),
                (r) =>
                {
                    // the session starts when the answer arrives, on the connection alive then
                    if (!r.HasErrors && GS.Available) GS.SetPlayer(r.UserId);
                },
                (r) =>
                {
                    if (!r.HasErrors && GS.Authenticated && GS.GameSparksAuthenticated != null)
                    {
                        GS.GameSparksAuthenticated(r.UserId);
                    }
                });
        }
    }

    public class AccountDetailsRequest
    {
        public void Send(Action<AccountDetailsResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.AccountDetails(me), (json) => new AccountDetailsResponse(json));
        }
    }

    public class ChangeUserDetailsRequest
    {
        string displayName;

        public ChangeUserDetailsRequest SetDisplayName(string displayName) { this.displayName = displayName; return this; }

        public void Send(Action<ChangeUserDetailsResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.ChangeUserDetails(me, displayName),
                (json) => new ChangeUserDetailsResponse(json));
        }
    }

    public class PushRegistrationRequest
    {
        string pushId;

        public PushRegistrationRequest SetPushId(string pushId) { this.pushId = pushId; return this; }

        public void Send(Action<PushRegistrationResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.PushRegistration(me, pushId),
                (json) => new PushRegistrationResponse(json));
        }
    }

    public class GetDownloadableRequest
    {
        string shortCode;

        public GetDownloadableRequest SetShortCode(string shortCode) { this.shortCode = shortCode; return this; }

        public void Send(Action<GetDownloadableResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.GetDownloadable(me, shortCode),
                (json) => new GetDownloadableResponse(json));
        }
    }

    // The game's server scripts (event short codes), one request class each.

    public class LogEventRequest_GetLeaderBoardUsers
    {
        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.LeaderBoardUsers(me), (json) => new LogEventResponse(json));
        }
    }

    public class LogEventRequest_MatchRandom
    {
        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.MatchRandom(me), (json) => new LogEventResponse(json));
        }
    }

    public class LogEventRequest_MatchName
    {
        string userNameForSearch;

        public LogEventRequest_MatchName Set_userNameForSearch(string userNameForSearch)
        {
            this.userNameForSearch = userNameForSearch;
            return this;
        }

        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.MatchName(me, userNameForSearch), (json) => new LogEventResponse(json));
        }
    }

    public class LogEventRequest_CreatePVPBattle
    {
        string battleInfo;

        public LogEventRequest_CreatePVPBattle Set_battleInfo(string battleInfo)
        {
            this.battleInfo = battleInfo;
            return this;
        }

        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.CreatePVPBattle(me, battleInfo), (json) => new LogEventResponse(json));
        }
    }

    public class LogEventRequest_GetMyPVPBattles
    {
        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.MyPVPBattles(me), (json) => new LogEventResponse(json));
        }
    }

    public class LogEventRequest_PosInRaiting
    {
        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.PosInRaiting(me), (json) => new LogEventResponse(json));
        }
    }

    public class LogEventRequest_updateUsersInfo
    {
        string usersInfo;

        public LogEventRequest_updateUsersInfo Set_usersInfo(string usersInfo)
        {
            this.usersInfo = usersInfo;
            return this;
        }

        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.UpdateUsersInfo(me, usersInfo), (json) => new LogEventResponse(json));
        }
    }

    public class LogEventRequest_CC_SetUserInfo
    {
        string userInfo;

        public LogEventRequest_CC_SetUserInfo Set_UserInfo(string userInfo)
        {
            this.userInfo = userInfo;
            return this;
        }

        public void Send(Action<LogEventResponse> callback)
        {
            RequestSender.Send(callback, (me) => GSServer.SetUserInfo(me, userInfo), (json) => new LogEventResponse(json));
        }
    }
}
