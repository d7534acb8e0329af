/*
 * Holds the state of the battle being played and turns a single-level win into rewards.
 * StartSession or startPvp set the step budget and flags before a game window is pushed. The game
 * calls step after each move and win when the level is cleared, which computes stars, credits
 * coins and experience, gives star gifts, advances a task event and moves the map on. Static
 * helpers check whether a level is open and convert between level coordinates and field positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//--------------------------------------
//
// the session of one battle: a level of the map, or a PvP attack or its replay
//
//----------------------------------------
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// The result that ResultWin shows after a single-level win.
    /// </summary>
    public class SessionInfo
    {
        public int levelNumber;
        public int starCount;
        public int coinsDelta;
        public int experiensDelta;
    }

    public static GameManager instance = null;

    public bool isPvp;
    public bool isPvpReplay;
    /// <summary>
    /// A session that ends with this still false earns one more star in win.
    /// </summary>
    public bool itWasMiss;
    public string challengeId;
    public Level level;
    public int stage_number;
    public int stepsCount;
    /// <summary>
    /// Starts at 1 and step increments it, so after n moves it is n + 1.
    /// </summary>
    public int currentStep;

    /// <summary>
    /// The window pushed when play starts; win removes it before showing the result.
    /// </summary>
    GameObject gameWin;

    public void Awake()
    {
        instance = this;
    }

    public void StartSession(int levelNumber)
    {
        level = ConfigManager.instance.getLevelForNumber(levelNumber);
        stage_number = levelNumber;
        isPvp = false;
        isPvpReplay = false;
        itWasMiss = false;
        currentStep = 1;
        stepsCount = level.step_count;
        // The extra-step buff adds one step on top of the level's count.
        if (isBuffOn(eEventItemType.event_buff_plus_step))
        {
            stepsCount++;
        }
    }

    public void StartGame()
    {
        // The try and the last level are saved before the window opens.
        Saves.instance.setLevelTry(stage_number);
        Saves.instance.setLastLevelGamed(stage_number);
        Saves.instance.save();
        gameWin = WinManager.instance.PushWin("Prefabs/Windows/GameWin", eTranslation.TranslationBottom);
        Analitycs.senEvent("Stage_started", "stage_number", stage_number.ToString());
    }

    // the level editor: its buttons are hidden in LevelInfo and LevelCondition
    public void StartEdit()
    {
    }

    public void StartPVPSession(string _challengeId)
    {
        startPvp(_challengeId, false);
    }

    public void StartPVPReplay(string _challengeId)
    {
        startPvp(_challengeId, true);
    }

    void startPvp(string _challengeId, bool replay)
    {
        challengeId = _challengeId;
        isPvp = true;
        isPvpReplay = replay;
        itWasMiss = false;
        currentStep = 1;
        // PvP sessions take their step budget from the stored battle, which must already exist.
        stepsCount = PVPController.instance.getChallengeById(challengeId).getStepsCount();
        gameWin = WinManager.instance.PushWin("Prefabs/Windows/GameWinPvp", eTranslation.TranslationBottom);
    }

    // true after the last step
    public bool step()
    {
        currentStep++;
        // With stepsCount 5, the fifth call raises currentStep to 6 and returns true.
        return currentStep > stepsCount;
    }

    public void win()
    {
        SessionInfo si = new SessionInfo();
        si.levelNumber = stage_number;
        si.starCount = 1;
        if (!itWasMiss)
        {
            si.starCount++;
        }
        // currentStep - 1 is the number of moves made, so winning in 3 of 5 steps earns this star
        // while using all 5 does not.
        if (currentStep - 1 < stepsCount)
        {
            si.starCount++;
        }
        // Coins scale with the level but never fall below the config minimum. Example: level 4,
        // coefficient 5 and minimum 30 give 3 stars * 30 = 90, and experience 3 * 4 * 10 = 120.
        // Buffs double these afterwards.
        si.coinsDelta = si.starCount * Math.Max(ConfigManager.minLevelCoins(), stage_number * ConfigManager.getMoneyCoefForSingle());
        si.experiensDelta = si.starCount * stage_number * 10;
        if (isBuffOn(eEventItemType.event_buff_coins))
        {
            si.coinsDelta *= 2;
        }
        if (isBuffOn(eEventItemType.event_buff_xp))
        {
            si.experiensDelta *= 2;
        }

        // The old best is read before saving, so a replay keeps the higher star count and only
        // newly earned stars give gifts.
        int oldStars = Saves.instance.getLevelStar(stage_number);
        Saves.instance.addCoins(si.coinsDelta);
        bool levelUp = Saves.instance.addExperiense(si.experiensDelta);
        Saves.instance.setLevelComplited(stage_number);
        Saves.instance.setLevelStar(stage_number, Math.Max(oldStars, si.starCount));
        Saves.instance.setLastLevelCompliteTime(stage_number);
        Saves.instance.save();

        // gameWin must be the window pushed by StartGame.
        WinManager.instance.RemoveWin(gameWin.GetComponent<Window>());
        WinManager.instance.PushWin("Prefabs/Popups/ResultWin", eTranslation.TranslationBottom).GetComponent<ResultWin>().setSessionInfo(si);
        if (levelUp)
        {
            WinManager.instance.PushWin("Prefabs/Popups/LevelUp", eTranslation.TranslationBottom, 0f, true, false);
        }

        // Gifts go only to stars above the previous best: old 1 and new 3 loop over stars 2 and 3.
        // Star 1's coins are already in coinsDelta, so it is skipped.
        for (int i = oldStars + 1; i <= si.starCount; i++)
        {
            if (!stage_gift_id(i).Equals("coin"))
            {
                giveGift(stage_gift_id(i), 1);
            }
        }
        taskEventProgress();

        // The bottom window must carry a Map; the next level is the one after this.
        Map map = WinManager.instance.getBottomWin().GetComponent<Map>();
        map.setNextLevel(stage_number + 1);

        Analitycs.senEvent("Stage_complited", "stage_number", stage_number.ToString());
    }

    // the gift of a star: the coins of the win for the first, the item the level names for the third
    public string stage_gift_id(int star)
    {
        if (star == 1)
        {
            return "coin";
        }
        // Star 2, or a third star whose icon item is unknown to the config, returns "no".
        if (star == 3 && ConfigManager.instance.getVirtualItemForId(level.icon_id) != null)
        {
            return level.icon_id;
        }
        return "no";
    }

    void giveGift(string id, int count)
    {
        VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(id);
        if (vsi == null)
        {
            return;
        }
        if (vsi.item_type.Equals("coin"))
        {
            // GetCoins credits its coins on OK
            WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0f, true, false).GetComponent<GetCoins>().setCoinsCount(vsi.item_number * count);
            return;
        }
        // A result of 3 from addVirtualShopItem shows the no-slots popup instead of the item
        // popup.
        if (Saves.instance.addVirtualShopItem(vsi, count) == 3)
        {
            WinManager.instance.PushWin("Prefabs/Popups/noSlots", eTranslation.TranslationBottom, 0f, true, false).GetComponent<NoSlots>().setItemId(id);
        }
        else
        {
            WinManager.instance.PushWin("Prefabs/Popups/getItem", eTranslation.TranslationBottom, 0f, true, false).GetComponent<GetItem>().setItemId(id);
        }
    }

    void taskEventProgress()
    {
        EventItem ei = EventManager.instance.getCurrentEventInfoForType("task_event");
        if (ei == null)
        {
            return;
        }
        bool allComplited = true;
        bool changed = false;
        // One pass marks this level and checks whether every level is done. The gift is given only
        // on the win that completes the last open level, so replays do not repeat it.
        for (int i = 0; i < ei.levelNumbers.Length; i++)
        {
            if (ei.levelNumbers[i] == stage_number && !ei.levelComplited[i])
            {
                ei.levelComplited[i] = true;
                changed = true;
            }
            allComplited = allComplited && ei.levelComplited[i];
        }
        if (changed && allComplited)
        {
            // The gift count comes from the config coefficient.
            giveGift(ei.event_gift, ConfigManager.getTaskEventItemCountCoef());
        }
        // Saved even when nothing changed.
        EventManager.instance.saveEvents();
    }

    bool isBuffOn(eEventItemType type)
    {
        EventItem ei = EventManager.instance.getCurrentEventInfoForType("buff_event");
        // Only the current buff event counts, and only when its type matches.
        return ei != null && ei.typeId == type;
    }

    public static bool SatisfiedConditionForLevel(int levelNumber)
    {
        Level l = ConfigManager.instance.getLevelForNumber(levelNumber);
        // Every level after the first needs the previous one completed before its own condition is
        // checked.
        if (l == null || (levelNumber > 1 && !Saves.instance.getLevelComplited(levelNumber - 1)))
        {
            return false;
        }
        int amount = l.condition.condition_amount;
        switch (l.condition.type)
        {
            case eConditionType.ConditionTypeOpenStage:
                return Saves.instance.getLevelComplited(amount);
            case eConditionType.ConditionTypeRaitingSum:
                int stars = 0;
                // The star total covers every configured level, counted from 1.
                for (int i = 1; i <= ConfigManager.instance.getLevelCount(); i++)
                {
                    stars += Saves.instance.getLevelStar(i);
                }
                return stars >= amount;
            case eConditionType.ConditionTypeReachLvl:
                return Saves.instance.getLevel() >= amount;
            case eConditionType.ConditionTypePVPBattlesWin:
                return Saves.instance.getPvPVins() >= amount;
            case eConditionType.ConditionTypePVPBattles:
                return PVPController.instance.getPastChallenges().Count >= amount;
        }
        // Any other condition type passes.
        return true;
    }

    // level coordinates are 0..100 of the field; the fields are anchored at their top left
    public static Vector2 coordToFieldPos(Vector2 coord, Vector2 fieldSize)
    {
        // y is negated because field positions grow downward. Coord (50,20) on a 400x300 field
        // gives (200,-60).
        return new Vector2(coord.x * fieldSize.x / 100f, -coord.y * fieldSize.y / 100f);
    }

    public static Vector2 fieldPosToCoord(Vector2 fieldPos, Vector2 fieldSize)
    {
        // The inverse of coordToFieldPos: (200,-60) on 400x300 gives (50,20).
        return new Vector2(fieldPos.x * 100f / fieldSize.x, -fieldPos.y * 100f / fieldSize.y);
    }

    public static float fieldItemSize(int itemDiameter, float fieldHeight)
    {
        // Diameters are a percentage of field height, so 10 on a field 300 high gives 30.
        return itemDiameter * fieldHeight / 100f;
    }
}
