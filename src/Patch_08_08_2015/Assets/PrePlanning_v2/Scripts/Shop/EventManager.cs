/*
 * Keeps the player's scheduled events, loaded lazily from Saves and written back through
 * saveEvents. addEvents drops expired events and schedules the current and next slot of each type
 * from the registration date. Other code asks getCurrentEventInfoForType for the active or
 * upcoming event of a type. A task event also gets a set of levels chosen when it is created.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//--------------------------------------
//
// the timed events: the n-th event of a type starts at registration + first appear time + n * appear interval,
// taken in turn from the config's events of that type that the player's level allows
//
//----------------------------------------
public class EventManager : MonoBehaviour {
	public static EventManager instance = null;

	List<EventItem> events = null;

	public void Awake() {
		instance = this;
	}

	List<EventItem> getEvents() {
		if (events == null) {
			events = Saves.instance.getEventsInfo();
		}
		return events;
	}

	public void addEvents() {
		// Expired events are dropped before scheduling.
		getEvents().RemoveAll(e => e.isOld());
		DateTime registration;
		// Without a parsable registration date, no events are scheduled.
		if (!DateTime.TryParse(Saves.getRegistrationDate(), out registration)) {
			return;
		}
		scheduleEvents("task_event", registration.AddMinutes(ConfigManager.getTaskEventFirstApearTime()), ConfigManager.getTaskEventApearTime());
		scheduleEvents("buff_event", registration.AddMinutes(ConfigManager.getBuffEventFirstApearTime()), ConfigManager.getBuffEventApearTime());
		saveEvents();
	}

	void scheduleEvents(string type, DateTime first, int interval) {
		List<EventItem> templates = new List<EventItem>();
		foreach (EventItem ei in ConfigManager.instance.events) {
			if (ei.event_type.Equals(type) && ei.event_condition <= Saves.instance.getLevel()) {
				templates.Add(ei);
			}
		}
		// If no template is allowed at the player's level, this type gets no events.
		if (templates.Count == 0) {
			return;
		}
		// Templates rotate by event_turn: slot i uses template i mod count, so with 3 templates
		// slot 4 uses the second.
		templates.Sort((a, b) => a.event_turn.CompareTo(b.event_turn));

		int turn = 0;
		if (DateTime.UtcNow > first) {
			// turn is the slot running now. 250 minutes after first with interval 120 gives slot
			// 2, so slots 2 and 3 are scheduled.
			turn = (int)((DateTime.UtcNow - first).TotalMinutes / interval);
		}
		for (int i = turn; i <= turn + 1; i++) {
			DateTime start = first.AddMinutes((double)i * interval);
			// A slot that already has an event of this type is skipped, so repeated calls add no
			// duplicates and keep the levels already chosen.
			if (getEvents().Exists(e => e.event_type.Equals(type) && e.startTime == start)) {
				continue;
			}
			EventItem ei = templates[i % templates.Count].copy();
			ei.startTime = start;
			// A slot whose duration has already ended is not added.
			if (ei.isOld()) {
				continue;
			}
			if (type.Equals("task_event")) {
				ei.newEvent = true;
				ei.levelNumbers = chooseLevels(5);
				ei.levelComplited = new bool[ei.levelNumbers.Length];
			}
			// events is already loaded by the getEvents calls above.
			events.Add(ei);
		}
	}

	// levels the player can open, then the next ones
	int[] chooseLevels(int count) {
		// Levels whose conditions are met go into open; up to count of the others, in level order,
		// go into next.
		List<int> open = new List<int>();
		List<int> next = new List<int>();
		for (int n = 1; n <= ConfigManager.instance.getLevelCount(); n++) {
			if (GameManager.SatisfiedConditionForLevel(n)) {
				open.Add(n);
			} else if (next.Count < count) {
				next.Add(n);
			}
		}
		List<int> result = new List<int>();
		// Picks open levels at random without repeats. With 3 open levels and count 5, all 3 are
		// taken and then the first 2 of next.
		while (result.Count < count && open.Count > 0) {
			int k = Utils.RandomValue(0, open.Count);
			result.Add(open[k]);
			open.RemoveAt(k);
		}
		for (int i = 0; result.Count < count && i < next.Count; i++) {
			result.Add(next[i]);
		}
		result.Sort();
		return result.ToArray();
	}

	public void saveEvents() {
		Saves.instance.setEventsInfo(getEvents());
	}

	// the current event of the type, or with isNext the upcoming one
	public EventItem getCurrentEventInfoForType(string type, bool b2 = false, bool isNext = false) {
		EventItem result = null;
		foreach (EventItem ei in getEvents()) {
			if (!ei.event_type.Equals(type) || ei.isOld()) {
				continue;
			}
			// With isNext false this takes the earliest started event, with true the earliest one
			// not yet started; expired events are never returned.
			bool started = ei.startTime <= DateTime.UtcNow;
			if (started != isNext && (result == null || ei.startTime < result.startTime)) {
				result = ei;
			}
		}
		return result;
	}
}
