using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The bot opponent (Bot.cs): made on the first launch, its attacks on the player's battlefield, its answers.
public class BotTests : IDisposable
{
    /// <summary>
    /// A store path unique to each test instance, so the battles counted by serverBattles come only
    /// from this test.
    /// </summary>
    readonly string store = Path.Combine(Path.GetTempPath(), "bomboom-store-" + Guid.NewGuid().ToString("N") + ".json");

    public BotTests()
    {
        // Set before any game starts so that every server write in the test goes to this file.
        // Dispose clears it again so a later test never sees this store.
        Environment.SetEnvironmentVariable("BOMBOOM_SERVER_STORE", store);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("BOMBOOM_SERVER_STORE", null);
    }

    // a returning player past the PvP tutorial whose battlefield holds the items "id x y, id x y, ..."
    static void player(string field, bool connect = false)
    {
        Game.StartReturning();
        // This replaces the state 20 that StartReturning saves.
        Saves.instance.setTutorialState(23);
        if (connect)
        {
            // The callback's result is ignored. The 0.3 seconds of frames below give the connect
            // call time to run before the battlefield is saved.
            ServerConnectManager.instance.connectToGameSparks((ok) => { });
            Headless.Run(0.3f);
        }
        List<ShipMapData> disposal = new List<ShipMapData>();
        foreach (string item in field.Split(','))
        {
            // Each item must be "id x y" with single spaces, and Trim drops the space after each
            // comma. A missing coordinate throws IndexOutOfRangeException, and a non-number throws
            // FormatException.
            string[] w = item.Trim().Split(' ');
            disposal.Add(new ShipMapData() { id = w[0], x = int.Parse(w[1]), y = int.Parse(w[2]) });
        }
        Saves.instance.setPvpShipsDisposal(disposal);
    }

    // the bot's first attack, its time come at the next start
    static BattleInfo botAttack()
    {
        // The time is set a minute in the past so that attack 1 is already due. The restart is
        // what lets the game act on it.
        Saves.instance.setBotAttackTime(1, DateTime.UtcNow.AddMinutes(-1));
        Game.Restart();
        // Find returns null when no challenge has player1Id "bot".
        return PVPController.instance.getAllChallenges().Find((b) => b.player1Id == "bot");
    }

