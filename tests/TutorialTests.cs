/*
 * Plays through the tutorial states with scripted commands and checks the saved state after each
 * step and, for most states, that its localized text is on screen. The helper step runs one
 * command plus a one-second wait, then compares Saves.instance.getTutorialState with the expected
 * number. firstLevel takes a fresh game from launch to state 8, and the shop, inventory and PvP
 * tests build on it or on a returning launch. The last test checks that a one-time tip is shown
 * only on the first of two identical levels.
 */
using Xunit;

// The tutorial: each step shows its text where its caller points and advances on the tap or the action it waits for.
public class TutorialTests
{
    /// <summary>
    /// Drags the first inventory slot's drag element onto the bottom drop field at 50, 50.
    /// </summary>
    const string bomb = "drag InventorySlot/DragElem(Clone) bottomDropField 50 50";

    static void step(int expected, string command)
    {
        string screen = Game.Do(command, "wait 1");
        Assert.Equal(expected, Saves.instance.getTutorialState());
        // For states 12 and 17 only the state number is checked.
        if (expected != 12 && expected != 17)
        {
            Assert.Contains(text(expected), screen);
        }
    }

    /// <summary>
    /// Cuts the text before its first '{' so filled-in placeholders do not break the match. For
    /// example, "Tap {0}" gives "Tap ". A string with no brace, or one that starts with a brace
    /// (index 0), is kept whole.
    /// </summary>
    static string text(int state)
    {
        string s = Localization.localize("str_tutorial_text_" + state);
        return s.Substring(0, s.IndexOf('{') > 0 ? s.IndexOf('{') : s.Length);
    }

    static void firstLevel()
    {
        Game.Start();
        Game.Do("click okBtn", "click okBtn");
        step(1, "click okBtn");
        Game.Do("click LevelButton/Button#1");
        step(2, "click okBtn");
        step(3, "click tapBtn");
        step(4, "click tapBtn");
        // Dropping a bomb moves the state from 4 to 6, with no check in between.
        step(6, bomb);
        Game.Do("click readyBtn");
        step(7, "wait 2");
        Game.Do(bomb, "click readyBtn");
        step(8, "wait 4");
    }

    [Fact]
    public void StepsOneToEightThroughTheFirstLevel()
    {
        string sheet = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "Textures", "tutorial.txt");
        string names = System.IO.File.ReadAllText(sheet);
        // Adds a duplicate sprite name to the sprite sheet; the finally block restores the
        // original text so other tests read the file unchanged.
        System.IO.File.AppendAllText(sheet, "\ntutorialPersIcon1\n");   // two sprites of one name
        try
        {
            firstLevel();
        }
        finally
        {
            System.IO.File.WriteAllText(sheet, names);
        }
        // Level 1 ends with three stars.
        Assert.Equal(3, Saves.instance.getLevelStar(1));
    }

    [Fact]
    public void StepsNineToTwelveThroughTheShopAndARestartContinues()
    {
        firstLevel();
        step(9, "click okBtn");
        // A restart between states 9 and 10 shows the tutorial picks up where it stopped.
        Game.Restart();
        step(10, "click shopBtn");
        step(11, "click Bomb I");
        step(12, "click okBtn");
        // The tutorial purchase leaves five bomb1_1 bombs.
        Assert.Equal(5, Saves.instance.getVirtualShopItem("bomb1_1").item_number);
        step(13, "click backBtn");
    }

    [Fact]
    public void StepsThirteenToSeventeenThroughTheInventoryAndEvolution()
    {
        firstLevel();
        // Repeats the purchase path from the other test without checking each step.
        Game.Do("click okBtn", "wait 1", "click shopBtn", "click Bomb I", "wait 1", "click okBtn", "wait 1");
        step(13, "click backBtn");
        step(14, "click inventoryBtn");
        step(15, "click InventorySlot");
        step(16, "click createOneBtn");
        step(17, "click okBtn");
        // Evolution produces one bomb1_2.
        Assert.Equal(1, Saves.instance.getVirtualShopItem("bomb1_2").item_number);
        Assert.Equal("windows: Map", Game.Do("click backBtn", "wait 1").Split('\n')[0].Trim());
        Assert.True(Saves.instance.isTutorialOfflineComplited());
    }

    [Fact]
    public void StepsTwentyToTwentyThreeThroughTheFirstPvp()
    {
        // A unique temporary store path keeps each run apart; the variable is cleared in finally.
        System.Environment.SetEnvironmentVariable("BOMBOOM_SERVER_STORE", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bomboom-store-" + System.Guid.NewGuid().ToString("N") + ".json"));
        try
        {
            firstPvp();
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("BOMBOOM_SERVER_STORE", null);
        }
    }

    static void firstPvp()
    {
        Game.StartReturning();
        // A first session plays a challenge under the name Alice before the tutorial run under
        // Bobby.
        Game.Do("click challengeBtn", "wait 1", "type inputField Alice", "click findBtn", "wait 1");
        Game.Do("drag InventorySlot/DragElem(Clone) bottomDropField 50 50", "click readyBtn", "wait 1");
        Game.StartReturning();
        // From state 17, clicking the challenge button leads to state 20.
        Saves.instance.setTutorialState(17);

        step(20, "click challengeBtn");
        Game.Do("click tapBtn", "type inputField Bobby");
        step(21, "click findBtn");
        step(22, "drag InventorySlot/DragElem(Clone) bottomDropField 50 50");
        step(23, "click readyBtn");
        Assert.Contains("[PlayerFinded]", Game.Do("show"));
    }

    [Fact]
    public void TheShieldTipShowsOnceForALevelWithAShieldedMonster()
    {
        Game.Start();
        Game.Do("click okBtn", "click okBtn", "click okBtn");
        Saves.instance.setTutorialState(20);
        for (int i = 0; i < 2; i++)
        {
            // Each pass builds a new level with one ship2_1 monster and three bomb1_1 bombs. The
            // session is started before the level is assigned and the game begins.
            Level level = new Level() { stage_number = 1, stage_order = 1, step_count = 3, condition = new Condition("no", 0, "") };
            level.ships.Add(new ShipMapData() { id = "ship2_1", x = 50, y = 50 });
            level.bombs.Add(new BombMapData() { count = 3, type = "bomb1_1" });
            GameManager.instance.StartSession(1);
            GameManager.instance.level = level;
            GameManager.instance.StartGame();
            string screen = Game.Do("wait 1");
            // Tip 32 appears on the first pass only.
            Assert.Equal(i == 0, screen.Contains(text(32)));
            // Removes windows from the top until one is left, so the second pass starts from the
            // same stack.
            while (WinManager.instance.getQueueSize() > 1)
            {
                WinManager.instance.RemoveWin(Game.Top<Window>());
            }
        }
    }
}
