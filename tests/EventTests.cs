/*
 * Tests timed events by moving the registration date back and restarting, because events are
 * placed in minutes after registration. A task_event offers five levels and pays its coin gift
 * once, after all five are won. A buff_event either doubles a level's coins or adds a step,
 * depending on which event and player level are reached. The helpers drive the game as the windows
 * do: startRegistered sets the date and level and then restarts, winLevel plays one level to a win
 * and returns the coin change, and getCoinsPopups counts queued coin windows. The last test reads
 * the notifications scheduled when the scene quits.
 */
using System;
using System.Globalization;
using UnityEngine;
using Xunit;

// Timed events (task and buff) and the local notifications scheduled on quit.
public class EventTests
{
    static EventManager events { get { return EventManager.instance; } }

    // a started game whose player registered the given minutes ago, at the given level (events count from registration)
    static void startRegistered(Func<double> minutesAgo, int level = 1)
    {
        Game.Start();
        // The date is stored with DateTime.ToString() in the current culture, the same form that
        // DateTime.Parse reads back in CurrentIsTheRunningEventAndNextTheUpcomingOne.
        Saves.setRegistrationDate(DateTime.UtcNow.AddMinutes(-minutesAgo()).ToString());
        Saves.instance.setLevel(level);
        // The restart makes EventManager work out its events from the new date and level, as it
        // would on a fresh launch.
        Game.Restart();
    }

    // plays level n through GameManager as LevelInfo and GameWin do, winning it; the coins it paid
    static int winLevel(int n)
    {
        // The result is the net coin change over the whole session, so any cost taken when the
        // level starts is included.
        int coins = Saves.instance.getCoins();
        GameManager.instance.StartSession(n);
        GameManager.instance.StartGame();
        // Lets frames run so the level is set up before the win and the result is processed after
        // it.
        Headless.Run(0.5f);
        GameManager.instance.win();
        Headless.Run(0.5f);
        return Saves.instance.getCoins() - coins;
    }

    static int getCoinsPopups()
    {
        int count = 0;
        // Walks the whole WinManager queue and counts only the GetCoins windows, which are the
        // pending coin payouts.
        for (int i = 0; i < WinManager.instance.getQueueSize(); i++)
        {
            count += WinManager.instance.getWindowInQueue(i) is GetCoins ? 1 : 0;
        }
        return count;
    }

    [Fact]
    public void TaskEventAppearsAfterItsFirstApearTimeWithFiveLevelsShowsOnceAndIsRestored()
    {
        // One minute after the first appearance time, so the first task event is already running
        // at start.
        startRegistered(() => ConfigManager.getTaskEventFirstApearTime() + 1);

        Assert.NotNull(Game.Top<EventWin>());
        EventItem ei = events.getCurrentEventInfoForType("task_event");
        Assert.Equal(5, ei.levelNumbers.Length);
        // new bool[5] is all false: none of the five levels is done yet.
        Assert.Equal(new bool[5], ei.levelComplited);
        // After OK the map shows the event icon together with its time label.
        Assert.Contains("eventImg0/time: ", Game.Do("click okBtn"));

        Game.Restart();

        // The event window does not open again, and the event read back has the same start and
        // levels, so it was restored from the saves rather than made anew.
        Assert.Null(Game.Top<EventWin>());
        EventItem back = events.getCurrentEventInfoForType("task_event");
        Assert.Equal(ei.startTime, back.startTime);
        Assert.Equal(ei.levelNumbers, back.levelNumbers);
    }

    [Fact]
    public void ATaskLevelStartsFromTheEventWindowAfterItsTimeIsUp()
    {
        // The event ends 3 / 60.0 minutes, that is 3 seconds, after start. The 60.0 keeps the
        // division in doubles, since 3 / 60 would be 0. The 3000 ms sleep then passes the end.
        startRegistered(() => ConfigManager.getTaskEventFirstApearTime() + ConfigManager.instance.events.Find(e => e.event_type == "task_event").event_duration - 3 / 60.0);
        EventItem ei = events.getCurrentEventInfoForType("task_event");
        System.Threading.Thread.Sleep(3000);

        // The first frame after the end shows the time-is-up text.
        Assert.Contains(Localization.localize("str_time_is_up"), Game.Do("wait 0.1"));
        // levelImg1 is the first task level, levelNumbers[0], and it still starts after the
        // event's time is over.
        Game.Do("click levelImg1", "click okBtn");
        Assert.NotNull(Game.Top<GameWin>());
        Assert.Equal(ei.levelNumbers[0], GameManager.instance.stage_number);
    }

