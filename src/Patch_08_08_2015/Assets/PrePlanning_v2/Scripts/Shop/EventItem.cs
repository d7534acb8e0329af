/*
 * Describes one timed event and stores it as a dictionary for Saves. The fields from the config
 * give the type, the minimum player level, the duration in minutes, the order among events of its
 * type, the icon and the gift. startTime, newEvent and the parallel arrays of level numbers and
 * done flags hold the player's state. copy round-trips through the save dictionary, so every saved
 * field is copied and the arrays are new.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public enum eEventItemType {
	event_task,
	event_buff_xp,
	event_buff_coins,
	event_buff_plus_step
}

//--------------------------------------
//
// a timed event: a task (finish its 5 levels in time for a gift) or a buff
//
//----------------------------------------
public class EventItem {
	public string event_id;
	public string event_type;
	public int event_condition;
	public int event_duration; //minutes
	public int event_turn;
	public string event_icon;
	public string event_gift;
	public eEventItemType typeId;

	public DateTime startTime;
	public bool newEvent;
	public int[] levelNumbers = new int[0];
	public bool[] levelComplited = new bool[0];

	const string timeFormat = "d/M/yyyy HH:mm:ss";

	public void setId(string id) {
		event_id = id;
		// The id must exactly name an eEventItemType member, or Enum.Parse throws; typeId is what
		// buff checks compare.
		typeId = (eEventItemType)Enum.Parse(typeof(eEventItemType), id);
	}

	public bool isOld() {
		// An event is old once its duration has passed since its start: one starting at 12:00 with
		// 90 minutes is old after 13:30.
		return startTime.AddMinutes(event_duration) < DateTime.UtcNow;
	}

	public string getIconName() {
		return event_icon;
	}

	public EventItem copy() {
		EventItem ei = fromDictForSave(toDictForSave());
		// startTime is set again after the round trip because the text format drops fractions of a
		// second.
		ei.startTime = startTime;
		return ei;
	}

	public Dictionary<string,object> toDictForSave() {
		Dictionary<string,object> result = new Dictionary<string, object>();
		result.Add("event_id", event_id);
		result.Add("event_type", event_type);
		// Numbers are stored as long, matching what the JSON reader gives back and what
		// fromDictForSave casts.
		result.Add("event_condition", (long)event_condition);
		result.Add("event_duration", (long)event_duration);
		result.Add("event_turn", (long)event_turn);
		result.Add("event_icon", event_icon);
		result.Add("event_gift", event_gift);
		// The invariant culture keeps the text readable by ParseExact whatever the device locale.
		result.Add("startTime", startTime.ToString(timeFormat, CultureInfo.InvariantCulture));
		result.Add("newEvent", newEvent);
		List<object> numbers = new List<object>();
		List<object> complited = new List<object>();
		for (int i = 0; i < levelNumbers.Length; i++) {
			numbers.Add((long)levelNumbers[i]);
			complited.Add(levelComplited[i]);
		}
		result.Add("levelNumbers", numbers);
		result.Add("levelComplited", complited);
		return result;
	}

	public static EventItem fromDictForSave(Dictionary<string,object> d) {
		// A dictionary without an id or a start time gives null; a missing other key throws.
		if (d == null || !d.ContainsKey("event_id") || !d.ContainsKey("startTime")) {
			return null;
		}
		EventItem result = new EventItem();
		result.setId((string)d["event_id"]);
		result.event_type = (string)d["event_type"];
		result.event_condition = (int)((long)d["event_condition"]);
		result.event_duration = (int)((long)d["event_duration"]);
		result.event_turn = (int)((long)d["event_turn"]);
		result.event_icon = (string)d["event_icon"];
		result.event_gift = (string)d["event_gift"];
		// Parsed times are marked UTC so that isOld compares them with UtcNow.
		result.startTime = DateTime.SpecifyKind(DateTime.ParseExact((string)d["startTime"], timeFormat, CultureInfo.InvariantCulture), DateTimeKind.Utc);
		result.newEvent = (bool)d["newEvent"];
		List<object> numbers = (List<object>)d["levelNumbers"];
		List<object> complited = (List<object>)d["levelComplited"];
		result.levelNumbers = new int[numbers.Count];
		// Both arrays take the length of levelNumbers, so the two saved lists must be the same
		// length.
		result.levelComplited = new bool[numbers.Count];
		for (int i = 0; i < numbers.Count; i++) {
			result.levelNumbers[i] = (int)((long)numbers[i]);
			result.levelComplited[i] = (bool)complited[i];
		}
		return result;
	}
}
