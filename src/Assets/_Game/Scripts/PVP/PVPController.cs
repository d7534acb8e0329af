/*
 * Keeps the player's PvP battles as BattleInfo objects, loaded lazily from the JSON string in
 * Saves and written back whole after each change. Static entry points start a random or named
 * attack: they check the connection and tryPvp, ask ServerConnectManager for a match, and then
 * show the found enemy, a timeout popup or an error window. CreateChallenge records a new battle
 * and starts its session in GameManager. step appends moves, decides when the battle ends and, for
 * a non-bot enemy, sends the finished battle to the server. Coin rewards and attack costs are
 * computed from the defender's field.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

//--------------------------------------
//
// the PvP battles of the player (kept in Saves) and the search of an enemy
//
//----------------------------------------
public class PVPController : MonoBehaviour {
    public static PVPController instance = null;

    /// <summary>
    /// Null until getChallenges first reads Saves; every access goes through getChallenges, so the
    /// cache is filled before use.
    /// </summary>
    List<BattleInfo> challenges = null;

    public void Awake(){
        instance = this;
    }

    List<BattleInfo> getChallenges(){
        if( challenges == null ){
            challenges = new List<BattleInfo>();
            // A missing or non-list JSON value leaves an empty list; the cast needs each element
            // to be a JSON object.
            List<object> list = Json.Deserialize(Saves.getPVPChallenges()) as List<object>;
            if( list != null ){
                foreach( object obj in list ){
                    challenges.Add( BattleInfo.fromDictionary((Dictionary<string, object>)obj) );
                }
            }
        }
        return challenges;
    }

    void save(){
        List<object> list = new List<object>();
        foreach( BattleInfo bi in getChallenges() ){
            list.Add( bi.toDictionary() );
        }
        // The whole list is rewritten each time, so Saves holds one JSON array of every battle.
        Saves.setPVPChallenges( Json.Serialize(list) );
    }

    public BattleInfo getChallengeById(string id){
        foreach( BattleInfo bi in getChallenges() ){
            // Returns the first battle with that id, or null when none matches.
            if( bi.id.Equals(id) ){
                return bi;
            }
        }
        return null;
    }

    public void AddChallenge(BattleInfo bi){
        BattleInfo old = getChallengeById(bi.id);
        if( old != null ){
            // An identical copy leaves both the list and the save untouched. A changed copy
            // replaces the old entry, which moves it to the end of the list.
            if( old.IsEqual(bi) ){
                return;
            }
            getChallenges().Remove(old);
        }
        getChallenges().Add(bi);
        save();
    }

    public List<BattleInfo> getAllChallenges(){
        // A new list, so callers can change it without altering the cache; the BattleInfo objects
        // themselves are shared.
        return new List<BattleInfo>( getChallenges() );
    }

    public List<BattleInfo> getCurrentChallenges(){
        return getChallenges().FindAll( bi => bi.isCurrent );
    }

    public List<BattleInfo> getPastChallenges(){
        return getChallenges().FindAll( bi => !bi.isCurrent );
    }

    // a battle the server sent while the player plays: the challenges window with it marked new (over the map, on the
    // next frame, once ServerConnectManager.GetMessages has refreshed the current window)
    public void showNewChallenge(string battleId){
        // Only two cases act: an open challenges window gets the badge at once, and the map gets a
        // new challenges window. Any other window ignores the battle.
        PvpChellingeWin current = WinManager.instance.getCurrentWindow() as PvpChellingeWin;
        if( current != null ){
            current.SetNewBadge(battleId);
        }else if( WinManager.instance.getCurrentWindow() is Map ){
            StartCoroutine( pushChallengesWin(battleId) );
        }
    }

    IEnumerator pushChallengesWin(string battleId){
        yield return null;
        WinManager.instance.PushWin("Prefabs/pvp/PvpChellingeWin", eTranslation.TranslationBottom).GetComponent<PvpChellingeWin>().SetNewBadge(battleId);
    }

    public static void RandomClicked(){
        // A null name asks the server for a random enemy.
        findEnemy( null );
    }

    public static void attackPlayer(string userName){
        // Favourites are searched first for a bot with this name. A match never reaches the
        // server, and return ends the call even when tryPvp refuses.
        foreach( UserInfo ui in Saves.instance.getFavorites() ){
            if( Bot.isBot(ui) && ui.userName.Equals(userName) ){   // the bot is no player of the server: it is kept in the favourites
                if( PvpChellingeWin.tryPvp() ){
                    showEnemy( ui, true );
                }
                return;
            }
        }
        findEnemy( userName );
    }

    static void findEnemy(string userName){
        // Both checks come before the loader, so a refused attack shows no loader.
        if( !ServerConnectManager.instance.isConnectionOk ){
            WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            return;
        }
        if( !PvpChellingeWin.tryPvp() ){
            return;
        }
        WinManager.showLoader();
        // The callback hides the loader in every outcome. A failed request shows the internet
        // window, a success without a user shows the not-found popup, and a user opens the enemy
        // window, with hideNext true only for an attack by name.
        findMatchDelegate found = (UserInfo ui, bool isSuccesfull) => {
            WinManager.hideLoader();
            if( !isSuccesfull ){
                WinManager.instance.getCurrentWindow().ShowInternetProblemWin();
            }else if( ui == null ){
                WinManager.instance.PushWin("Prefabs/Popups/CantFoundPlayer", eTranslation.TranslationTop, 0, true, false);
            }else{
                showEnemy( ui, userName != null );
            }
        };
        if( userName == null ){
            ServerConnectManager.instance.FindMatchRandom( found );
        }else{
            ServerConnectManager.instance.FindMatchName( userName, found );
        }
    }

    // the found enemy, or the timeout popup when the player attacked this enemy a short time ago
    static void showEnemy(UserInfo ui, bool hideNext){
        DateTime lastAttack = DateTime.MinValue;
        foreach( BattleInfo bi in instance.getChallenges() ){
            // Finds the latest change of any battle this player started against this enemy. With
            // none, lastAttack stays MinValue, the elapsed time is huge and no timeout follows.
            if( bi.isFirstPlayer && bi.player2Id.Equals(ui.userId) && bi.lastChangeTime > lastAttack ){
                lastAttack = bi.lastChangeTime;
            }
        }
        // The timeout applies only to attacks by name; random matches always show the enemy.
        // Example: a timeout of 3600 and a last attack 1000 s ago show the popup.
        if( hideNext && (DateTime.UtcNow - lastAttack).TotalSeconds < ConfigManager.getPVPAttackTimout() ){
            WinManager.instance.PushWin("Prefabs/pvp/PvpAttackTimeout", eTranslation.TranslationBottom).GetComponent<PvpAttackTimeout>().setTimeUser(lastAttack, ui);
            return;
        }
        WinManager.instance.PushWin("Prefabs/pvp/PlayerFinded", eTranslation.TranslationBottom).GetComponent<PlayerFinded>().setEnemy(ui, hideNext);
    }

    // the coins for destroying every monster with three stars
    public static int canGetCoins(List<ShipMapData> disposal){
        int coins = 0;
        foreach( ShipMapData smd in disposal ){
            VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(smd.id);
            if( vsi != null && vsi.type == VirtualShopItemType.VirtualShopItemTypeShip ){
                // Integer division per monster, then the total times three; unknown and non-ship
                // items add nothing. Example: prices 100 and 250 with coefficient 10 give (10 +
                // 25) * 3 = 105.
                coins += vsi.item_price / ConfigManager.getPVPCoinsCoef();
            }
        }
        return coins * 3;
    }

    public static int challengeCost(List<ShipMapData> disposal){
        // A percentage of the three-star reward, rounded down: 105 coins at 20 percent cost 2100 /
        // 100 = 21.
        return canGetCoins(disposal) * ConfigManager.getPvpAttackCostPercent() / 100;
    }

    public static string getRandomBackgroundImgName(){
        // One world per 16 levels plus one, and RandomValue excludes its upper bound. With 40
        // levels, worlds is 3 and the background number is 1 to 3.
        int worlds = ConfigManager.instance.getLevelCount() / 16 + 1;
        return "Background_" + Utils.RandomValue(1, worlds + 1).ToString() + "_1";
    }

    public void CreateChallenge(UserInfo enemy, string battleBackImgName){
        BattleInfo bi = new BattleInfo();
        // A new hyphen-free GUID becomes the battle id, so the battle is added as a new entry.
        bi.id = Guid.NewGuid().ToString("N");
        bi.player1Id = Saves.instance.getGSPlayerId();
        bi.player1Name = Saves.instance.getPlayerName();
        bi.player1Avatar = Saves.instance.getPlayerAvatar();
        bi.player1Lvl = Saves.instance.getLevel();
        bi.player1Oreol = Saves.instance.getOreolId();
        bi.player1Raiting = Saves.instance.getRaiting();
        bi.player2Id = enemy.userId;
        bi.player2Name = enemy.userName;
        bi.player2Avatar = enemy.avatarName;
        bi.player2Lvl = enemy.level;
        bi.player2Oreol = enemy.OreolId;
        bi.player2Raiting = enemy.raitePos;
        // A null name picks a random world background.
        bi.battleBackImgName = battleBackImgName != null ? battleBackImgName : getRandomBackgroundImgName();
        bi.stateType = BattleStateType.BattleStateCurrent;
        setDefenderShips( bi, enemy.pvpShipsDisposal );
        getChallenges().Add(bi);
        save();
        Analitycs.senEvent("Pvp_attack" + Bot.botAnalyticsPref(bi), string.Empty, string.Empty);
        // The battle is saved before the session starts, because startPvp looks it up by this id.
        GameManager.instance.StartPVPSession(bi.id);
    }

    public void step(string challengeId, GameStep step, bool isBombsEnded){
        BattleInfo bi = getChallengeById(challengeId);
        // The id must belong to a stored battle, since getChallengeById gives null otherwise.
        bi.steps.Add(step);
        bi.lastChangeTime = DateTime.UtcNow;
        bool shipsDestroyed = true;
        // The battle ends when no ship with HP left remains after the step, when bombs run out, or
        // when the step limit is reached. Non-ship items with HP do not keep it going.
        foreach( ShipMapData smd in step.shipsOnEndStep ){
            if( smd.HP != 0 && ConfigManager.instance.getVirtualItemForId(smd.id).type == VirtualShopItemType.VirtualShopItemTypeShip ){
                shipsDestroyed = false;
            }
        }
        if( shipsDestroyed || isBombsEnded || bi.steps.Count >= bi.getStepsCount() ){
            finish( bi );
            if( !Bot.isBot(bi) ){
                // Only a human enemy's battle is sent to the server, and its result is ignored;
                // save still runs after every step.
                ServerConnectManager.instance.CreateBattle( bi, (bool ok) => {} );
            }
        }
        save();
    }

    // the defender's field (a copy) and the health of its monsters
    public static void setDefenderShips(BattleInfo bi, List<ShipMapData> ships){
        bi.sumHP = 0;
        foreach( ShipMapData smd in ships ){
            // Each ship is copied by a round trip through its dictionary, so later changes to the
            // battle leave the enemy's list alone.
            bi.shipsPlayer2.Add( ShipMapData.fromDict(smd.toDict()) );
            VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(smd.id);
            if( vsi.type == VirtualShopItemType.VirtualShopItemTypeShip ){
                // A ship with no HP set counts at full strength: HP 0 and strength 50 add 50.
                // Non-ship items add nothing.
                bi.sumHP += smd.HP > 0 ? smd.HP : vsi.item_strenght;
            }
        }
    }

    // the end of a battle: won when the damage earns a star
    public static void finish(BattleInfo bi){
        // Zero stars is a loss. Experience is stars times the config coefficient, so 2 stars with
        // coefficient 15 give 30.
        bi.stateType = bi.starCount >= 1 ? BattleStateType.BattleStateWin : BattleStateType.BattleStateLose;
        bi.experiense = bi.starCount * ConfigManager.getPVPExpCoef();
    }

    // credits the battle to the player; true when the level rose
    public bool addRaitinExp(BattleInfo bi){
        // Coins and experience are credited even for a loss; only wins add to the win count that
        // level conditions read.
        Saves.instance.addCoins( bi.coins );
        bool levelUp = Saves.instance.addExperiense( bi.experiense );
        if( bi.isWin ){
            Saves.instance.addPvPVins(1);
        }
        // One save covers all three changes.
        Saves.instance.save();
        return levelUp;
    }
}
