/*
 * Drives the player-versus-player flows end to end through the headless game and reads back the
 * screen text, the Saves and the PVPController state. Before each test runs, the constructor
 * points an environment variable at a new JSON file, and every player the test builds connects to
 * that one store. `player` builds a connected, named player with a saved battlefield. `attack`
 * then has the current player find an enemy by name, open the battle and throw bombs through
 * `throwBomb`, and `rating` reads the global list back from the store. The last tests call
 * BattleInfo and PVPController directly to pin down the step, star and coin rules the screen tests
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameSparks.Core;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// PvP: the game server stand-in, connecting, the name, the battlefield and the rating; the battles, defence and replay.
// Each test has its own server store; the players are data folders sharing it (as two processes would).
public class PvpTests : IDisposable
{
    /// <summary>
    /// The drag source for the first inventory slot's draggable element, used both to place
    /// monsters on the own battlefield and to throw bombs in battle.
    /// </summary>
    const string slot = "InventorySlot/DragElem(Clone)";
    /// <summary>
    /// A GUID in "N" format gives 32 hex digits with no dashes, so each test instance gets a store
    /// file no other test touches.
    /// </summary>
    readonly string store = Path.Combine(Path.GetTempPath(), "bomboom-store-" + Guid.NewGuid().ToString("N") + ".json");

    public PvpTests()
    {
        // xUnit builds a new instance for every test, so this runs before each test body and
        // points the game's server side at this test's file; `arrive` reads and writes the same
        // path directly.
        Environment.SetEnvironmentVariable("BOMBOOM_SERVER_STORE", store);
    }

    public void Dispose()
    {
        // Cleared so that later test classes do not keep writing into this test's file.
        Environment.SetEnvironmentVariable("BOMBOOM_SERVER_STORE", null);
        foreach (string name in new[] { "allowed", "signedIn" })   // nobody stays signed in for the other tests
        {
            ((System.Collections.IDictionary)typeof(SocialManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }
    }

    // a returning player past the PvP tutorial, connected, named, with ship1_1 monsters at the (x, y) pairs; its data folder
    static string player(string name, params int[] field)
    {
        Game.StartReturning();
        Saves.instance.setTutorialState(23);
        // The callback is ignored; the run that follows gives the connection game time to finish
        // before the name is set.
        ServerConnectManager.instance.connectToGameSparks((ok) => { });
        Headless.Run(0.3f);
        Saves.instance.setPlayerName(name);
        // Marks the name as already chosen, as a free name accepted in ChoiseName does, so no name
        // popup opens on top of later windows.
        Saves.instance.setPlayerNameChanged(true);
        List<ShipMapData> disposal = new List<ShipMapData>();
        // Reads the values in pairs, and an odd trailing value is skipped; for example {30, 40,
        // 70, 60} gives monsters at (30, 40) and (70, 60), and no values gives an empty disposal
        // that is still saved.
        for (int i = 0; i + 1 < field.Length; i += 2)
        {
            disposal.Add(new ShipMapData() { id = "ship1_1", x = field[i], y = field[i + 1] });
        }
        Saves.instance.setPvpShipsDisposal(disposal);
        // Lets the saved disposal reach the store, where later attacks and the rating read it.
        Headless.Run(0.3f);
        // The folder path, which a test can pass to Game.Start to become this player again after
        // others have played.
        return Game.Data;
    }

    static string throwBomb(int x, int y)
    {
        // The 2.5-second wait lets the step that readyBtn starts play out before the next bomb is
        // dragged; callers ignore the returned screen.
        return Game.Do("drag " + slot + " bottomDropField " + x + " " + y, "click readyBtn", "wait 2.5");
    }

    // the attacker's battle against the player of that name (found by PVPController.attackPlayer, as Recoup does)
    static BattleInfo attack(string name, params int[] bombs)
    {
        PVPController.attackPlayer(name);
        // Gives the lookup by name half a second to find the enemy and show it before attackBtn
        // starts the battle.
        Headless.Run(0.5f);
        Game.Do("click attackBtn", "wait 1");
        for (int i = 0; i + 1 < bombs.Length; i += 2)
        {
            throwBomb(bombs[i], bombs[i + 1]);
        }
        // Index 0 holds because every attacker in these tests is freshly built and has no other
        // battle; the returned object is the one the controller keeps updating, so later asserts
        // see the outcome of later throws.
        return PVPController.instance.getAllChallenges()[0];
    }

    static List<UserInfo> rating()
    {
        List<UserInfo> users = null;
        // If the callback has not fired within the 0.2-second run, null is returned and the caller
        // fails on it.
        ServerConnectManager.instance.GetGlobalRaiting((u) => users = u);
        Headless.Run(0.2f);
        return users;
    }

    static void noExceptions()
    {
        // Any line the headless log starts with "[Exception]" fails the test, including errors
        // that did not stop the flow.
        Assert.DoesNotContain(Headless.log, (l) => l.StartsWith("[Exception]"));
    }

    // ---------------------------------------------------------------- setup: connecting, name, battlefield, rating

    [Fact]
    public void TheMapButtonsConnectRegisteringThePlayerThenAskTheBattlefieldAndTheName()
    {
        Game.StartReturning();
        Saves.instance.setTutorialState(23);
        // Not yet connected, so the rating button opens the connect window instead of the rating.
        Assert.Contains("[CreateConnectWin]", Game.Do("click raitingBtn"));
        Assert.False(GS.Available);

        // okBtn starts the connection and registration; the one-second wait covers both as well as
        // the windows that follow.
        string screen = Game.Do("click okBtn", "wait 1");

        Assert.True(ServerConnectManager.instance.isConnectionOk);
        Assert.NotEmpty(Saves.instance.getGSPlayerId());
        Assert.Contains("windows: Map > MyBaatlefieldWin > ChoiseName", screen);
        // The generated login is also kept in PlayerPrefs under "PlayerName", which the
        // failing-connection test expects to stay empty.
        Assert.Equal(Saves.instance.getPlayerLogin(), PlayerPrefs.GetString("PlayerName", ""));
        bool refused = false;   // nobody else signs in with the user name alone
        new GameSparks.Api.Requests.AuthenticationRequest().SetUserName(Saves.instance.getPlayerLogin()).SetPassword("1").Send((r) => refused = r.HasErrors);
        Headless.Run(0.2f);
        Assert.True(refused);
        // Accepts a name and places one monster, so the next readyBtn can save a battlefield.
        Game.Do("type inputField Alice", "click findBtn", "wait 0.5", "drag " + slot + " bottomDropField 30 40");
        Assert.Contains("windows: Map > RaitingWin", Game.Do("click readyBtn", "wait 1"));   // the rating, not a random battle
        noExceptions();
    }

    [Fact]
    public void AServerThatCannotBeReachedShowsTheInternetProblem()
    {
        Game.StartReturning();
        // /dev/null is a file, not a folder, so a store path below it can be neither read nor
        // created, and the connection fails.
        Environment.SetEnvironmentVariable("BOMBOOM_SERVER_STORE", "/dev/null/server.json");
        // Six seconds of game time pass before the screen is read for the connection error text.
        Assert.Contains("No connection", Game.Do("click challengeBtn", "wait 6"));
        Assert.False(ServerConnectManager.instance.isConnectionOk);
        // A failed connection stores no login.
        Assert.Equal("", PlayerPrefs.GetString("PlayerName", ""));
    }

    [Fact]
    public void ATakenNameIsRefusedAFreeOneSavedAndSentAndTheSignInButtonsNeedASignedInUser()
    {
        // Built first, so "Alice" is already taken in the store when the second player, in a new
        // data folder, tries it.
        player("Alice");
        Game.StartReturning();
        Saves.instance.setTutorialState(23);
        Game.Do("click challengeBtn", "wait 1");

        // Two letters are refused with no wait, before any answer from the server.
        Assert.Contains("too short", Game.Do("type inputField Al", "click findBtn"));
        Assert.Contains("already taken", Game.Do("type inputField Alice", "click findBtn", "wait 0.5"));
        // A refused name leaves the changed flag false, so the name popup is still owed.
        Assert.False(Saves.instance.getPlayerNameChanged());

        string screen = Game.Do("type inputField Bobby", "click findBtn", "wait 0.5");
        Assert.DoesNotContain("[ChoiseName]", screen);
        Assert.True(Saves.instance.getPlayerNameChanged());
        Assert.Contains(rating(), (u) => u.userName == "Bobby");
        // Reloads the saves from disk, which shows the accepted name was written and not just held
        // in memory.
        Game.Restart();
        Assert.Equal("Bobby", Saves.instance.getPlayerName());

        WinManager.instance.PushWin("Prefabs/Popups/ChoiseName", eTranslation.TranslationTop);
        // Both social buttons are pressed while no one is signed in, and neither fills the field.
        Game.Do("wait 0.5", "click vkBtn", "click fbBtn");
        Assert.Equal("", Game.Top<ChoiseName>().inputField.text);   // nobody signed in: refused
        // Registers a signed-in vk user for this test only; Dispose clears it again.
        SocialManager.signInForTest("vk", "Ivan", "");
        Game.Do("click vkBtn");
        Assert.Equal("Ivan", Game.Top<ChoiseName>().inputField.text);
    }

    [Fact]
    public void PlacingTwoMonstersAndOkSavesTheDisposalAndSendsIt()
    {
        player("Alice");
        Assert.Contains("[MyBaatlefieldWin]", Game.Do("click starBtn"));
        // Leaving the battlefield right away brings up a text popup, which okBtn closes before the
        // monsters are placed.
        Assert.Contains("[TextPopUp]", Game.Do("click backBtn"));
        Game.Do("click okBtn");

        Game.Do("drag " + slot + " bottomDropField 30 40", "drag " + slot + " bottomDropField 70 60");
        Assert.Contains("countZone/Text: 2", Game.Do("show"));
        string screen = Game.Do("click readyBtn", "wait 1");

        // Carriage returns are stripped so the check holds with either line ending; after readyBtn
        // only the map is open.
        Assert.StartsWith("windows: Map\n", screen.Replace("\r", ""));
        List<ShipMapData> saved = Saves.instance.getPvpShipsDisposal();
        Assert.Equal(2, saved.Count);
        // pos is built from x and y, and the first monster dragged is the first one saved.
        Assert.Equal(new Vector2(30, 40), saved[0].pos);
        // The store received both monsters, not just the local saves.
        Assert.Equal(2, rating().Find((u) => u.userName == "Alice").pvpShipsDisposal.Count);
    }

    [Fact]
    public void ThePlacesLimitStopsAThirdMonsterAndDraggingBackFreesAPlace()
    {
        player("Alice");
        // A returning player at this stage has two places on the field.
        Assert.Equal(2, Saves.instance.getCountPlacesInBattlefield());
        Game.Do("click starBtn", "drag " + slot + " bottomDropField 30 40", "drag " + slot + " bottomDropField 70 60");

        string screen = Game.Do("drag " + slot + " bottomDropField 50 50");
        Assert.Contains("[TextPopUp]", screen);
        Assert.Contains("Monsters on the field: 2", screen);
        // After the popup closes, a placed monster dragged from bottomField to topGameField goes
        // back, and the counter then reads 3.
        Assert.Contains("countZone/Text: 3", Game.Do("click okBtn", "drag bottomField/DragElem(Clone) topGameField 50 50"));
        // With a place free again, a further drag is accepted without a popup.
        Assert.DoesNotContain("[TextPopUp]", Game.Do("drag " + slot + " bottomDropField 50 50"));

        Game.Do("click readyBtn");
        // Still two monsters saved after the limit was hit and one was dragged back.
        Assert.Equal(2, Saves.instance.getPvpShipsDisposal().Count);
    }

    [Fact]
    public void TheRatingListsThePlayersInRankOrderMarksThePlayerAndChallengesThoseAbove()
    {
        // Alice and Bobby each have one monster, Carol none; they are created in that order and
        // are expected to be listed in that order.
        player("Alice", 50, 50);
        player("Bobby", 50, 50);
        player("Carol");
        string screen = Game.Do("click raitingBtn", "wait 0.5");

        int a = screen.IndexOf("nameLabel: Alice"), b = screen.IndexOf("nameLabel: Bobby"), c = screen.IndexOf("nameLabel: Carol");
        Assert.True(a >= 0 && a < b && b < c, screen);
        // Carol, the current player, is third.
        Assert.Equal(3, Saves.instance.getRaiting());
        Transform carol = Game.Top<RaitingWin>().scroll.transform.GetChild(4);   // after randomEnemys, yourRaiting and two rows
        // The player's own row is tinted this colour and has no challenge button.
        Assert.Equal(new Color(0.8f, 1f, 0f), carol.GetComponent<Image>().color);
        Assert.False(carol.FindChild("Button").gameObject.activeSelf);
        // Button#2 is the second row's button, Bobby's, which is above Carol.
        Assert.Contains("enemyName: Bobby", Game.Do("click RaitingElem(Clone)/Button#2", "wait 0.5"));
    }

    // ---------------------------------------------------------------- battles: attack, result, defence, replay

    [Fact]
    public void AnAttackThatDestroysEveryMonsterEndsWonWithThreeStarsAndCreditsItsCoins()
    {
        player("Alice", 50, 50);
        player("Bobby");
        // One of the two bombs this attack takes: after one hit the progress bar is at half and
        // only the first star shows.
        BattleInfo bi = attack("Alice", 50, 50);
        GameWinPvp win = Game.Top<GameWinPvp>();
        Assert.Equal(0.5f, win.progressFiller.Offset);
        Assert.True(win.progressStar1.gameObject.activeSelf);
        Assert.False(win.progressStar2.gameObject.activeSelf);
        Assert.Contains("strength/Text: 10", Game.Do("show"));
        // The second bomb on the same spot destroys the only monster, which ends the battle.
        throwBomb(50, 50);
        string screen = Game.Do("wait 1");

        Assert.Equal(BattleStateType.BattleStateWin, bi.stateType);
        Assert.Equal(3, bi.starCount);
        Assert.Equal(6, bi.coins);
        // 100 starting coins plus the 6 won gives 106.
        Assert.Equal(106, Saves.instance.getCoins());
        Assert.Equal(15, Saves.instance.getExperiense());
        Assert.Equal(1, Saves.instance.getPvPVins());
        Assert.Contains("windows: Map > AddFavoritePopup > BattleResultSelf > PvpAttackResult > GetOreolWin", screen);
        // okBtn closes GetOreolWin, and the attack result underneath shows the all-destroyed text.
        Assert.Contains("You destroyed all enemy monsters!", Game.Do("click okBtn"));

        // Makes the rewarded video ready and finishing, so watchVideoBtn completes and pays out at
        // once.
        UnityEngine.Advertisements.Advertisement.MakeReadyForTest("rewardedVideoZone", UnityEngine.Advertisements.ShowResult.Finished);
        // The video doubles the 6 won coins to x12 and credits 6 more, 106 + 6 = 112.
        Assert.Contains("coinsLabel: x12", Game.Do("click okBtn", "click watchVideoBtn", "wait 1.5"));
        Assert.Equal(112, Saves.instance.getCoins());
        // The favourite popup's addBtn stores the defender, player2 of the battle.
        Game.Do("click okBtn", "click addBtn");
        Assert.True(Saves.instance.isAllreadyInFavorites(bi.player2Id));
        noExceptions();
    }

    [Fact]
    public void AnAttackThatRunsOutOfStepsUnderHalfDamageEndsLost()
    {
        player("Alice", 30, 40, 70, 60);
        player("Bobby");
        // One bomb hits the monster at (30, 40), and two fall in a corner away from both monsters.
        BattleInfo bi = attack("Alice", 30, 40, 5, 95, 5, 95);
        string screen = Game.Do("wait 1");

        Assert.Equal(BattleStateType.BattleStateLose, bi.stateType);
        // The battle ends after three steps, the count a level-1 enemy allows.
        Assert.Equal(3, bi.steps.Count);
        // 25 per cent damage is under the 50 per cent needed for a star, so the battle is lost.
        Assert.Equal(25, bi.sumDamagePercent);
        Assert.Equal(99, Saves.instance.getCoins());   // the attack cost: 10% of the 12 coins it could win
        Assert.Equal(0, Saves.instance.getPvPVins());
        Assert.Contains("[BattleResultAttacked]", screen);
        Assert.Contains("Your attack failed.", screen);
        // A lost attack shows only BattleResultAttacked, with no PvpAttackResult over it.
        Assert.DoesNotContain("PvpAttackResult", screen);
    }

    [Fact]
    public void TheDefenderGetsTheBattleAndItsPopupOnceWithTheDefenceCoins()
    {
        string alice = player("Alice", 50, 50);
        player("Bobby");
        // All three bombs fall away from Alice's monster, so her defence holds.
        attack("Alice", 5, 95, 5, 95, 5, 95);
        // Alice's folder is opened again; the battle reaches her through the shared store.
        Game.Start(alice);
        string screen = Game.Do("wait 1");

        Assert.Contains("windows: Map > BattleResultAttacked\n", screen.Replace("\r", ""));
        Assert.Contains("Your defence held!", screen);
        Assert.Contains("nameLabel: Bobby", screen);
        Assert.Equal(100 + ConfigManager.getPvpDefenseWinCoins(), Saves.instance.getCoins());
        Assert.True(PVPController.instance.getPastChallenges()[0].isWin);
        Game.Restart();
        // After a restart the popup is not shown again, so it appears only once.
        Assert.StartsWith("windows: Map\n", Game.Do("wait 1").Replace("\r", ""));
    }

    [Fact]
    public void AReplayShowsTheAttackersStepsOnTheOwnFieldAndRecoupAttacksBack()
    {
        string alice = player("Alice", 30, 40, 70, 60);
        player("Bobby", 50, 50);
        // Two bombs on the monster at (30, 40) and one on the monster at (70, 60).
        attack("Alice", 30, 40, 30, 40, 70, 60);
        Game.Start(alice);
        Assert.Contains("Your monsters were destroyed.", Game.Do("wait 1"));

        // okBtn starts the replay of the attacker's steps on Alice's own field.
        string screen = Game.Do("click okBtn", "wait 3");
        Assert.Contains("[GameWinPvp]", screen);
        Assert.Contains("bottomGameField/ship/ItemPrefab(Clone)/strength/Text: 10", screen);
        string last = screen;
        // Polls up to 30 times in half-second waits, 15 seconds at most; `last` keeps the screen
        // from just before the result popup appears.
        for (int i = 0; i < 30 && !screen.Contains("PvpAttackResult"); i++)
        {
            last = screen;
            screen = Game.Do("wait 0.5");
        }
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(last, "ship/ItemPrefab"));   // the end: one monster left, hit once
        Assert.Contains("bottomGameField/ship/ItemPrefab(Clone)/strength/Text: 10", last);
        screen = Game.Do("wait 0.5");
        Assert.Contains("windows: Map > BattleResultAttacked > PvpAttackResult\n", screen.Replace("\r", ""));
        Assert.Contains("The enemy's attack is over.", screen);

        // Recoup looks up the attacker, so the enemy shown is Bobby.
        screen = Game.Do("click okBtn", "click recoupBtn", "wait 0.5");
        Assert.Contains("[PlayerFinded]", screen);
        Assert.Contains("enemyName: Bobby", screen);
        // No next button, since recoup targets one player rather than a random one.
        Assert.DoesNotContain("<image/nextBtn>", screen);
        Assert.Contains("[MyBaatlefieldWin]", Game.Do("click backBtn", "click starBtn", "wait 0.5"));
        noExceptions();
    }

    [Fact]
    public void FindingNobodyShowsCantFoundPlayer()
    {
        player("Alice", 50, 50);
        // Alice is the only player in this store, so the search finds nobody.
        Assert.Contains("[CantFoundPlayer]", Game.Do("click challengeBtn", "wait 0.5"));
        Saves.instance.setCoins(0);
        // With no coins the challenge is stopped by the coins popup before any search.
        Assert.Contains("[NotEnoughCons]", Game.Do("click okBtn", "click challengeBtn"));
    }

    [Fact]
    public void TheAttackTimeoutStopsASecondAttackOnTheSamePlayer()
    {
        player("Alice", 50, 50);
        player("Bobby");
        BattleInfo bi = attack("Alice", 5, 95, 5, 95, 5, 95);
        Game.Do("wait 1", "click okBtn");

        // A second attack right after the first hits the attack timeout instead of finding Alice.
        PVPController.attackPlayer("Alice");
        string screen = Game.Do("wait 0.5");
        Assert.Contains("[PvpAttackTimeout]", screen);
        Assert.DoesNotContain("[PlayerFinded]", screen);
        Game.Do("click btn");
        // The refused attack creates no new battle.
        Assert.Single(PVPController.instance.getAllChallenges());

        // Moves the first battle's last change back one second past the timeout; bi is the object
        // the controller holds, so the next attack is allowed.
        bi.lastChangeTime = DateTime.UtcNow.AddSeconds(-ConfigManager.getPVPAttackTimout() - 1);
        PVPController.attackPlayer("Alice");
        Assert.Contains("[PlayerFinded]", Game.Do("wait 0.5"));
    }

    // ---------------------------------------------------------------- the rules the battles rest on

    [Fact]
    public void StepsCountByEnemyLevelStarsByDamageAndCoinsByDestroyedMonsters()
    {
        Game.Start();
        Saves.instance.setGSPlayerId("me");
        BattleInfo bi = new BattleInfo() { id = "b", player1Id = "me", player2Id = "x", player1Lvl = 3, sumHP = 100 };
        List<int> counts = new List<int>();
        foreach (int level in new[] { 1, 2, 3, 6, 40 })
        {
            bi.player2Lvl = level;
            counts.Add(bi.getStepsCount());
        }
        // The enemy levels 1, 2, 3, 6 and 40 give 3, 3, 4, 5 and 10 steps.
        Assert.Equal(new[] { 3, 3, 4, 5, 10 }, counts);
        bi.player1Id = "x";
        bi.player2Id = "me";
        Assert.Equal(4, bi.getStepsCount());   // the enemy is player1 now

        List<int> stars = new List<int>();
        // With sumHP 100, damage under 50 gives no star, 50 to 74 gives one, 75 to 99 gives two,
        // and only 100 gives three.
        foreach (int damage in new[] { 49, 50, 74, 75, 99, 100 })
        {
            bi.steps = new List<GameStep>() { new GameStep() { sumDamage = damage } };
            stars.Add(bi.starCount);
        }
        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3 }, stars);

        bi.shipDestroed("ship1_1");
        bi.shipDestroed("ship1_1");
        // Two destroyed ship1_1 monsters give 12 coins.
        Assert.Equal(4 * 3, bi.coins);
        List<ShipMapData> field = new List<ShipMapData>() { new ShipMapData() { id = "ship1_1" }, new ShipMapData() { id = "ship1_1" } };
        // A field of two ship1_1 can win 12 coins and costs 1 to challenge.
        Assert.Equal(12, PVPController.canGetCoins(field));
        Assert.Equal(1, PVPController.challengeCost(field));
    }

    [Fact]
    public void TheBattleEndsWhenTheMonstersTheStepsOrTheBombsRunOutAndEachSideSeesItsResult()
    {
        Game.Start();
        Saves.instance.setGSPlayerId("me");
        UserInfo enemy = new UserInfo() { userId = "x", userName = "X", level = 1 };
        enemy.pvpShipsDisposal.Add(new ShipMapData() { id = "ship1_1", x = 50, y = 50 });
        // Two ship1_1 monsters make sumHP 40, which each loop checks.
        enemy.pvpShipsDisposal.Add(new ShipMapData() { id = "ship1_1", x = 20, y = 20 });

        string[] ids = new string[3];
        // Each pass ends a battle in a different way: pass 0 deals all 40 damage, pass 1 uses up
        // the three steps a level-1 enemy gives, and pass 2 passes true to step so the battle ends
        // after one step.
        for (int end = 0; end < 3; end++)
        {
            PVPController.instance.CreateChallenge(enemy, null);
            BattleInfo bi = PVPController.instance.getAllChallenges()[end];
            ids[end] = bi.id;
            Assert.Equal(40, bi.sumHP);
            GameStep step = new GameStep() { sumDamage = end == 0 ? 40 : 5 };
            step.shipsOnEndStep.Add(new ShipMapData() { id = "ship1_1", HP = end == 0 ? 0 : 10 });
            step.shipsOnEndStep.Add(new ShipMapData() { id = "ship1_1", HP = end == 0 ? 0 : 20 });
            PVPController.instance.step(bi.id, step, end == 2);
            // Only the step-limited battle is still current after its first step.
            Assert.Equal(end == 1, bi.isCurrent);
            if (end == 1)
            {
                PVPController.instance.step(bi.id, step, false);
                PVPController.instance.step(bi.id, step, false);
                Assert.False(bi.isCurrent);
            }
        }
        // A restart reloads the battles, so the states below come from saved data.
        Game.Restart();
        BattleInfo won = PVPController.instance.getChallengeById(ids[0]), lost = PVPController.instance.getChallengeById(ids[1]);
        Assert.Equal(BattleStateType.BattleStateWin, won.stateType);
        Assert.Equal(BattleStateType.BattleStateLose, lost.stateType);
        Assert.Equal(BattleStateType.BattleStateLose, PVPController.instance.getChallengeById(ids[2]).stateType);
        // isWin is judged from the player whose id is stored in Saves, so the same battle reads
        // the opposite way for each side.
        Assert.True(won.isWin);
        Assert.False(lost.isWin);
        Saves.instance.setGSPlayerId("x");   // the defender's side of the same battles
        Assert.False(won.isWin);
        Assert.True(lost.isWin);
        // An unknown id gives null, not an exception.
        Assert.Null(PVPController.instance.getChallengeById("none"));
    }

    // ---------------------------------------------------------------- the challenges window, favourites

    // the server's message to this connected player about a battle another player fought against it (as the other
    // process's CreatePVPBattle leaves it in the store)
    BattleInfo arrive(string enemyName)
    {
        // Another player, "enemy1", is player1 and attacked this player, who is player2; the state
        // is a win from the attacker's side.
        BattleInfo bi = new BattleInfo() { id = "battle1", player1Id = "enemy1", player1Name = enemyName, player1Avatar = "f2",
            player2Id = Saves.instance.getGSPlayerId(), player2Name = Saves.instance.getPlayerName(), player2Avatar = "f1",
            stateType = BattleStateType.BattleStateWin, sumHP = 20 };
        // Reads the whole store as a JSON object so only the "messages" entry changes.
        Dictionary<string, object> root = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(store));
        Dictionary<string, object> data = new Dictionary<string, object>() { { "battleInfo", bi.ToString() }, { "battleId", bi.id } };
        // Replaces all pending messages with one "battleWin" message for this player, which
        // carries the battle as a string and its id.
        root["messages"] = new Dictionary<string, object>() { { bi.player2Id, new List<object>() { new Dictionary<string, object>() { { "extCode", "battleWin" }, { "data", data } } } } };
        // Written back to disk; the running game picks the message up during the test's next wait.
        File.WriteAllText(store, Json.Serialize(root));
        return bi;
    }

    [Fact]
    public void ABattleArrivingWhileConnectedOpensTheChallengesWindowWithItMarkedNew()
    {
        player("Alice", 50, 50);
        // An attack by this player itself, dated an hour ahead and marked viewed, which the
        // challenges window does not list.
        PVPController.instance.AddChallenge(new BattleInfo() { id = "own", player1Id = Saves.instance.getGSPlayerId(), player2Id = "x",
            player1Name = "", player2Name = "", player1Avatar = "", player2Avatar = "", stateType = BattleStateType.BattleStateLose, lastChangeTime = DateTime.UtcNow.AddHours(1) });
        Saves.instance.setChellengeViewed("own", true);
        arrive("Mallory");
        string screen = Game.Do("wait 1.5");

        Assert.NotNull(PVPController.instance.getChallengeById("battle1"));
        Assert.Contains("windows: Map > PvpChellingeWin > BattleResultAttacked", screen);
        screen = Game.Do("escape", "wait 0.5");
        // Splitting on the label gives two parts, so Mallory's battle is listed exactly once.
        Assert.Equal(2, screen.Split("CurrentChallengeBtn(Clone)/leftTopLabel: Mallory").Length);
        Assert.Contains("CurrentChallengeBtn(Clone)/newBadge/newText: New!", screen);
        Transform scroll = Game.Top<PvpChellingeWin>().scroll.transform;   // the own battle, not listed, leaves no gap above it
        Button row = scroll.GetChild(scroll.childCount - 1).GetComponent<Button>();
        // -101 × 0.7 + 40 - 660 = -690.7, checked to three decimal places.
        Assert.Equal(-101 * 0.7f + 40 - 660, row.image.rectTransform.anchoredPosition.y, 3);
        noExceptions();
    }

    [Fact]
    public void TheChallengesWindowFindsAnEnemyAtRandomByNameOrAmongTheFavourites()
    {
        player("Bobby", 50, 50);
        // Bobby is the only player in the store so far, so he is first in the rating.
        UserInfo bobby = rating()[0];
        player("Alice");
        WinManager.instance.PushWin("Prefabs/pvp/PvpChellingeWin", eTranslation.TranslationBottom);
        string screen = Game.Do("wait 0.5", "click randomBtn", "wait 0.5");
        Assert.Contains("enemyName: Bobby", screen);
        // A random enemy comes with a next button to move on to another.
        Assert.Contains("<image/nextBtn>", screen);

        Game.Do("click backBtn", "click findByNameBtn", "type inputField Nobody", "click findBtn");
        Assert.Contains("No player found", Game.Do("wait 0.5"));
        screen = Game.Do("type inputField Bobby", "click findBtn", "wait 0.5");
        Assert.Contains("enemyName: Bobby", screen);
        // A search by name shows no next button.
        Assert.DoesNotContain("<image/nextBtn>", screen);

        bobby.raitePos = 7;
        Saves.instance.addFavorites(bobby);
        // The new favourite sits at index 1 and keeps the rank it was given.
        Assert.Equal(7, Saves.instance.getFavorites()[1].raitePos);
        Game.Do("click backBtn", "click favoritesBtn");
        Assert.Contains("leftTopLabel: Bobby", Game.Do("wait 0.5"));
        // #2 is the second favourite row, the one just added.
        Assert.Contains("enemyName: Bobby", Game.Do("click favoriteClickedTableElem(Clone)#2", "wait 0.5"));
    }
}
