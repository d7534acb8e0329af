/*
 * Runs shop, inventory, evolution, wheel and in-app purchase flows the way a player clicks through
 * them from the map. Each test reaches the map with `toMap`, sets its starting point by writing to
 * Saves directly (coins, level, items, wheel sectors, subscription time), clicks through with
 * Game.Do, and compares the saved counts and coins with prices read from ConfigManager. `count`
 * reads how many of an item the player holds, and `item` gives the configured item, price
 * included, for an id. In-app payments are marked with Store.payForTest before the click, and a
 * return to the game is simulated by sending OnApplicationFocus to all objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Shop, inventory, evolution and the wheel of fortune, clicked through from the map as a player does.
public class ShopTests
{
    // a first launch up to the map: the avatar, then the two starter items
    static void toMap()
    {
        Game.Start();
        Game.Do("click okBtn", "click okBtn", "click okBtn");
    }

    static int count(string id)
    {
        VirtualShopItem vsi = Saves.instance.getVirtualShopItem(id);
        // An item never added has no entry and counts as zero.
        return vsi == null ? 0 : vsi.item_number;
    }

    static VirtualShopItem item(string id)
    {
        return ConfigManager.instance.getVirtualItemForId(id);
    }

    [Fact]
    public void BuyingABombTakesItsPriceAndPutsItInTheInventory()
    {
        toMap();
        int coins = Saves.instance.getCoins();
        int bombs = count("bomb1_1");
        Game.Do("click shopBtn", "click bombsImage", "click Bomb I");

        Assert.NotNull(Game.Top<GetItem>());
        Assert.Equal(coins - item("bomb1_1").item_price, Saves.instance.getCoins());
        Assert.Equal(bombs + 1, count("bomb1_1"));
        // After the get-item popup closes, the inventory's bombs tab shows the new count on the
        // slot.
        Assert.Contains("countZone/Text: " + (bombs + 1), Game.Do("click okBtn", "click backBtn", "click inventoryBtn", "click bombsButton"));
    }

    [Fact]
    public void ShopLocksItemsAboveThePlayersLevelAndAsksForCoinsWhenShort()
    {
        toMap();
        Assert.Contains(Localization.localize("str_item_locked_title"), Game.Do("click shopBtn", "click Armadillo I"));
        Assert.Equal(0, count("ship2_1"));

        Saves.instance.setCoins(0);
        Game.Do("click okBtn", "click Grumpy I");
        Assert.NotNull(Game.Top<NotEnoughCons>());
        // Without coins, nothing is bought and the monster count stays at the starting number.
        Assert.Equal(ConfigManager.getStartMonstrCount(), count("ship1_1"));
    }

    [Fact]
    public void AFullInventoryGivesNoSlotsWithTheItemLockedAndBuyingSlotsThereOpensThem()
    {
        toMap();
        Saves.instance.setLevel(10);
        Saves.instance.setCoins(100);
        // Together with the starting bomb1_1, these make four bomb kinds, which fill the open bomb
        // slots, as the AddVirtualShopItem test shows.
        foreach (string id in new[] { "bomb2_1", "bomb3_1", "bomb4_1" })
        {
            Saves.instance.addVirtualShopItem(item(id), 1);
        }
        Game.Do("click shopBtn", "click bombsImage", "click Up laser I");
        Assert.NotNull(Game.Top<NoSlots>());
        // Up laser I, bomb5_1, is still added, but locked, while NoSlots is shown.
        Assert.True(Saves.instance.getVirtualShopItemsLockedForType("bomb").ContainsKey("bomb5_1"));

        int coins = Saves.instance.getCoins();
        Game.Do("click buyBtn");
        Assert.Equal(ConfigManager.getInventoryStartOpenSlotsCount() + ConfigManager.getSlotBuyCount(), Saves.instance.getInventoryOpenSlot("bomb"));
        // Buying slots from the NoSlots popup opens them and unlocks the waiting item.
        Assert.Empty(Saves.instance.getVirtualShopItemsLockedForType("bomb"));
        Assert.Equal(coins - ConfigManager.getSlotBuyCost(), Saves.instance.getCoins());
    }

    [Fact]
    public void EvolutionTurnsFiveItemsIntoOneOfTheNextLevelForItsCost()
    {
        toMap();
        // Tops up to exactly five, whatever the starting count.
        Saves.instance.addVirtualShopItem(item("bomb1_1"), 5 - count("bomb1_1"));
        Game.Do("click inventoryBtn", "click bombsButton");
        // The first row's first slot in the inventory scroll.
        Transform prefab = Game.Top<InventoryWin>().transform.Find("image/scrollView/scroll").GetChild(0).Find("itemSlot").GetChild(0);
        Assert.True(prefab.Find("updateFlag").gameObject.activeSelf);   // the improve badge at 5

        int coins = Saves.instance.getCoins();
        Assert.Contains("Bomb II", Game.Do("click InventorySlot"));
        Game.Do("click createOneBtn");
        Assert.NotNull(Game.Top<GetItem>());
        Assert.Equal(0, count("bomb1_1"));
        Assert.Equal(1, count("bomb1_2"));
        // The price is (next-level price + 5 × current price) × the evolution percent / 100, in
        // integer arithmetic.
        Assert.Equal(coins - (item("bomb1_2").item_price + 5 * item("bomb1_1").item_price) * ConfigManager.getEvolutionCostPercent() / 100, Saves.instance.getCoins());

        // A bomb1_3 is added and has no next level, so clicking its slot shows the max-level
        // popup.
        Saves.instance.addVirtualShopItem(item("bomb1_3"), 1);   // no bomb1_4: the max-level popup
        Game.Do("click okBtn", "click InventorySlot#2");
        Assert.Contains(Localization.localize("str_max_level_item_title"), Game.Do("show"));
    }

    [Fact]
    public void BuyingSlotsInTheInventoryOpensThemAndThenCostsMore()
    {
        toMap();
        int open = Saves.instance.getInventoryOpenSlot("bomb");
        // Slots are numbered from 1, so open + 1 is the first closed slot.
        Game.Do("click inventoryBtn", "click bombsButton", "click InventorySlot#" + (open + 1));
        Assert.NotNull(Game.Top<BuySlots>());
        int coins = Saves.instance.getCoins();
        Game.Do("click buyBtn");
        Assert.Equal(open + ConfigManager.getSlotBuyCount(), Saves.instance.getInventoryOpenSlot("bomb"));
        Assert.Equal(coins - ConfigManager.getSlotBuyCost(), Saves.instance.getCoins());

        // One coin short of twice the base cost is not enough for the second purchase, so the
        // second batch costs at least twice the first.
        Saves.instance.setCoins(2 * ConfigManager.getSlotBuyCost() - 1);
        Game.Do("click InventorySlot#" + (open + ConfigManager.getSlotBuyCount() + 1), "click buyBtn");
        Assert.NotNull(Game.Top<NotEnoughCons>());
        Assert.Equal(open + ConfigManager.getSlotBuyCount(), Saves.instance.getInventoryOpenSlot("bomb"));
    }

    [Fact]
    public void TheFirstSpinOfAFullWheelCreditsItsPrizeAndTheNextAsksForAVideo()
    {
        toMap();
        List<WheelSector> ws = new List<WheelSector>();
        // Twelve equal sectors of 100/12 per cent each, all with the same item, so every spin pays
        // bomb2_1.
        for (int i = 0; i < 12; i++)
        {
            ws.Add(new WheelSector() { item_id = "bomb2_1", item_chance = 100f / 12 });
        }
        Saves.instance.setWheelSectors(ws);
        Game.Do("click wheelBtn", "wait 1");
        // After the free spin, which takes up to ten seconds, the counter reads 9.
        Assert.Contains("startCount: 9", Game.Do("click playBtn", "wait 10"));
        Assert.NotNull(Game.Top<GetItem>());
        Assert.Equal(1, count("bomb2_1"));

        Assert.Contains(Localization.localize("str_noads_header"), Game.Do("click okBtn", "click playBtn", "wait 1"));
        // The refused second spin leaves the count at 9.
        Assert.Equal(9, Saves.instance.getCountWheelSpins());
    }

    [Fact]
    public void TheWheelIsFilledOnFirstLaunchWithOddsAddingTo100()
    {
        toMap();
        foreach (int level in new[] { 1, 12 })
        {
            Saves.instance.setLevel(level);
            // Level 1 checks the wheel filled at first launch; level 12 refills it and checks
            // again.
            if (level > 1) WheelWin.fillWheel();
            float sum = 0;
            foreach (WheelSector s in Saves.instance.getWheelSectors())
            {
                sum += s.item_chance;
            }
            Assert.Equal(12, Saves.instance.getWheelSectors().Count);
            // Compared to two decimal places, since the odds are floats.
            Assert.Equal(100f, sum, 2);
        }
    }

    [Fact]
    public void AnUnpaidCoinPackCreditsNothingAndATestPaidOneIsCredited()
    {
        toMap();
        ShopItem pack = ConfigManager.instance.getShopItemsForType("coins")[0];
        Assert.Contains("countLabel: " + pack.item_number, Game.Do("click shopBtn", "click coinsImage"));
        int coins = Saves.instance.getCoins();
        // The pack is not paid for, so the loader closes and no coins are credited.
        Game.Do("click CoinsShopItem", "wait 1");
        Assert.NotNull(Game.Top<ShopWin>());   // the loader is gone, no popup
        Assert.Equal(coins, Saves.instance.getCoins());

        // Marks this in-app id as paid for the next purchase attempt.
        Store.payForTest(pack.inapp_id);
        Game.Do("click CoinsShopItem", "wait 1");
        Assert.NotNull(Game.Top<GetCoins>());
        Game.Do("click okBtn");
        Assert.Equal(coins + pack.item_number, Saves.instance.getCoins());
        Assert.Equal(1, Saves.instance.getPurchaseCount());
    }

    [Fact]
    public void ASubscriptionPaysAtOnceAndThenOnTheFirstFocusAfter24Hours()
    {
        toMap();
        ShopItem sub = ConfigManager.instance.getShopItemsForType("subs_coins")[0];
        int coins = Saves.instance.getCoins();
        Store.payForTest(sub.inapp_id);
        VirtualShopItem bought = null;
        Game.Do("click shopBtn");
        Game.Top<ShopWin>().setBuyVirtualItemDel(v => bought = v);   // as GameWin sets it
        Game.Do("click coinsImage", "click BestOfferShopItem", "wait 1");
        // The subscription lands in the inventory under the id in its item_icon.
        Assert.Equal(1, count(sub.item_icon));
        Assert.Equal(sub.item_icon, bought.item_id);
        Game.Do("click okBtn", "click okBtn");   // getItem, then GetCoins
        Assert.Equal(coins + sub.item_number, Saves.instance.getCoins());

        SubscriptionCoinsInfo sci = Saves.instance.getCurrentSubscription();
        // A return to the game within 24 hours of the first payment brings no GetCoins popup.
        Headless.SendMessageToAll("OnApplicationFocus", true);
        Headless.Run(1f);
        Assert.Null(Game.Top<GetCoins>());
        // Set back 25 hours and saved again, so the next focus finds a payment due.
        sci.lastGetTime = DateTime.UtcNow.AddHours(-25);
        Saves.instance.setCurrentSubscription(sci);
        Headless.SendMessageToAll("OnApplicationFocus", true);
        Headless.Run(1f);
        Game.Do("click okBtn");
        Assert.Equal(coins + 2 * sub.item_number, Saves.instance.getCoins());
        Assert.Equal(2, Saves.instance.getCurrentSubscription().gettedCoinsCount);
    }

    [Fact]
    public void AddVirtualShopItemLocksANewKindBeyondTheOpenSlots()
    {
        Game.Start();
        int coins = Saves.instance.getCoins();
        // A coin item is turned straight into coins and returns 1.
        Assert.Equal(1, Saves.instance.addVirtualShopItem(item("coin10")));
        Assert.Equal(coins + item("coin10").item_number, Saves.instance.getCoins());

        string[] kinds = { "bomb1_1", "bomb2_1", "bomb3_1", "bomb4_1" };
        foreach (string id in kinds)
        {
            Assert.Equal(2, Saves.instance.addVirtualShopItem(item(id), 2));
        }
        // The fifth bomb kind goes past the open slots, returns 3 and is stored locked.
        Assert.Equal(3, Saves.instance.addVirtualShopItem(item("bomb5_1"), 1));
        Assert.True(Saves.instance.getVirtualShopItem("bomb5_1").isItemLocked);
        // The locked kind is not counted among the bomb items.
        Assert.Equal(kinds.Length, Saves.instance.getVirtualShopItemsForType("bomb").Count);

        Assert.Equal(2, Saves.instance.addVirtualShopItem(item("bomb1_1"), 3));
        Assert.Equal(5, count("bomb1_1"));
        Saves.instance.addVirtualShopItem(item("bomb1_1"), -5);
        // Taking away all five removes the entry entirely.
        Assert.Null(Saves.instance.getVirtualShopItem("bomb1_1"));
    }

    [Fact]
    public void TheUserInfoTabShowsThePlayerAndItsTogglesWork()
    {
        toMap();
        string screen = Game.Do("click inventoryBtn", "click userInfoButton");
        Assert.Contains("playerNameLabel: " + Saves.instance.getPlayerName(), screen);
        Assert.Contains("pvpOreolsImg6/Text: " + ConfigManager.getOreolVins(6), screen);

        // Turns off sound and notifications and opens the mail link.
        Game.Do("click soundBtn", "click notifyBtn", "click mailBtn");
        Assert.False(Saves.instance.getSoundOn());
        Assert.False(SoundManager.instanse.isBackSoundPlaying);
        Assert.False(Saves.instance.getNotifyOn());
        Assert.StartsWith("mailto:", Headless.openedUrls[0]);

        // The fourth avatar button picks avatar "f4".
        Game.Do("click avatarBtn", "click buttons3", "click okBtn");
        Assert.Equal("f4", Saves.instance.getPlayerAvatar());
        Game.Do("click nameBtn");
        Assert.NotNull(Game.Top<ChoiseName>());
        Game.Do("click closeBtn", "click bombsButton", "click infoBtn");
        Assert.NotNull(Game.Top<ItemsInfo>());
        Assert.Contains("Settings", Game.Do("click backBtn", "click backBtn", "click settingsBtn"));
    }
}
