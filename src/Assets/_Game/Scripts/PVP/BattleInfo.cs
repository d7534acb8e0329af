/*
 * Holds one PVP battle between two players: their profiles, the defender's ship layout, the
 * recorded steps and bomb use, and results derived from them such as damage percent, stars and
 * coins. Getters that depend on perspective compare player1Id with the local player id from Saves
 * to decide which side is the enemy. toDictionary and fromDictionary map the object to and from a
 * dictionary of keys, and ToString and fromString wrap them with MiniJSON; the two must keep the
 * same keys and date pattern. The number of turns comes from ConfigManager settings scaled by the
 * defender's level.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;  
using MiniJSON;

public class BattleInfo  {
    public string id { get; set; }
    public string player1Id { get; set; }
    public string player1Name { get; set; }
    public string player1Avatar { get; set; }
    public int player1Lvl { get; set; }
    public int player1Oreol { get; set; }
    public int player1Raiting { get; set; }
    public string player2Id { get; set; }
    public string player2Name { get; set; }
    public string player2Avatar { get; set; }
    public int player2Lvl { get; set; }
    public int player2Oreol { get; set; }
    public int player2Raiting { get; set; }
    
    public string battleBackImgName;
    
    /// <summary>
    /// Saved as an int and cast back on load, so enum members must keep their numeric values.
    /// </summary>
    public BattleStateType stateType;
    public int sumHP;
    /// <summary>
    /// Raised by shipDestroed; the reward actually paid is this times starCount (see coins).
    /// </summary>
    public int knockedOutCoins;
    public int experiense;
    /// <summary>
    /// Defender's ships; IsEqual compares them index by index, so their order matters.
    /// </summary>
    public List<ShipMapData> shipsPlayer2 = new List<ShipMapData>();
    /// <summary>
    /// Set to UtcNow on construction and replaced by the parsed value on load; the saved pattern
    /// keeps whole seconds only, so sub-second parts are lost in a round trip.
    /// </summary>
    public DateTime lastChangeTime;
    
    public List<GameStep> steps = new List<GameStep>();
    /// <summary>
    /// Maps a bomb id to how many times it was fired, filled by bombShuted.
    /// </summary>
    public Dictionary<string, int> usedBombs = new Dictionary<string, int>();
    
    /// <summary>
    /// Looks the challenge up through PVPController by id and asks it for its count; unlike the int
    /// overload, this one takes no level.
    /// </summary>
    static public int getStepsCount(string challengesId){
        return PVPController.instance.getChallengeById( challengesId ).getStepsCount();
    }
    
    /// <summary>
    /// Uses the enemy's level, so the answer depends on which side the local player is.
    /// </summary>
    public int getStepsCount(){
        return getStepsCount(enemyLevel());
    }

    // the turns of an attack on a defender of that level
    static public int getStepsCount(int defenderLevel){
        // Integer division makes the bonus rise in steps: with a minimum of 10, an interval of 5
        // and an increment of 2, level 12 gives 10 + 12/5*2 = 14, and the result is then capped at
        // the configured maximum.
        int stepsCount = ConfigManager.getMinPVPStepsCount() + defenderLevel / ConfigManager.getPVPStepsLevelInterval() * ConfigManager.getPVPStepsIncrement();
        if( stepsCount > ConfigManager.getMaxPVPStepsCount() ){
            stepsCount = ConfigManager.getMaxPVPStepsCount();
        }
        return stepsCount;
    }

    public void shipDestroed(string shipId){
        int shipPrice = ConfigManager.instance.getVirtualItemForId(shipId).item_price;
        
        // Integer division drops the remainder, e.g. a price of 250 with a coefficient of 100 adds
        // 2 coins.
        knockedOutCoins += shipPrice/ConfigManager.getPVPCoinsCoef();
    }
    
    public void bombShuted(string bombId){
        // The first shot of a bomb adds it with count 1; each later shot raises the count.
        if( usedBombs.ContainsKey( bombId ) ){
            usedBombs[bombId]++;
        }else{
            usedBombs.Add( bombId, 1 );
        }
    }
    
    /// <summary>
    /// Compares steps and usedBombs only by count, and ships by HP, shield HP and position in list
    /// order; names, avatars, levels and lastChangeTime are not compared.
    /// </summary>
    public bool IsEqual(BattleInfo x){
        if( x == null ) return false;   
        bool shipsIsEqual = true;
        if(x.shipsPlayer2.Count == shipsPlayer2.Count){
            for (int i = 0; i < shipsPlayer2.Count; i++) {
                if( x.shipsPlayer2[i].HP != shipsPlayer2[i].HP || x.shipsPlayer2[i].shieldHP != shipsPlayer2[i].shieldHP || x.shipsPlayer2[i].x != shipsPlayer2[i].x || x.shipsPlayer2[i].y != shipsPlayer2[i].y){
                    shipsIsEqual = false;
                }
            }
        }else{
            shipsIsEqual = false;
        }
        return  x.id == id 
            && x.stateType == stateType
            && x.sumHP == sumHP
            && x.knockedOutCoins == knockedOutCoins
            && x.experiense == experiense
            && x.steps.Count == steps.Count
            && x.usedBombs.Count == usedBombs.Count
            && shipsIsEqual;
    }

    /// <summary>
    /// Orders newer battles first: -1 when this one changed later, 1 when earlier, 0 on equal
    /// times; the result is the same whether or not the battle is current.
    /// </summary>
    public int CompareTo(BattleInfo obj){
        if( this.lastChangeTime == obj.lastChangeTime ) return 0;
        if( this.isCurrent ){
            return this.lastChangeTime > obj.lastChangeTime ? -1 : 1;
        }else{
            return this.lastChangeTime > obj.lastChangeTime ? -1 : 1;
        }
    }
    
    public BattleInfo() {
        lastChangeTime = DateTime.UtcNow;
    } 
    
    public int coins {
        get {
            // E.g. 4 knocked-out coins at 2 stars pay 8; below 50% damage starCount is 0, so
            // nothing is paid.
            return knockedOutCoins*starCount;
        }   
    }

    public int sumDamagePercent{
        get{
            float res = 0;
            foreach( GameStep gs in steps ){
                res += gs.sumDamage;
            }
            // Adding 0.5 makes the int cast round to nearest: 746 damage of 1000 HP gives 74.6 +
            // 0.5 = 75.1, so 75; totals above sumHP are capped at 100.
            float r = res*100.0f/(float)sumHP+0.5f;
            if(r > 100.0f) r = 100.0f;
            return (int)r;
        }
    }

    public int starCount{
        get{
            int dp = sumDamagePercent;
            // Because sumDamagePercent rounds, 99.5% damage already counts as 100 and earns 3
            // stars; 75 to 99 gives 2, 50 to 74 gives 1.
            if( dp == 100 ) return 3;
            if( dp >= 75 ) return 2;
            if( dp >= 50 ) return 1;
            return 0;
        }
    }
    
    public bool isCurrent {
        get { return stateType == BattleStateType.BattleStateCurrent; }
    }
    
    public bool isWin {
        get {
            // For player1 only BattleStateWin counts as a win; for the second player every other
            // state returns true.
            if( isFirstPlayer ) return stateType == BattleStateType.BattleStateWin;
            return stateType != BattleStateType.BattleStateWin;
        }
    }
    
    public bool isFirstPlayer {
        get {
            // Every enemy and player getter below picks a side through this check against the id
            // kept in Saves.
            return player1Id.Equals(Saves.instance.getGSPlayerId()); 
        }
    }
    
    public bool isWithPlayer(UserInfo ui){
        return player1Id.Equals( ui.userId ) || player2Id.Equals( ui.userId );
    }

    /// <summary>
    /// Returns null when no step has been recorded yet.
    /// </summary>
    public GameStep lastStep(){
        if( steps.Count>0 ){
            return steps[steps.Count-1];
        }
        return null;
    }
    
    public string enemyId(){
        if( isFirstPlayer ) return player2Id;
        return player1Id; 
    }
    
    public string enemyName(){
        if( isFirstPlayer ) return player2Name;
        return player1Name; 
    }
    
    public string enemyAvatar(){
        if( isFirstPlayer ) return player2Avatar;
        return player1Avatar; 
    }
    
    public int enemyLevel(){
        if( isFirstPlayer ) return player2Lvl;
        return player1Lvl; 
    }
    public int enemyRaiting(){
        if( isFirstPlayer ) return player2Raiting;
        return player1Raiting; 
    }
    public int enemyOreolId(){
        if( isFirstPlayer ) return player2Oreol;
        return player1Oreol; 
    }
    
    /// <summary>
    /// Mirror of the enemy getters: the local player's own side.
    /// </summary>
    public string playerName(){
        if( !isFirstPlayer ) return player2Name;
        return player1Name; 
    }
    
    public string playerAvatar(){
        if( !isFirstPlayer ) return player2Avatar;
        return player1Avatar; 
    }
    
    public int playerLevel(){
        if( !isFirstPlayer ) return player2Lvl;
        return player1Lvl; 
    }
    
    public override string ToString() {
        return Json.Serialize(toDictionary());
    }
    
    public Dictionary<string, object> toDictionary() {
        Dictionary<string, object> challengeInfo = new Dictionary<string, object>();
        challengeInfo.Add( "id", id );
        challengeInfo.Add( "player1Id", player1Id );
        challengeInfo.Add( "player1Name", player1Name );
        challengeInfo.Add( "player1Avatar", player1Avatar );
        challengeInfo.Add( "player1Lvl", player1Lvl );
        challengeInfo.Add( "player1Oreol", player1Oreol );
        challengeInfo.Add( "player1Raiting", player1Raiting );
        challengeInfo.Add( "player2Id", player2Id );
        challengeInfo.Add( "player2Name", player2Name );
        challengeInfo.Add( "player2Avatar", player2Avatar );
        challengeInfo.Add( "player2Lvl", player2Lvl );
        challengeInfo.Add( "player2Oreol", player2Oreol );
        challengeInfo.Add( "player2Raiting", player2Raiting );
        challengeInfo.Add( "battleBackImgName", battleBackImgName );
        challengeInfo.Add( "stateType", (int)stateType );
        challengeInfo.Add( "sumHP", sumHP );
        // knockedOutCoins is stored under the key "cons", and fromDictionary reads it back under
        // the same key.
        challengeInfo.Add( "cons",knockedOutCoins );
        challengeInfo.Add( "experiense",experiense );
        // Invariant culture with a day/month/year 24-hour pattern, matching the ParseExact pattern
        // in fromDictionary; changing either one alone breaks loading.
        challengeInfo.Add( "lastChangeTime", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", lastChangeTime) );
        
        List<object> stepsInfos = new List<object>();
        foreach(GameStep gs in steps){
            stepsInfos.Add( gs.toDict() );
        }
        challengeInfo.Add( "stepsInfos", stepsInfos );
        
        List<object> shipMapInfos = new List<object>();
        foreach(ShipMapData smd in shipsPlayer2){
            shipMapInfos.Add( smd.toDict() );
        }
        challengeInfo.Add( "shipsPlayer2", shipMapInfos );
        
        // Counts are copied into long values; fromDictionary reads them back with Convert.ToInt32,
        // so either integer type loads.
        Dictionary<string, long>  um = new Dictionary<string, long>();
        foreach( KeyValuePair<string, int> pair in usedBombs ){
            um.Add( pair.Key, pair.Value );
        }
        challengeInfo.Add( "usedBombs", um );
        
        return challengeInfo;
    }
    
    public static BattleInfo fromString(string str){
        // Text that does not deserialize to a dictionary reaches fromDictionary as null.
        return fromDictionary(Json.Deserialize(str)as Dictionary<string, object>);
    }
    
    public static BattleInfo fromDictionary(Dictionary<string, object> challengeInfo) {
        BattleInfo bi = new BattleInfo();
        // Numbers go through Convert.ToInt32 so any boxed numeric type loads, while strings are
        // cast directly; every key read here except battleBackImgName must be present or the
        // indexer throws.
        bi.stateType = (BattleStateType)System.Convert.ToInt32(challengeInfo["stateType"]);
        bi.id = (string)challengeInfo["id"];
        bi.player1Id = (string)challengeInfo["player1Id"];
        bi.player1Name = (string)challengeInfo["player1Name"];
        bi.player1Avatar = (string)challengeInfo["player1Avatar"];
        bi.player1Lvl = System.Convert.ToInt32(challengeInfo["player1Lvl"]);
        bi.player1Oreol = System.Convert.ToInt32(challengeInfo["player1Oreol"]);
        bi.player1Raiting = System.Convert.ToInt32(challengeInfo["player1Raiting"]);
        bi.player2Id = (string)challengeInfo["player2Id"];
        bi.player2Name = (string)challengeInfo["player2Name"];
        bi.player2Avatar = (string)challengeInfo["player2Avatar"];
        bi.player2Lvl = System.Convert.ToInt32(challengeInfo["player2Lvl"]);
        bi.player2Oreol = System.Convert.ToInt32(challengeInfo["player2Oreol"]);
        bi.player2Raiting = System.Convert.ToInt32(challengeInfo["player2Raiting"]);
        // A random background is chosen first and is kept only when the dictionary has no
        // battleBackImgName.
        bi.battleBackImgName = PVPController.getRandomBackgroundImgName();
        if( challengeInfo.ContainsKey("battleBackImgName") ){
            bi.battleBackImgName = (string)challengeInfo["battleBackImgName"];
        }
        bi.knockedOutCoins = System.Convert.ToInt32(challengeInfo["cons"]);
        bi.sumHP = System.Convert.ToInt32(challengeInfo["sumHP"]);
        bi.experiense = System.Convert.ToInt32(challengeInfo["experiense"]);

        bi.lastChangeTime = DateTime.ParseExact((string)challengeInfo["lastChangeTime"], "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        
        List<object> stepsInfos = (List<object>)challengeInfo["stepsInfos"];
        foreach(object obj in stepsInfos){
            bi.steps.Add( GameStep.fromDict( (Dictionary<string, object>)obj ) );
        }
        
        List<object> shipMapInfos = (List<object>)challengeInfo["shipsPlayer2"];
        foreach(object obj in shipMapInfos){
            bi.shipsPlayer2.Add( ShipMapData.fromDict( (Dictionary<string, object>)obj ) );
        }
        
        Dictionary<string, object> bd = (Dictionary<string, object>)challengeInfo["usedBombs"];
        foreach( KeyValuePair<string, object> pair in bd ){
            bi.usedBombs.Add( pair.Key, System.Convert.ToInt32(pair.Value) );
        }
        return bi;
    }
}
