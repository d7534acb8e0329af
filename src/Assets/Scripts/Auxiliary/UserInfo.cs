/*
 * Holds one player's profile and converts it to and from string-keyed dictionaries. fromDict reads
 * whichever known keys are present, while toDict always writes a fixed set of keys. Integers are
 * written as long, times as milliseconds since the 1970 epoch, and each PvP ship entry goes
 * through ShipMapData's own fromDict and toDict. toDict writes no location, online state or
 * distance.
 */
using System;
using System.Collections.Generic;

public class UserInfo
{
	public string avatarName;
	
	public string userName;
	public int level;
	public string userId = "";
	public string facebookId;
	public bool isOnline = false;
	public int dist = 0;
	public int raiting = 0;
	public int raitePos = 0;
	public int OreolId;
	public DateTime lastUpTime = new DateTime(1970, 1, 1, 0, 0, 0);
	public float Longditute;
	public float Latitide;
	public List<ShipMapData> pvpShipsDisposal = new List<ShipMapData>();
	
	public UserInfo()
	{
		// Level starts at 1 rather than 0, so a dictionary without a level key yields a level-1
		// player.
		this.level = 1;
		this.isOnline = false;
		this.dist = 0;
		this.raiting = 0;
		this.raitePos = 0;
		this.userName = string.Empty;
		this.userId = string.Empty;
		this.facebookId = string.Empty;
		this.avatarName = string.Empty;
		this.lastUpTime = new DateTime(1970, 1, 1, 0, 0, 0);
		this.pvpShipsDisposal = new List<ShipMapData>();
	}
	
	/// <summary>
	/// Orders by rank position ascending: raitePos 3 against 5 gives -1, and equal positions give
	/// 0.
	/// </summary>
	public int RaiteCompareTo(UserInfo obj)
	{
		if (this.raitePos == obj.raitePos)
		{
			return 0;
		}
		return (this.raitePos > obj.raitePos) ? 1 : -1;
	}
	
	public static UserInfo fromDict(Dictionary<string,object> info)
	{
		UserInfo _userInfo = new UserInfo();

		if (info.ContainsKey("userId")) {
			_userInfo.userId = info["userId"].ToString();
		}
		
		if (info.ContainsKey("userName")) {
			_userInfo.userName = (string)info["userName"];
		}

		// When both name keys are present, userNameRaiting wins because it is assigned second.
		if (info.ContainsKey("userNameRaiting")) {
			_userInfo.userName = (string)info["userNameRaiting"];
		}

		// Score takes precedence over raiting, and only the raiting path also copies the value
		// into raitePos. A rank key below overrides raitePos either way, so raiting 40 with rank 7
		// gives raiting 40 and raitePos 7.
		if (info.ContainsKey("Score"))
		{
			_userInfo.raiting = Convert.ToInt32(info["Score"]);
		}
		else if (info.ContainsKey("raiting")) {
			_userInfo.raiting = Convert.ToInt32(info["raiting"]); 
			_userInfo.raitePos = _userInfo.raiting;
		}

		if (info.ContainsKey("rank")) {
			_userInfo.raitePos = Convert.ToInt32(info["rank"]);
		}

		if (info.ContainsKey("facebookId"))
		{
			_userInfo.facebookId = (string)info["facebookId"];
		}
		
		if (info.ContainsKey("level")) {
			_userInfo.level = Convert.ToInt32(info["level"]);
		}

		if (info.ContainsKey("location")) {
			Dictionary<string, object> location = (Dictionary<string, object>) info["location"];
			List<object> coords = (List<object>) location["coordinates"];
			// Coordinates are read longitude first, then latitude.
			_userInfo.Longditute = (float)Convert.ToDouble(coords[0]);
			_userInfo.Latitide = (float)Convert.ToDouble(coords[1]);
		}

		if (info.ContainsKey("PvpShipsDisposal"))
		{
			List<object> shipsInfo = (List<object>)info["PvpShipsDisposal"];

			if (shipsInfo != null)
			{
				foreach (object item in shipsInfo)
				{
					_userInfo.pvpShipsDisposal.Add(ShipMapData.fromDict((Dictionary<string, object>)item));
				}
			}
		}
		
		if (info.ContainsKey("userAvatar")) {
			object avatarName = info["userAvatar"];

			if (avatarName != null){
				_userInfo.avatarName = avatarName.ToString();
			}
		}

		if (info.ContainsKey("OreolId") && info["OreolId"] != null)
			int.TryParse(info["OreolId"].ToString(), out _userInfo.OreolId);

		if (info.ContainsKey("lastUpTime"))
		{
			// The stored number counts milliseconds from the epoch, so 1500 adds 1.5 seconds to
			// it.
			_userInfo.lastUpTime = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(Convert.ToUInt64(info["lastUpTime"]));

		}

		return _userInfo;
	}
	
	public Dictionary<string, object> toDict()
	{
		Dictionary<string,object> _userInfoDict = new Dictionary<string, object>();

		_userInfoDict.Add("userId",userId);
		_userInfoDict.Add("userAvatar",avatarName);
		_userInfoDict.Add("OreolId", (long)OreolId);
		_userInfoDict.Add("userName",userName);
		// raiting is written under Score, so fromDict reads it back through the Score branch and
		// takes raitePos from the rank key.
		_userInfoDict.Add("Score",(long)raiting);
		_userInfoDict.Add("rank",(long)raitePos);
		_userInfoDict.Add("facebookId",facebookId);
		_userInfoDict.Add("level",(long)level);
		// A time before the epoch gives a negative span, which Convert.ToUInt64 rejects with an
		// OverflowException.
		_userInfoDict.Add("lastUpTime", Convert.ToUInt64(this.lastUpTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds));

		List<object> shipsInfo = new List<object>();

		foreach(ShipMapData data in this.pvpShipsDisposal)
		{
			shipsInfo.Add(data.toDict());
		}

		_userInfoDict.Add("PvpShipsDisposal", shipsInfo);


		return _userInfoDict;
	}
}
