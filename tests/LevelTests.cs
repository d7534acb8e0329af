/*
 * Plays map levels through screen commands. Starting level 1 takes 5 coins (100 to 95 here), bombs
 * are dragged onto the bottom field, and results are read from window names in the screen text and
 * from the saves. Other tests check each unlock condition, measure bomb damage on a level built in
 * code that replaces the session's level, and follow a moving ship. Most tests begin as a
 * returning player on the map.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Playing a level of the map: level info, the battle on the field, win and lose.
public class LevelTests
{
    const string bombSlot = "InventorySlot/DragElem(Clone)";

    /// <summary>
    /// One turn: drag the first bomb slot to x, y on the bottom field, press ready, then wait 2.5
    /// seconds for the shot to resolve. Returns the screen after that.
    /// </summary>
    static string throwBomb(float x, float y)
    {
        return Game.Do("drag " + bombSlot + " bottomDropField " + x + " " + y, "click readyBtn", "wait 2.5");
    }

    [Fact]
    public void WinningLevelOneCreditsCoinsExperienceAndStarsAndOpensLevelTwo()
    {
        Game.StartReturning();
        // Level 2 is still locked before level 1 is won.
        Assert.False(GameManager.SatisfiedConditionForLevel(2));
        Game.Do("click LevelButton/Button#1", "click okBtn", "wait 1");
        Assert.Equal(95, Saves.instance.getCoins());

        throwBomb(50, 50);
        // Two hits at the centre win level 1.
        string screen = throwBomb(50, 50);

        Assert.Contains("[ResultWin]", screen);
        Assert.Equal(3, Saves.instance.getLevelStar(1));
        // With 3 stars the coins paid are 3 × minLevelCoins. With 1 star in AWinAfterAMiss..., it
        // is 1 × minLevelCoins.
        Assert.Equal(95 + 3 * ConfigManager.minLevelCoins(), Saves.instance.getCoins());
        Assert.Equal(30, Saves.instance.getExperiense());
        Assert.True(GameManager.SatisfiedConditionForLevel(2));
        // Makes a rewarded ad ready that reports Finished, so the video button can pay out.
        UnityEngine.Advertisements.Advertisement.MakeReadyForTest("rewardedVideoZone", UnityEngine.Advertisements.ShowResult.Finished);
        screen = Game.Do("click watchVideoBtn", "wait 3");   // before the stars are counted: all the coins doubled
        // The video doubles the payout: 95 + 6 × minLevelCoins.
        Assert.Equal(95 + 6 * ConfigManager.minLevelCoins(), Saves.instance.getCoins());
        Assert.Contains("coinsValueLabel: x" + 6 * ConfigManager.minLevelCoins(), screen);
        Assert.True(Game.Top<ResultWin>().star3Img.gameObject.activeSelf);
        screen = Game.Do("click okBtn", "wait 1");
        // Back on the map, the coins label shows the saved total.
        Assert.Contains("coinsValueLabel: " + Saves.instance.getCoins(), screen);
    }

    [Fact]
    public void RunningOutOfStepsShowsMissionFailAndCreditsNothing()
    {
        Game.StartReturning();
        Game.Do("click LevelButton/Button#1", "click okBtn", "wait 1");
        throwBomb(5, 5);
        throwBomb(5, 5);
        // A third miss at 5, 5 ends the level with MissionFail.
        string screen = throwBomb(5, 5);

        Assert.Contains("[MissionFail]", screen);
        // Still 95: the start cost is not returned and nothing is paid.
        Assert.Equal(95, Saves.instance.getCoins());
        Assert.False(Saves.instance.getLevelComplited(1));
        screen = Game.Do("click okBtn", "wait 1");
        // OK leaves the map as the only window.
        Assert.StartsWith("windows: Map\n", screen.Replace("\r", ""));
    }

    [Fact]
    public void ALockedLevelShowsItsConditionAndTooFewCoinsStopTheStart()
    {
        // 3 coins is below the 5 that level 1 costs to start.
        Game.StartReturning(3);
        Assert.Contains("[LevelCondition]", Game.Do("click LevelButton/Button#2"));
        Game.Do("click closeBtn", "click LevelButton/Button#1");
        string screen = Game.Do("click okBtn");
        Assert.Contains("[NotEnoughCons]", screen);
        Assert.Equal(3, Saves.instance.getCoins());
        Assert.DoesNotContain("GameWin", screen);

        // a level in its cooldown after a win keeps the coins
        Saves.instance.setCoins(100);
        // Completes the levels up to the first OpenStage level, then continues up to the first
        // level with a nonzero stage_timer. Setting that level's completion time to now puts it in
        // its cooldown.
        int n = levelWith(eConditionType.ConditionTypeOpenStage);
        for (; ConfigManager.instance.getLevelForNumber(n).stage_timer == 0; n++)
        {
            Saves.instance.setLevelComplited(n);
        }
        Saves.instance.setLastLevelCompliteTime(n);
        // Each escape closes one window on the way back to the map.
        Game.Do("escape", "wait 0.5", "escape", "wait 0.5");
        Game.Top<Map>().LevelStartClick(n);
        screen = Game.Do("wait 0.5", "click okBtn");
        // Coins stay at 100 and no GameWin opens for a level in cooldown.
        Assert.Equal(100, Saves.instance.getCoins());
        Assert.DoesNotContain("GameWin", screen);
    }

    [Fact]
    public void AWinAfterAMissThatUsesEveryStepEarnsOneStar()
    {
        Game.StartReturning();
        Game.Do("click LevelButton/Button#1", "click okBtn", "wait 1");
        throwBomb(5, 5);
        // A miss and then two hits uses every step and still wins, but with 1 star.
        throwBomb(50, 50);
        Assert.Contains("[ResultWin]", throwBomb(50, 50));
        Assert.Equal(1, Saves.instance.getLevelStar(1));
        Assert.Equal(ConfigManager.minLevelCoins(), Saves.instance.getCoins() - 95);
    }

    [Fact]
    public void ABombBoughtFromAnEmptySlotIsChosenFromTheInventoryIntoThePanel()
    {
        Game.StartReturning();
        Saves.instance.setLevel(3);
        Game.Do("click LevelButton/Button#1", "click okBtn", "wait 1");
        Assert.Contains("[TextPopUp]", Game.Do("click BombGrid/Prefabs/elements/InventorySlot#2"));
        Game.Do("click okBtn", "wait 1", "click Splash bomb I", "wait 1", "click okBtn", "click backBtn", "wait 1");
        Assert.Contains("[InventoryWin]", Game.Do("click BombGrid/Prefabs/elements/InventorySlot#2", "wait 1"));

        // After the purchase, the same slot opens the inventory. Choosing the bomb returns to
        // GameWin with one of it in the panel.
        string screen = Game.Do("click Splash bomb I", "wait 1");

        Assert.StartsWith("windows: Map > GameWin\n", screen.Replace("\r", ""));
        Assert.Contains("InventorySlot/itemSlot/Prefabs/elements/ItemPrefab/countZone/Text: 1", screen);
    }

    // the first level of the map with that condition; the levels before it completed
    static int levelWith(eConditionType type)
    {
        // Scans levels 1 to the level count in order and completes every level before the match as
        // a side effect. Returns 0 if no level has the condition.
        for (int n = 1; n <= ConfigManager.instance.getLevelCount(); n++)
        {
            if (ConfigManager.instance.getLevelForNumber(n).condition.type == type)
            {
                for (int i = 1; i < n; i++)
                {
                    Saves.instance.setLevelComplited(i);
                }
                return n;
            }
        }
        return 0;
    }

    [Fact]
    public void EachConditionKindOpensItsLevel()
    {
        Game.StartReturning();
        Assert.True(GameManager.SatisfiedConditionForLevel(levelWith(eConditionType.ConditionTypeNone)));
        // Level 3 is locked for a returning player who has completed nothing.
        Assert.False(GameManager.SatisfiedConditionForLevel(3));

        int n = levelWith(eConditionType.ConditionTypeOpenStage);
        Assert.True(GameManager.SatisfiedConditionForLevel(n));

        n = levelWith(eConditionType.ConditionTypeRaitingSum);
        Assert.False(GameManager.SatisfiedConditionForLevel(n));
        // Three stars on every earlier level reaches this level's rating sum.
        for (int i = 1; i < n; i++)
        {
            Saves.instance.setLevelStar(i, 3);
        }
        Assert.True(GameManager.SatisfiedConditionForLevel(n));

        n = levelWith(eConditionType.ConditionTypeReachLvl);
        Assert.False(GameManager.SatisfiedConditionForLevel(n));
        // Raising the player level to condition_amount meets the condition exactly.
        Saves.instance.setLevel(ConfigManager.instance.getLevelForNumber(n).condition.condition_amount);
        Assert.True(GameManager.SatisfiedConditionForLevel(n));

        n = levelWith(eConditionType.ConditionTypePVPBattles);
        Assert.False(GameManager.SatisfiedConditionForLevel(n));
        // A lost battle, sent through ToString and fromString and added as a challenge, counts as
        // a battle played. Wins are counted separately through addPvPVins.
        BattleInfo bi = BattleInfo.fromString(new BattleInfo() { id = "b", player1Id = "", player1Name = "", player1Avatar = "",
            player2Id = "x", player2Name = "", player2Avatar = "", stateType = BattleStateType.BattleStateLose }.ToString());
        PVPController.instance.AddChallenge(bi);
        Assert.True(GameManager.SatisfiedConditionForLevel(n));

        n = levelWith(eConditionType.ConditionTypePVPBattlesWin);
        Assert.False(GameManager.SatisfiedConditionForLevel(n));
        Saves.instance.addPvPVins(1);
        Assert.True(GameManager.SatisfiedConditionForLevel(n));
    }

    // the damage of one bomb dropped at x, y on the bottom field against the ships of a level
    static int damage(string bomb, float x, float y, params ShipMapData[] ships)
    {
        // Each call starts a new returning player. StartSession(1) sets up the session, and the
        // level is replaced before StartGame, so the battle uses this one-bomb, three-step level.
        Game.StartReturning();
        Level level = new Level() { stage_number = 1, stage_order = 1, step_count = 3, condition = new Condition("no", 0, "") };
        level.ships.AddRange(ships);
        level.bombs.Add(new BombMapData() { count = 3, type = bomb });
        GameManager.instance.StartSession(1);
        GameManager.instance.level = level;
        GameManager.instance.StartGame();
        Game.Do("wait 1");
        throwBomb(x, y);
        return Game.Top<GameWin>().getLastDamageValue();
    }

    /// <summary>
    /// Only id and position are set; HP and shield keep their default values.
    /// </summary>
    static ShipMapData at(string id, int x, int y)
    {
        return new ShipMapData() { id = id, x = x, y = y };
    }

    /// <summary>
    /// Every case uses ship1_1 at 50, 50. bomb1_1 does 10 at the centre, 4 at six units off and 0
    /// at thirty off. The line bombs do a full 10 from x 90 on the same row and from y 5 on the
    /// same column.
    /// </summary>
    [Theory]
    [InlineData("centred", "bomb1_1", 50, 50, 10)]
    [InlineData("partial", "bomb1_1", 56, 50, 4)]
    [InlineData("miss", "bomb1_1", 80, 50, 0)]
    [InlineData("target", "bomb3_1", 55, 50, 12)]
    [InlineData("splash", "bomb2_1", 59, 50, 1)]
    [InlineData("horizontal line", "bomb4_1", 90, 50, 10)]
    [InlineData("vertical line", "bomb5_1", 50, 5, 10)]
    public void BombDamageRules(string rule, string bomb, float x, float y, int expected)
    {
        Assert.Equal(expected, damage(bomb, x, y, at("ship1_1", 50, 50)));
    }

    [Fact]
    public void ShieldLakeAndBorderChangeTheDamage()
    {
        // ship2_1 takes the 10 into its shield: afterwards its hp is still the config strength and
        // its shield is 0.
        Assert.Equal(10, damage("bomb1_1", 50, 50, at("ship2_1", 50, 50)));
        Assert.Equal(ConfigManager.instance.getVirtualItemForId("ship2_1").item_strenght, ship().hp);
        Assert.Equal(0, ship().shieldHP);

        // A lake between the drop point and the ship takes all the damage, yet the shot is not
        // counted as a miss.
        Assert.Equal(0, damage("bomb1_1", 40, 50, at("ship1_1", 50, 50), at("lake4", 45, 50)));
        Assert.False(GameManager.instance.itWasMiss);

        // A border over the ship halves 10 to 5.
        Assert.Equal(5, damage("bomb1_1", 50, 50, at("ship1_1", 50, 50), at("borderVert10", 50, 50)));
        Assert.Equal(5, damage("bomb4_1", 90, 50, at("ship1_1", 50, 50), at("borderVert10", 70, 27)));   // a border's end near the line halves it
    }

    [Fact]
    public void AMonsterMovingUpAndDownTurnsBackWhereItHitsSomething()
    {
        // Three misses far from the ship leave it moving on the field.
        damage("bomb1_1", 5, 5, at("ship5_1", 50, 50));
        Game.Do("wait 0.5");
        float y = ship().positionOnFieldReal.y;
        Game.Do("wait 0.1");
        float dy = ship().positionOnFieldReal.y - y;
        // Sends the collision message by hand, since no physics runs here.
        ship().getUI().SendMessageUpwards("OnTriggerEnter2D", null, SendMessageOptions.DontRequireReceiver);   // the engine's collision
        y = ship().positionOnFieldReal.y;
        Game.Do("wait 0.1");
        // Over the next 0.1 s the ship moves the same distance in the opposite direction, to one
        // decimal place.
        Assert.Equal(-dy, ship().positionOnFieldReal.y - y, 1);
    }

    static Ship ship()
    {
        // Returns the first child of the top field that has a Ship component, or null if there is
        // none.
        Transform field = Game.Top<GameWin>().topGameField;
        for (int i = 0; i < field.childCount; i++)
        {
            Ship s = field.GetChild(i).GetComponent<Ship>();
            if (s != null)
            {
                return s;
            }
        }
        return null;
    }
}
