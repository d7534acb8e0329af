/*
 * Covers invites, the rating prompt, the minimum-version check and start, quit and pause. The
 * nested Service stands in for remote hosts: BOMBOOM_HOSTS maps each named host to a local
 * HttpListener that records every request body and answers with a settable text. Tests check
 * coins, opened URLs, sent messages, notifications and the files in the game's data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Invites, rate me, the forced update and the app's life cycle.
public class LifeCycleTests
{
    // a local web service for the hosts the game calls, mapped by BOMBOOM_HOSTS: answers every request with `answer`
    sealed class Service : IDisposable
    {
        /// <summary>
        /// The listener runs while the service is in use. Dispose clears the host mapping and
        /// closes it, which makes the pending GetContextAsync throw and ends serve().
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Read on every request, so a test can change the answer between calls.
        /// </summary>
        public string answer = string.Empty;
        public List<string> posts = new List<string>();

        public Service(params string[] hosts)
        {
            // Binding to port 0 lets the system choose a free loopback port. That port is then
            // used for the HTTP listener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string addr = "127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            listener.Prefixes.Add("http://" + addr + "/");
            listener.Start();
            Environment.SetEnvironmentVariable("BOMBOOM_HOSTS", string.Join(",", Array.ConvertAll(hosts, h => h + "=" + addr)));
            serve();
        }

        async void serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                // The request body is recorded under a lock before the reply is sent.
                lock (posts) posts.Add(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                byte[] body = Encoding.UTF8.GetBytes(answer);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("BOMBOOM_HOSTS", null);
            listener.Close();
        }
    }

    [Fact]
    public void EachMessengerInvitePaysItsRewardOnce()
    {
        // Starts with 10 coins so each reward shows up exactly in the total.
        Game.StartReturning(10);
        Game.Do("click inviteBtn");
        foreach (string btn in new[] { "smsBtn", "waBtn", "viBtn", "twBtn" })
        {
            Assert.Contains("[GetCoins]", Game.Do("click " + btn));
            Game.Do("click okBtn");
        }
        // Each of the four messengers pays the invite reward once: 10 + 4 × reward.
        Assert.Equal(10 + 4 * ConfigManager.getInviteRevard(), Saves.instance.getCoins());
        string sms = string.Format(Localization.localize("str_message_sms"), Saves.instance.getPlayerName());
        Assert.Equal("sms:?body=" + WWW.EscapeURL(sms), Headless.openedUrls[0]);
        Assert.StartsWith("twitter://post?message=", Headless.openedUrls[3]);

        // A second SMS invite still opens a URL (five in all) but pays nothing and shows the
        // button as Invited, while the VK reward is still offered.
        string screen = Game.Do("click smsBtn");

        Assert.DoesNotContain("[GetCoins]", screen);
        Assert.Contains("smsLabel: Invited", screen);
        Assert.DoesNotContain("smsCoinCountLabel", screen);
        Assert.Contains("vkCoinCountLabel: x" + ConfigManager.getInviteRevard(), screen);
        Assert.Equal(5, Headless.openedUrls.Count);
        Assert.Equal(10 + 4 * ConfigManager.getInviteRevard(), Saves.instance.getCoins());
    }

    [Fact]
    public void ASignedInVkInviteToTwoFriendsPaysTheReward()
    {
        using Service web = new Service("vk.example");
        // Every avatar download gets this short body as its answer.
        web.answer = "jpeg";
        Game.StartReturning(10);
        // Before signing in, the VK button does not open the friends window.
        Assert.DoesNotContain("[SocialFriendsWin]", Game.Do("click inviteBtn", "click vkBtn", "wait 1"));

        SocialManager.signInForTest("vk", "Ann", "{\"response\":[" +
            "{\"id\":11,\"first_name\":\"Bob\",\"last_name\":\"B\",\"photo_50\":\"http://vk.example/11.jpg\"}," +
            "{\"id\":12,\"first_name\":\"Cid\",\"last_name\":\"C\",\"photo_50\":\"http://vk.example/12.jpg\"}," +
            "{\"id\":13,\"first_name\":\"Dan\",\"last_name\":\"D\",\"photo_50\":\"http://vk.example/13.jpg\"}]}");
        string screen = Game.Do("click vkBtn", "wait 1");

        Assert.Contains("[SocialFriendsWin]", screen);
        Assert.Contains("userName: Dan D", screen);
        // The second friend's avatar sprite is named after its photo URL.
        Assert.Equal("http://vk.example/12.jpg", Scene.Find<Image>("avatar#2").sprite.name);
        // Inviting two friends and pressing OK pays the reward once: 10 + reward.
        Assert.Contains("[GetCoins]", Game.Do("click Bob B", "click Cid C", "click okBtn"));
        Game.Do("click okBtn");
        Assert.Equal(10 + ConfigManager.getInviteRevard(), Saves.instance.getCoins());
        // The last message sent has the form "vk:" + chosen ids + ":" + the invite text.
        Assert.Equal("vk:11,12:" + string.Format(Localization.localize("str_vk_invite"), Saves.instance.getPlayerName()), SocialManager.sent[SocialManager.sent.Count - 1]);
    }

    [Fact]
    public void RateMeAfterALevelUpOpensTheStoreAndIsRemembered()
    {
        Game.StartReturning();
        // Connects first so the connection is up after the next start. 301 seconds of saved game
        // time then lights the star badge on the map.
        ServerConnectManager.instance.connectToGameSparks(delegate { });
        Headless.Run(1f);
        Scene.Quit();
        Saves.instance.setGameTime(301);
        Saves.instance.save();
        Game.Start(Game.Data);
        Assert.True(ServerConnectManager.instance.isConnectionOk);
        Map map = (Map)WinManager.instance.getBottomWin();
        Assert.True(map.radCircleStar.gameObject.activeSelf);

        // Pushes the LevelUp popup directly; its OK leads to the rating prompt.
        WinManager.instance.PushWin("Prefabs/Popups/LevelUp", eTranslation.TranslationBottom, 0f, true, false);
        Assert.Contains("[RaitMePopup]", Game.Do("wait 1", "click okBtn"));
        Game.Do("click rateBtn", "click closeBtn");

        // Exactly one URL is opened, the store rating page, and the click is saved.
        Assert.StartsWith("https://rateme.example/", Assert.Single(Headless.openedUrls));
        Assert.True(Saves.instance.getRateMeClicked());
        Assert.False(map.radCircleStar.gameObject.activeSelf);
        // Once a rating click is saved, the prompt does not open again.
        WinManager.instance.PushWin("Prefabs/Popups/LevelUp", eTranslation.TranslationBottom, 0f, true, false);
        Assert.DoesNotContain("[RaitMePopup]", Game.Do("wait 1", "click okBtn"));
    }

    [Fact]
    public void AResultAsksForARatingAfterAnOddLevelAboveTwoOnlyWithInternet()
    {
        using Service web = new Service("google.com");
        Game.StartReturning();
        // Of levels 2, 4 and 3, only level 3 asks for a rating while google.com answers through
        // the service.
        foreach (int level in new[] { 2, 4, 3 })
        {
            WinManager.instance.PushWin("Prefabs/Popups/ResultWin", eTranslation.TranslationBottom).GetComponent<ResultWin>().setSessionInfo(
                new GameManager.SessionInfo() { levelNumber = level, starCount = 1, coinsDelta = 10, experiensDelta = 10 });
            Assert.Equal(level == 3, Game.Do("wait 1", "click okBtn").Contains("[RaitMePopup]"));
        }
        // Without the service, the same level 3 result does not ask.
        web.Dispose();
        Game.Restart();
        WinManager.instance.PushWin("Prefabs/Popups/ResultWin", eTranslation.TranslationBottom).GetComponent<ResultWin>().setSessionInfo(
            new GameManager.SessionInfo() { levelNumber = 3, starCount = 1, coinsDelta = 10, experiensDelta = 10 });
        Assert.DoesNotContain("[RaitMePopup]", Game.Do("wait 1", "click okBtn"));
    }

    [Fact]
    public void AMinimumVersionAboveTheGamesShowsForceUpdateAndOneBelowStartsTheGame()
    {
        using Service web = new Service("service.example");
        web.answer = "{\"version\": \"1.0.1\"}";
        Game.Start();
        // A minimum version of 1.0.1 keeps ForceUpdate over the splash screen, even after escape.
        // The request sent was the get_minversion post.
        Assert.Contains("windows: SplashScreen > ForceUpdate\n", Game.Do("wait 3", "escape").Replace("\r", ""));
        Assert.Equal("action=get_minversion_bomboom", web.posts[0]);
        Game.Do("click updateBtn");
        Assert.StartsWith("market://", Headless.openedUrls[0]);

        // 0.9.9 is below the game's version, so the start goes on to the map.
        web.answer = "{\"version\": \"0.9.9\"}";
        Game.Start();
        Assert.IsType<Map>(WinManager.instance.getBottomWin());
    }

    [Fact]
    public void CheckVersionComparesMajorMinorAndPatchAndTakesNoAnswerAsGoOn()
    {
        using Service web = new Service("service.example");
        Game.Start();
        // A higher major, minor or patch version gives false; an equal or lower one gives true.
        // The "ok:" answer with 1.0.2 also gives false, while {} and busy give true.
        Dictionary<string, bool> cases = new Dictionary<string, bool>() {
            { "{\"version\": \"2.0.0\"}", false }, { "{\"version\": \"0.9.9\"}", true }, { "{\"version\": \"1.1.0\"}", false },
            { "{\"version\": \"1.0.0\"}", true }, { "ok: {\"version\": \"1.0.2\"}", false }, { "{}", true }, { "busy", true } };
        foreach (KeyValuePair<string, bool> c in cases)
        {
            web.answer = c.Key;
            bool? got = null;
            LoadAppMediator.checkVersion(delegate (bool ok) { got = ok; });
            Headless.Run(0.1f);
            // A callback that is never called leaves got null and fails too; the key is the
            // failure message.
            Assert.True(got == c.Value, c.Key);
        }
        // With no service answering at all, the check also lets the game go on.
        web.Dispose();
        bool? none = null;
        LoadAppMediator.checkVersion(delegate (bool ok) { none = ok; });
        Headless.Run(0.1f);
        Assert.True(none);
    }

    [Fact]
    public void QuittingSavesTheGameTimeAndSchedulesTheReminders()
    {
        Game.StartReturning();
        Headless.Run(5f);
        // The game time after the start's frames plus five more seconds, truncated.
        int played = (int)LoadAppMediator.instance.gameTime;

        Scene.Quit();

        // Quitting schedules 30 notifications with the coins title.
        Assert.Equal(30, Notifications.instance.scheduled.FindAll(n => n.title == Localization.localize("str_push_get_coins_title")).Count);
        Game.Start(Game.Data);
        Assert.Equal(played, Saves.instance.getGameTime());
        // The saved time is played. The start's 3 seconds of frames then bring the live time to
        // played + 3.
        Assert.Equal(played + 3, (int)Math.Round(LoadAppMediator.instance.gameTime));
    }

    [Fact]
    public void AMapBadgeLitForDaysGoesOffWhenHidden()
    {
        Game.Start();
        // A date two days old, in the invariant d/M/yyyy form, lights each of the three badges.
        string twoDaysAgo = DateTime.UtcNow.AddDays(-2).ToString("d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        foreach (string key in new[] { "InviteFriendsBageOn", "ChallengeBageOn", "RaitingBageOn" })
        {
            PlayerPrefs.SetString(key, twoDaysAgo);
        }
        Assert.True(Saves.isInviteFriendsBageOn() && Saves.isChallengeBageOn() && Saves.isRaitingBageOn());

        Saves.hideInviteFriendsBage();
        Saves.hideChallengeBage();
        Saves.hideRaitingBage();

        Assert.False(Saves.isInviteFriendsBageOn());
        Assert.False(Saves.isChallengeBageOn());
        Assert.False(Saves.isRaitingBageOn());
    }

    [Fact]
    public void ASessionPausesLightsTheUserInfoBadgeAfterThreeMinutesReportsOldCrashesAndLogs()
    {
        Game.StartReturning();
        Scene.Quit();
        // 178 saved seconds plus the start's 3 seconds passes 180, which lights the user info
        // badge that was turned off here.
        Saves.instance.setGameTime(178);
        Saves.instance.save();
        Saves.setUserInfoBageOn(false);
        Directory.CreateDirectory(Path.Combine(Game.Data, "crashes"));
        // The text includes the data folder, so the analytics event can be matched to this test.
        File.WriteAllText(Path.Combine(Game.Data, "crashes", "1.txt"), "crash-in-test-" + Game.Data);
        Game.Start(Game.Data);

        Assert.True(Saves.isUserInfoBageOn());
        Assert.Contains(GoogleAnalyticsV4.events, e => e.StartsWith("LogEvent Crashes/") && e.Contains("crash-in-test-" + Game.Data));
        // Each crash file is reported as a Crashes analytics event and then deleted.
        Assert.Empty(Directory.GetFiles(Path.Combine(Game.Data, "crashes")));
        Assert.Contains("LONFL LoadAppMediator::Start", File.ReadAllText(Path.Combine(Game.Data, "log.txt")));

        // Pausing writes the running game time back, and it is already past 180, so the 0 just set
        // is replaced.
        Saves.instance.setGameTime(0);
        Headless.SendMessageToAll("OnApplicationPause", true);
        Assert.True(Saves.instance.getGameTime() > 180);
    }
}
