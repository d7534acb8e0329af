// Stand-in for the GameSparks client SDK and the game's server: the responses (built from the JSON the local server answers).
using System;
using System.Collections.Generic;
using MiniJSON;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    // Common part: the raw JSON, and the error object when the server refused ({"error":{...}}).
    public abstract class GSTypedResponse
    {
        readonly string json;
        readonly Dictionary<string, object> data;

        internal GSTypedResponse(string json)
        {
            this.json = json;
            data = Json.Deserialize(json) as Dictionary<string, object>;
            if (data == null) data = new Dictionary<string, object>();
        }

        internal Dictionary<string, object> Data
        {
            get { return data; }
        }

        internal GSData ObjectAt(string key)
        {
            object v;
            if (data.TryGetValue(key, out v) && v is Dictionary<string, object>)
            {
                return new GSData((Dictionary<string, object>)v);
            }
            return null;
        }

        public bool HasErrors
        {
            get { return data.ContainsKey("error"); }
        }

        public GSData Errors
        {
            get { return ObjectAt("error"); }
        }

        public string JSONString
        {
            get { return json; }
        }
    }

    public class RegistrationResponse : GSTypedResponse
    {
        internal RegistrationResponse(string json) : base(json) { }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        internal AuthenticationResponse(string json) : base(json) { }

        internal string UserId
        {
            get { return Data.ContainsKey("userId") ? Data["userId"] as string : null; }
        }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        readonly AccountLocation location;

        internal AccountDetailsResponse(string json) : base(json)
        {
            GSData l = ObjectAt("location");
            location = new AccountLocation();
            location.City = string.Empty;
            location.Country = string.Empty;
            if (l != null)
            {
                location.Latitide = l.GetFloat("latitide") ?? 0f;
                location.Longditute = l.GetFloat("longditute") ?? 0f;
                location.City = l.GetString("city") ?? string.Empty;
                location.Country = l.GetString("country") ?? string.Empty;
            }
        }

        public GSData ScriptData
        {
            get { return ObjectAt("scriptData"); }
        }

        public string UserId
        {
            get { return Data.ContainsKey("userId") ? Data["userId"] as string : null; }
        }

        public AccountLocation Location
        {
            get { return location; }
        }
    }

    // The player's location as AccountDetailsResponse gives it (spellings as the game reads them).
    public class AccountLocation
    {
        public double Latitide { get; internal set; }
        public double Longditute { get; internal set; }
        public string City { get; internal set; }
        public string Country { get; internal set; }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        internal ChangeUserDetailsResponse(string json) : base(json) { }
    }

    public class PushRegistrationResponse : GSTypedResponse
    {
        internal PushRegistrationResponse(string json) : base(json) { }
    }

    public class GetDownloadableResponse : GSTypedResponse
    {
        internal GetDownloadableResponse(string json) : base(json) { }

        public DateTime? LastModified
        {
            get
            {
                object v;
                if (Data.TryGetValue("lastModified", out v) && v != null)
                {
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(v));
                }
                return null;
            }
        }

        public string Url
        {
            get { return Data.ContainsKey("url") ? Data["url"] as string : null; }
        }
    }

    // The answer to every LogEventRequest_*: the server script's results in ScriptData.
    public class LogEventResponse : GSTypedResponse
    {
        internal LogEventResponse(string json) : base(json) { }

        public GSData ScriptData
        {
            get { return ObjectAt("scriptData"); }
        }
    }
}