    [Fact]
    public void FinishingTheFiveTaskLevelsPaysTheGiftOnce()
    {
        startRegistered(() => ConfigManager.getTaskEventFirstApearTime() + 1);
        EventItem ei = events.getCurrentEventInfoForType("task_event");
        VirtualShopItem gift = ConfigManager.instance.getVirtualItemForId(ei.event_gift);
        // The gift has to be a coin item so that the payout can be measured in coins below.
        Assert.Equal("coin", gift.item_type);

        // Closes the event window, reopens the event from the map icon and starts its first level.
        Game.Do("click okBtn", "click eventImg0", "click levelImg1", "click okBtn");
        Assert.Equal(ei.levelNumbers[0], GameManager.instance.stage_number);
        Assert.NotNull(Game.Top<GameWin>());
        // The first level is won directly. In each loop pass, the level before is already marked
        // done and no gift is queued yet.
        GameManager.instance.win();
        for (int i = 1; i < 5; i++)
        {
            Assert.True(ei.levelComplited[i - 1]);
            Assert.Equal(0, getCoinsPopups());
            winLevel(ei.levelNumbers[i]);
        }
        // Winning the fifth level queues exactly one coin popup.
        Assert.Equal(1, getCoinsPopups());
        int coins = Saves.instance.getCoins();
        Game.Do("click okBtn");
        // The payout is item_number times the coefficient; for instance, 50 coins with a
        // coefficient of 2 would add 100.
        Assert.Equal(coins + gift.item_number * ConfigManager.getTaskEventItemCountCoef(), Saves.instance.getCoins());

        // Winning a task level again after the gift queues no second gift.
        winLevel(ei.levelNumbers[4]);
        Assert.Equal(0, getCoinsPopups());
    }

    [Fact]
    public void CoinsBuffDoublesALevelsCoins()
    {
        Game.Start();
        // plain is the net coin change for level 1 with no buff running, on a fresh game.
        int plain = winLevel(1);

        // the second buff event, at level 2 the second buff template: double coins
        startRegistered(() => ConfigManager.getBuffEventFirstApearTime() + ConfigManager.getBuffEventApearTime() + 1, 2);

        Assert.Equal(eEventItemType.event_buff_coins, events.getCurrentEventInfoForType("buff_event").typeId);
        // The same level under the coins buff changes the coins by exactly twice that amount.
        Assert.Equal(2 * plain, winLevel(1));
    }

    [Fact]
    public void PlusStepBuffAddsAStep()
    {
        // the third buff event, at level 3 the third buff template: one more step
        startRegistered(() => ConfigManager.getBuffEventFirstApearTime() + 2 * ConfigManager.getBuffEventApearTime() + 1, 3);

        Assert.Equal(eEventItemType.event_buff_plus_step, events.getCurrentEventInfoForType("buff_event").typeId);
        GameManager.instance.StartSession(1);
        // The step count is the level's step_count plus one.
        Assert.Equal(ConfigManager.instance.getLevelForNumber(1).step_count + 1, GameManager.instance.stepsCount);
    }

    [Fact]
    public void CurrentIsTheRunningEventAndNextTheUpcomingOne()
    {
        Game.Start();
        DateTime registration = DateTime.Parse(Saves.getRegistrationDate());
        // Right after registration no buff is running. With the third argument true, the next one
        // is returned, starting at registration plus the first appearance time.
        Assert.Null(events.getCurrentEventInfoForType("buff_event"));
        Assert.Equal(registration.AddMinutes(ConfigManager.getBuffEventFirstApearTime()), events.getCurrentEventInfoForType("buff_event", false, true).startTime);

        // the first buff event has ended: no current one, the next is still ahead
        startRegistered(() => ConfigManager.getBuffEventFirstApearTime() + ConfigManager.instance.events.Find(e => e.event_type == "buff_event").event_duration + 1);

        Assert.Null(events.getCurrentEventInfoForType("buff_event"));
        Assert.True(events.getCurrentEventInfoForType("buff_event", false, true).startTime > DateTime.UtcNow);
        // The task event has already started at this point, while the buff is between events.
        Assert.True(events.getCurrentEventInfoForType("task_event").startTime <= DateTime.UtcNow);
    }

    [Fact]
    public void QuitSchedulesTheCoinsNotificationAtTheTimersTimeAndNoneWhenNotificationsAreOff()
    {
        Game.Start();
        // Tomorrow at 12:00 local time, converted to UTC and stored in the invariant d/M/yyyy form
        // under CoinsGetTime.
        DateTime coinsTime = DateTime.Today.AddDays(1).AddHours(12).ToUniversalTime();
        PlayerPrefs.SetString("CoinsGetTime", coinsTime.ToString("d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
        // The delay is measured before Quit, so the one scheduled can only be the same or a few
        // seconds shorter, hence the range from seconds - 3 to seconds.
        double seconds = (coinsTime - DateTime.UtcNow).TotalSeconds;

        Scene.Quit();

        Notifications.Scheduled first = Notifications.instance.scheduled[0];
        Assert.Equal(Localization.localize("str_push_get_coins_title"), first.title);
        Assert.InRange(first.seconds, seconds - 3, seconds);
        Assert.InRange(Notifications.instance.scheduled[1].seconds - first.seconds, 3 * 3600 - 1, 3 * 3600 + 1);   // the timer's 180 minutes apart

        Game.Restart();
        // With notifications turned off in the saves, quitting schedules nothing at all.
        Saves.instance.setNotifyOn(false);
        Scene.Quit();

        Assert.Empty(Notifications.instance.scheduled);
    }
}
