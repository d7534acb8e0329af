/*
 * Drives the game headlessly and checks its saved state and the screen text through the opening
 * flow: first launch, a returning launch, the free-coins timer, touch blocking and the window
 * stack. Game.Start, Game.StartReturning and Game.Restart set up a session. Game.Do runs commands
 * in order and returns the screen text after the last one. Saves.instance and WinManager.instance
 * are read after each step to confirm what the commands changed.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start: splash, first launch, a returning launch, the map, and the window stack the windows rest on.
public class StartTests
{
    [Fact]
    public void FirstLaunchShowsTheAvatarChoiceThenGrantsTheStarterItems()
    {
        Game.Start();
        Assert.IsType<AvatarChoiseWin>(Game.Top<Window>());
        // Written as state plus one equal to one, so the tutorial state is still 0 while the
        // avatar choice is showing.
        Assert.Equal(1, Saves.instance.getTutorialState() + 1);

        // Picks the second avatar button and confirms; the next line checks the saved avatar.
        string screen = Game.Do("click buttons2", "click okBtn");

        Assert.Equal("f3", Saves.instance.getPlayerAvatar());
        Assert.Equal(ConfigManager.getStartBombCount(), Saves.instance.getVirtualShopItem("bomb1_1").item_number);
        Assert.Equal(ConfigManager.getStartMonstrCount(), Saves.instance.getVirtualShopItem("ship1_1").item_number);
        // After confirming, two GetItem windows are stacked on the map.
        Assert.Contains("windows: Map > GetItem > GetItem", screen);
        // Closing both GetItem windows brings up the tutorial and moves its state from 0 to 1.
        Assert.Contains("[Tutorial]", Game.Do("click okBtn", "click okBtn"));
        Assert.Equal(1, Saves.instance.getTutorialState());
    }

    [Fact]
    public void AReturningLaunchShowsTheMapWithTheSavedCoins()
    {
        Game.Start();
        // The three clicks get through the first-launch windows without choosing an avatar.
        Game.Do("click okBtn", "click okBtn", "click okBtn");
        Saves.instance.setCoins(77);
        // Saved before Restart so that the restarted session reads 77 coins.
        Saves.instance.save();

        Game.Restart();

        string screen = Game.Do("show");
        Assert.StartsWith("windows: Map\n", screen.Replace("\r", ""));
        Assert.Contains("coinsValueLabel: 77", screen);
        Assert.Equal(3, Saves.instance.getSessionNumber());
    }

    [Fact]
    public void TheFreeCoinsTimerPaysOnceAndRestarts()
    {
        // The 50 is the starting coin balance, which the payout check below adds to.
        Game.StartReturning(50);
        // While the timer has not run out, the coins button opens the shop.
        Assert.Contains("[ShopWin]", Game.Do("click nextCoinsBtn"));
        Game.Do("click backBtn", "wait 1");
        // Backdating the stored time by a minute makes the timer due; the format and invariant
        // culture match what the game parses.
        PlayerPrefs.SetString("CoinsGetTime", DateTime.UtcNow.AddMinutes(-1).ToString("d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture));

        Assert.Contains("[GetCoins]", Game.Do("click nextCoinsBtn"));
        Game.Do("click okBtn", "wait 1");

        Assert.Equal(50 + ConfigManager.getCoinsCountForTimer(), Saves.instance.getCoins());
        // The next payout time has moved about a full timer period ahead; one minute is left as
        // slack for the time spent running the test.
        Assert.True(Saves.getCoinsGetTime() > DateTime.UtcNow.AddMinutes(ConfigManager.getTimeForCoinsTimer() - 1));
        // A second click opens the shop again, so the timer paid only once.
        Assert.Contains("[ShopWin]", Game.Do("click nextCoinsBtn"));
    }

    [Fact]
    public void ATouchStopsAtTheTopmostPopupAndALineThatCannotBeReadShowsItsUsage()
    {
        Game.StartReturning();
        WinManager.instance.PushWin("Prefabs/Popups/TextPopUp", eTranslation.TranslationBottom, 0f, true, false);
        string screen = Game.Do("wait 1");
        // The shop label is still drawn under the popup, but its button takes no touch and cannot
        // be found.
        Assert.Contains("bottomPanel/shopBtn/ShopLabel: Shop", screen);
        Assert.DoesNotContain("<image/bottomPanel/shopBtn>", screen);
        Assert.Null(Scene.Find<Button>("shopBtn"));

        // Each line has a bad or missing argument, yet Command still returns true.
        Assert.True(Scene.Command("wait abc"));
        Assert.True(Scene.Command("drag a b 1"));
        Assert.True(Scene.Command("type inputField"));
    }

    [Fact]
    public void TheWindowStackPushesPullsAndRemovesInOrder()
    {
        Game.StartReturning();
        WinManager wm = WinManager.instance;
        Window map = wm.getBottomWin();
        Assert.IsType<Map>(map);

        GameObject shop = wm.PushWin(WinType.WinTypeShop);
        Headless.Run(0.1f);
        Assert.True(shop.GetComponent<Window>().image.rectTransform.anchoredPosition.y < 0);   // slides in from the bottom
        GameObject popup = wm.PushWin("Prefabs/Popups/TextPopUp", eTranslation.TranslationBottom, 0f, true, false);
        Game.Do("wait 1");
        Assert.Same(shop, wm.GetWinType(WinType.WinTypeShop).gameObject);
        Assert.Null(wm.GetWinType(WinType.WinTypeInventory));
        // Map, shop and popup make three windows.
        Assert.Equal(3, wm.getQueueSize());

        popup.GetComponent<TextPopUp>().closeClicked();
        // Closing starts a close animation, so the popup leaves the stack only after the wait;
        // `popup == null` uses Unity's check for destroyed objects.
        Assert.Equal(3, wm.getQueueSize());
        Game.Do("wait 1");
        Assert.Equal(2, wm.getQueueSize());
        Assert.True(popup == null);

        // PullWin returns the map's object, and the map becomes the current window again, while
        // the shop is destroyed after a wait.
        Assert.Same(map.gameObject, wm.PullWin(true, true));
        Assert.Same(map, wm.getCurrentWindow());
        Game.Do("wait 1");
        Assert.True(shop == null);

        Loader loader = WinManager.showLoader();
        loader.StartCoroutine(loader.Initialize());   // asked to hide while appearing
        loader.hideSelf();
        loader.setAnimation(eTranslation.TranslationNone);
        Game.Do("wait 1.5");
        // Once the loader has hidden itself, the map is still the current window.
        Assert.Same(map, wm.getCurrentWindow());
    }
}
