/*
 * Checks the data layer of a started game. Save values survive a restart and are not written as a
 * plain JSON pair, and ConfigManager answers match the raw config assets parsed with MiniJSON.
 * Localization follows the language the game was started with, and a BattleInfo comes back intact
 * from its own string. Every test first calls Game.Start, which gives it an empty data folder, so
 * no test sees another test's saves.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using Xunit;

// The data layer: saves, configs, strings and battles as the started game holds them.
public class DataTests
{
    /// <summary>
    /// Loads Resources/Configs/&lt;name&gt; as a TextAsset and parses its text into the raw
    /// dictionary the tests compare against. A missing asset or a top level that is not a JSON
    /// object ends in an exception, not a null.
    /// </summary>
    static Dictionary<string, object> config(string name)
    {
        return (Dictionary<string, object>)Json.Deserialize(((TextAsset)Resources.Load("Configs/" + name)).text);
    }

    [Fact]
    public void SavesKeepCoinsLevelItemsAndSlotsEncodedAcrossARestart()
    {
        Game.Start();
        Saves.instance.setCoins(123);
        Saves.instance.setLevel(4);
        Saves.instance.addVirtualShopItem(ConfigManager.instance.getVirtualItemForId("bomb2_1"), 3);
        Saves.instance.setInventoryOpenSlot("bomb", 6);
        Saves.instance.save();
        // Only one thing is checked here: the coins do not appear as a readable "Coins":"123" pair
        // in the stored UserInfo string.
        Assert.DoesNotContain("\"Coins\":\"123\"", PlayerPrefs.GetString("UserInfo", ""));

        // Restart quits and starts again on the same data folder with static state cleared, so the
        // reads below must come from what save() wrote.
        Game.Restart();

        Assert.Equal(123, Saves.instance.getCoins());
        Assert.Equal(4, Saves.instance.getLevel());
        Assert.Equal(3, Saves.instance.getVirtualShopItem("bomb2_1").item_number);
        Assert.Equal(6, Saves.instance.getInventoryOpenSlot("bomb"));

        // whole degrees, as MiniJSON on a device writes a double with no fraction
        Saves.instance.recreate("{\"Latitide\":0,\"Longditute\":37}");
        // 0 and 37 are integral JSON numbers, yet they must come back as 0f and 37f from these
        // float getters.
        Assert.Equal(0f, Saves.instance.getLatitide());
        Assert.Equal(37f, Saves.instance.getLongditute());
    }

    [Fact]
    public void ConfigManagerServesEveryConfig()
    {
        Game.Start();
        Dictionary<string, object> constants = (Dictionary<string, object>)config("constant_config")["constants"];
        // Each unboxing cast must match the type MiniJSON boxed the number as. That is double for
        // these constants and long for the user level and item values below. A mismatched cast
        // throws InvalidCastException instead of converting.
        Assert.Equal((int)(double)constants["level_start_cost"], ConfigManager.getLevelStartCost());
        Assert.Equal((int)(double)constants["slot_buy_cost"], ConfigManager.getSlotBuyCost());
        Assert.Equal(((List<object>)config("map_config")["levels"]).Count, ConfigManager.instance.getLevelCount());
        Assert.Equal(((List<object>)config("event_config")["events"]).Count, ConfigManager.instance.events.Count);
        Assert.Equal(((List<object>)config("Shop_config")["shopItems"]).Count, ConfigManager.instance.getAllShopItems().Count);
        // Index 1 of userLevel is compared with the experience for level 2, so the list is
        // zero-based while player levels start at 1.
        Dictionary<string, object> level2 = (Dictionary<string, object>)((List<object>)config("user_config")["userLevel"])[1];
        Assert.Equal((int)(long)level2["experiense"], ConfigManager.getExperienseForLevel(2));

        // The item config asset is the one named by the save's AB config id, so the test reads
        // whichever variant this save was given.
        Dictionary<string, object> items = config(Saves.instance.getABConfigId());
        // Only the first entry of virualShopItems is checked, against the item ConfigManager
        // returns for the same item_id.
        Dictionary<string, object> first = (Dictionary<string, object>)((List<object>)items["virualShopItems"])[0];
        VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId((string)first["item_id"]);
        Assert.Equal((int)(long)first["item_strenght"], vsi.item_strenght);
        Assert.Equal((int)(long)first["item_price"], vsi.item_price);
    }

    [Fact]
    public void LocalizationAnswersInBothLanguagesAndFallsBackToTheKey()
    {
        Dictionary<string, object> lines = (Dictionary<string, object>)config("LinesBomboom")["localaized_strings"];
        foreach (string lang in new[] { "en", "ru" })
        {
            // Each language gets its own Game.Start, which clears Localization's static instance,
            // so the strings table of that language is loaded.
            Game.Start(null, lang);
            Dictionary<string, object> strings = (Dictionary<string, object>)((Dictionary<string, object>)lines[lang])["strings"];
            Assert.Equal(strings["str_ok"], Localization.localize("str_ok"));
            // STR_SHOP in capitals must return the str_shop entry, so lookup does not depend on
            // the key's case.
            Assert.Equal(strings["str_shop"], Localization.localize("STR_SHOP"));
        }
        // A key that is not in the table is returned unchanged. This call runs under ru, the last
        // language started.
        Assert.Equal("str_no_such_key", Localization.localize("str_no_such_key"));
    }

    [Fact]
    public void BattleInfoRoundTripsThroughItsString()
    {
        Game.Start();
        BattleInfo bi = new BattleInfo() { id = "b1", player1Id = "p1", player1Name = "Ann", player1Avatar = "f2", player1Lvl = 3,
            player2Id = "p2", player2Name = "Bob", player2Avatar = "f5", player2Lvl = 7, player2Raiting = 12, sumHP = 40, knockedOutCoins = 6 };
        bi.stateType = BattleStateType.BattleStateWin;
        bi.battleBackImgName = "Background_1_1";
        bi.shipsPlayer2.Add(new ShipMapData() { id = "ship2_1", x = 20, y = 70, HP = 5, shieldHP = 3 });
        GameStep step = new GameStep();
        step.addBombStepInfo(new BombStepInfo(20, 70, "bomb1_1", 10));
        step.shipsOnEndStep.Add(new ShipMapData() { id = "ship2_1", x = 20, y = 70, HP = 0, shieldHP = 0 });
        bi.steps.Add(step);
        // One bombShuted call records one use, read back below as usedBombs["bomb1_1"] == 1.
        bi.bombShuted("bomb1_1");

        BattleInfo back = BattleInfo.fromString(bi.ToString());

        Assert.True(back.IsEqual(bi));
        Assert.Equal("Bob", back.player2Name);
        Assert.Equal(BattleStateType.BattleStateWin, back.stateType);
        Assert.Equal(10, back.steps[0].bombsInfos[0].damage);
        Assert.Equal(1, back.usedBombs["bomb1_1"]);
        // Both times are compared as d/M/yyyy HH:mm:ss text, so anything finer than a second may
        // be lost in the string without failing the test.
        Assert.Equal(bi.lastChangeTime.ToString("d/M/yyyy HH:mm:ss"), back.lastChangeTime.ToString("d/M/yyyy HH:mm:ss"));
    }
}