    // the battles the game server stand-in keeps
    int serverBattles()
    {
        // File.ReadAllText throws if nothing has written the store yet. A store with no "battles"
        // key counts as zero.
        Dictionary<string, object> root = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(store));
        return root.ContainsKey("battles") ? ((Dictionary<string, object>)root["battles"]).Count : 0;
    }

    static void noExceptions()
    {
        // Any logged line starting with "[Exception]" fails the test, even if every screen looked
        // right.
        Assert.DoesNotContain(Headless.log, (l) => l.StartsWith("[Exception]"));
    }

    [Fact]
    public void TheFirstLaunchMakesTheBotAFavouriteWithItsTwoAttacksAhead()
    {
        Game.Start();

        UserInfo bot = Saves.instance.getFavorites().Find((u) => Bot.isBot(u));
        Assert.Equal("Captain Boom", bot.userName);
        Assert.Equal(new[] { 25, 3, 1000, 1000 }, new[] { bot.level, bot.OreolId, bot.raiting, bot.raitePos });
        Assert.Equal(4, bot.pvpShipsDisposal.FindAll((s) => s.id == "ship1_1").Count);
        // Attack 1 is due 30 minutes after the first launch and attack 2 1440 minutes (one day)
        // after it. The lower bounds allow for the time the start took.
        Assert.InRange((Saves.instance.getBotAttackTime(1) - DateTime.UtcNow).TotalMinutes, 29, 30);
        Assert.InRange((Saves.instance.getBotAttackTime(2) - DateTime.UtcNow).TotalMinutes, 1439, 1440);
        // Neither time has come at this restart, so no challenge may exist yet.
        Game.Restart();
        Assert.Empty(PVPController.instance.getAllChallenges());
    }

    [Fact]
    public void TheBotsAttackShowsItsPopupItsReplayDropsItsBombsOnTheFieldAndRevengeAttacksTheBot()
    {
        player("ship1_1 50 50");   // one monster: the bot's three random throws always win, and revenge is offered
        BattleInfo bi = botAttack();
        Assert.Equal(1, Saves.instance.getLevel());
        Assert.InRange(bi.steps.Count, 1, 3);   // the turns of a player attacking a level-1 field, not the bot's level's 10
        string screen = Game.Do("wait 1");
        // Removing \r lets the check hold whatever line ending the screen text uses.
        Assert.Contains("windows: Map > BattleResultAttacked\n", screen.Replace("\r", ""));
        Assert.Contains("nameLabel: Captain Boom", screen);

        Game.Do("click okBtn");
        RectTransform field = Game.Top<GameWinPvp>().bottomGameField;
        List<Vector2> crosses = new List<Vector2>();
        HashSet<Transform> seen = new HashSet<Transform>();
        // At most 900 frames. The loop ends early once the replay window closes.
        for (int i = 0; i < 900 && Game.Top<GameWinPvp>() != null; i++)
        {
            Headless.Frame();
            for (int c = 0; c < field.childCount; c++)
            {
                Transform t = field.GetChild(c);
                // A cross stays among the children over many frames, so seen counts each one only
                // once.
                if (t.name.StartsWith("cross") && seen.Add(t))
                {
                    Rect r = field.rect;   // the point from the field's top left corner
                    // Subtracting r.x and r.y measures from the field's bottom left corner.
                    // Subtracting the height as well moves the origin to the top left, so points
                    // below it have a negative y.
                    Vector2 p = new Vector2(t.position.x - field.position.x - r.x, t.position.y - field.position.y - r.y - r.height);
                    crosses.Add(GameManager.fieldPosToCoord(p, r.size));
                }
            }
        }
        // There is one cross per bot throw, and the crosses appear in the order of the throws.
        Assert.Equal(bi.steps.Count, crosses.Count);
        for (int i = 0; i < crosses.Count; i++)
        {
            BombStepInfo b = bi.steps[i].bombsInfos[0];
            // The screen's y runs opposite to the step's y, hence 100 - b.y. For example, a throw
            // at 30,40 is expected near 30,60. The 0.5 allows for rounding through pixel
            // positions.
            Assert.True((crosses[i] - new Vector2(b.x, 100 - b.y)).magnitude < 0.5f, crosses[i] + " " + b.x + "," + b.y);
        }

        screen = Game.Do("wait 1", "click okBtn", "click recoupBtn", "wait 0.5");
        Assert.Contains("enemyName: Captain Boom", screen);
        Assert.Contains("[GameWinPvp]", Game.Do("click attackBtn", "wait 1"));
        // Revenge is a battle with the bot as player 2, the reverse of its attack.
        Assert.Equal("bot", PVPController.instance.getChallengeById(GameManager.instance.challengeId).player2Id);
        noExceptions();
    }

    [Fact]
    public void ABattleAgainstTheBotIsNotSentAndGetsTheBotsAnswerOnceAfterTheDelay()
    {
        // Connected so that the test can show the battle with the bot still does not reach the
        // server.
        player("ship1_1 30 40, ship1_1 70 60", true);
        PVPController.attackPlayer("Captain Boom");
        Game.Do("wait 0.5", "click attackBtn", "wait 1");
        for (int i = 0; i < 4; i++)   // the four bombs of the start
        {
            // Each turn drags the first slot's bomb to the field centre, confirms it, and waits
            // out the throw.
            Game.Do("drag InventorySlot/DragElem(Clone) bottomDropField 50 50", "click readyBtn", "wait 2.5");
        }
        BattleInfo bi = PVPController.instance.getAllChallenges()[0];
        Assert.Equal("bot", bi.player2Id);
        // The battle is finished on this side, yet the store holds no battle: nothing was sent.
        Assert.False(bi.isCurrent);
        Assert.Equal(0, serverBattles());

        Game.Restart();   // the quit schedules the answer
        bi = PVPController.instance.getChallengeById(bi.id);
        // The answer is due exactly two minutes after the battle's last change.
        Assert.Equal(bi.lastChangeTime.AddMinutes(2), Saves.instance.getBotAnswerTime(bi.id));
        Assert.Single(PVPController.instance.getAllChallenges());

        // Moving the answer time a minute into the past makes the next start play the answer.
        Saves.instance.setBotAnswerTime(bi.id, DateTime.UtcNow.AddMinutes(-1));
        Game.Restart();
        string screen = Game.Do("wait 1");
        Assert.Contains("[BattleResultAttacked]", screen);
        Assert.Contains("nameLabel: Captain Boom", screen);
        BattleInfo answer = PVPController.instance.getAllChallenges().Find((b) => b.player1Id == "bot");
        // The bot's answer attacks the player's two-monster battlefield.
        Assert.Equal(2, answer.shipsPlayer2.Count);
        Assert.NotEmpty(answer.steps);
        Game.Restart();
        // A further restart brings no second answer. The count stays 2, and the answer time reads
        // back as 1970-01-01.
        Assert.Equal(2, PVPController.instance.getAllChallenges().Count);
        Assert.Equal(new DateTime(1970, 1, 1), Saves.instance.getBotAnswerTime(bi.id));
        Assert.Equal(0, serverBattles());
        noExceptions();
    }

    [Fact]
    public void TheBotWaitsForABattlefieldAndAttacksOnceAtEachTimeSet()
    {
        Game.StartReturning();
        Saves.instance.setBotAttackTime(1, DateTime.UtcNow.AddMinutes(-1));
        Saves.instance.removeBotAttackTime(2);   // a time never set has not passed
        // With no battlefield the due attack is neither made nor marked done, so it waits for one.
        Bot.answer();
        Assert.Empty(PVPController.instance.getAllChallenges());
        Assert.False(Saves.instance.getBotAlreadyAttacked(1));

        Saves.instance.setPvpShipsDisposal(new List<ShipMapData>() { new ShipMapData() { id = "ship1_1", x = 50, y = 50 } });
        // Two calls while attack 1 is due make only one battle, because the first call marks the
        // attack as done.
        Bot.answer();
        Bot.answer();
        Assert.Single(PVPController.instance.getAllChallenges());
        Assert.True(Saves.instance.getBotAlreadyAttacked(1));
        // Attack 2 has no time set, so it stays undone.
        Assert.False(Saves.instance.getBotAlreadyAttacked(2));
    }

    // the drag node of the bomb panel's slot that holds that bomb
    static string slotOf(string bombId)
    {
        Transform grid = Game.Top<GameWinPvp>().BombGrid.transform;
        int n = 0;
        for (int i = 0; i < grid.childCount; i++)
        {
            Transform dh = grid.GetChild(i).FindChild("DragElem(Clone)");
            if (dh != null && dh.gameObject.activeSelf)
            {
                // n counts only active drag elements, so it gives the 1-based "#n" index that the
                // drag command takes.
                n++;
                if (dh.GetComponent<DragHandeler>().info.item_id == bombId)
                {
                    return "InventorySlot/DragElem(Clone)#" + n;
                }
            }
        }
        // Returns null when no active slot holds that bomb.
        return null;
    }

    // the bomb just dropped on the field put at that point (0..100) exactly, as a finger could put it
    static void exactly(Vector2 coord)
    {
        RectTransform field = Game.Top<GameWinPvp>().bottomGameField;
        int n = 0;
        for (int i = 0; i < field.parent.childCount; i++)
        {
            DragHandeler dh = field.parent.GetChild(i).GetComponent<DragHandeler>();
            // Only a bomb that is on the field is moved. The assert below requires exactly one
            // such bomb.
            if (dh != null && dh.item is Bomb && dh.isOn)
            {
                // The position is set directly, so the throw lands on the bot's coordinate rather
                // than where the drag left it.
                dh.positionOnField = GameManager.coordToFieldPos(coord, field.rect.size);
                n++;
            }
        }
        Assert.Equal(1, n);
    }

    // the bot's choices, in the order botStep asks them: the monster aimed at, the miss in x and y, the bomb of its arsenal
    class Choices : System.Random
    {
        readonly Queue<int> next;

        public Choices(params int[] values)
        {
            next = new Queue<int>(values);
        }

        /// <summary>
        /// The bounds are ignored: queued values come back in order, even outside the range asked
        /// for. Reading past the queue throws InvalidOperationException.
        /// </summary>
        public override int Next(int maxValue)
        {
            return next.Dequeue();
        }

        public override int Next(int minValue, int maxValue)
        {
            return next.Dequeue();
        }
    }

    [Fact]
    public void TheBotsThrowsDamageTheFieldAsTheBattleDoesTheSameBombsOnTheSameField()
    {
        // a monster in a lake, one with a shield behind a border, a border between it and a column of two monsters
        // (a border across), a monster beside the last
        player("ship1_1 20 45, lake4 20 45, ship2_1 50 50, borderVert10 50 50, borderVert10 65 50, ship1_1 80 50, borderHor10 80 65, ship3_1 80 80, ship1_1 90 80");
        Saves.instance.setInventoryOpenSlot("bomb", 5);
        List<string> arsenal = new List<string>(ConfigManager.instance.getVirtualItemsForType("bomb", true, 1).Keys);
        foreach (string id in arsenal)
        {
            // Ten of each bomb, enough for the seven throws.
            Saves.instance.addVirtualShopItem(ConfigManager.instance.getVirtualItemForId(id), 10);
        }
        UserInfo enemy = new UserInfo() { userId = "x", userName = "X", level = 25, pvpShipsDisposal = Saves.instance.getPvpShipsDisposal() };
        // own is the player's battle against this same field. bot is a separate battle on the same
        // field that only botStep fills.
        PVPController.instance.CreateChallenge(enemy, null);
        BattleInfo own = PVPController.instance.getChallengeById(GameManager.instance.challengeId);
        BattleInfo bot = new BattleInfo() { player1Id = "bot", player2Id = "", shipsPlayer2 = enemy.pvpShipsDisposal };
        Game.Do("wait 1");

        // botStep is non-public and static, so it is reached by reflection.
        MethodInfo botStep = typeof(Bot).GetMethod("botStep", BindingFlags.NonPublic | BindingFlags.Static);
        string[] throws = {
            "bomb1_1 0 3 0",    // in the lake, the monster not hit full: nothing
            "bomb1_1 0 0 0",    // in the lake, hit full
            "bomb1_1 1 0 0",    // on the border: half, into the shield
            "bomb3_1 2 5 0",    // the target bomb: full from half the monster on
            "bomb2_1 3 1 0",    // splash on the monster beside
            "bomb4_1 1 -1 2",   // the horizontal line: half on the monster above, stopped by the border before the others
            "bomb5_1 2 0 0",    // the vertical line stopped by the border across
        };
        List<int> damages = new List<int>();
        foreach (string t in throws)
        {
            string[] w = t.Split(' ');
            // The bomb's index in the arsenal goes last, matching the order botStep asks. IndexOf
            // gives -1 for a bomb that is not in the arsenal.
            botStep.Invoke(null, new object[] { bot, new Choices(int.Parse(w[1]), int.Parse(w[2]), int.Parse(w[3]), arsenal.IndexOf(w[0])) });
            BombStepInfo b = bot.lastStep().bombsInfos[0];
            damages.Add(b.damage);
            // The player throws the same bomb at the bot's point. The field's y runs opposite, so
            // 100 - b.y.
            Game.Do("drag " + slotOf(b.bombType) + " bottomDropField " + b.x + " " + (100 - b.y));
            exactly(new Vector2(b.x, 100 - b.y));
            Game.Do("click readyBtn", "wait 2.5");
        }
        // One damage per throw, in the order of the list above.
        Assert.Equal(new[] { 0, 10, 5, 12, 11, 10, 8 }, damages);
        BattleInfo border = new BattleInfo() { player1Id = "bot", player2Id = "", shipsPlayer2 = new List<ShipMapData>() {
            new ShipMapData() { id = "ship1_1", x = 50, y = 50 }, new ShipMapData() { id = "borderVert10", x = 70, y = 27 } } };
        botStep.Invoke(null, new object[] { border, new Choices(0, 40, 0, arsenal.IndexOf("bomb4_1")) });
        Assert.Equal(5, border.lastStep().bombsInfos[0].damage);   // the end of a border near the line halves it
        for (int i = 0; i < bot.steps.Count; i++)
        {
            // Each bot step must match the player's step at the same index, in total damage and in
            // the HP/shield of every monster still alive.
            Assert.Equal(bot.steps[i].sumDamage, own.steps[i].sumDamage);
            List<ShipMapData> ships = bot.steps[i].shipsOnEndStep.FindAll((s) => s.HP > 0);
            Assert.Equal(ships.ConvertAll((s) => s.HP + "/" + s.shieldHP), own.steps[i].shipsOnEndStep.FindAll((s) => s.HP > 0).ConvertAll((s) => s.HP + "/" + s.shieldHP));
        }
        noExceptions();
    }
}
