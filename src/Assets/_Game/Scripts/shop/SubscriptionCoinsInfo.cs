using UnityEngine;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System;

public class SubscriptionCoinsInfo {
    public string suscription_id { get; set; }
    public string inapp_id { get; set; }
    public DateTime startTime { get; set; }
    public DateTime lastGetTime { get; set; }

    public int coinsAtDay;
    public int days;
    public int gettedCoinsCount;

    public SubscriptionCoinsInfo(){
    }
    
    public SubscriptionCoinsInfo(ShopItem shipItem){
        inapp_id = shipItem.inapp_id;
        suscription_id = shipItem.item_id;
        startTime = DateTime.UtcNow;
        lastGetTime = DateTime.UtcNow;
        coinsAtDay = shipItem.item_number;
        int itemIdStrLen = shipItem.item_id.Length;
        int lastIndexOfCharactor = shipItem.item_id.LastIndexOf("_");
        days = System.Int32.Parse(shipItem.item_id.Substring( lastIndexOfCharactor+1, itemIdStrLen-(lastIndexOfCharactor+1)));
        gettedCoinsCount = 0;
    }
    
    public bool getCoins(){
        gettedCoinsCount ++;
        lastGetTime = DateTime.UtcNow;
        Saves.instance.setCurrentSubscription( this );
        return leftDays()>0;
    }

    public double timeToNextGetCoins(){
        return (lastGetTime.AddHours(24.0)-DateTime.UtcNow).TotalSeconds;
    }

    public bool isReadyToGetCoins(){
        return (DateTime.UtcNow-lastGetTime).TotalMinutes > 24*60;
    }
    
    public int leftDays(){
        return days-gettedCoinsCount;
    }

    public Dictionary<string, object> toDict() {
        Dictionary<string, object> levelInfo = new Dictionary<string, object>();
        levelInfo.Add( "inapp_id",inapp_id );
        levelInfo.Add( "suscription_id",suscription_id );
        levelInfo.Add( "startTimeStr",string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", startTime) );
        levelInfo.Add( "lastGetTimeStr",string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", lastGetTime) );
        levelInfo.Add( "coinsAtDay",(long)coinsAtDay );
        levelInfo.Add( "days",(long)days );
        levelInfo.Add( "gettedCoinsCount",(long)gettedCoinsCount );
        return levelInfo;
    }

    public static SubscriptionCoinsInfo fromDict(Dictionary<string, object> levelInfo){
        SubscriptionCoinsInfo sci = new SubscriptionCoinsInfo();
        sci.suscription_id = (string)levelInfo["suscription_id"];
        sci.inapp_id = (string)levelInfo["inapp_id"];
        string dTime = (string)levelInfo["startTimeStr"];
        if( dTime.Length > 0 ){
            sci.startTime = DateTime.ParseExact( dTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        sci.lastGetTime = DateTime.UtcNow;
        dTime = (string)levelInfo["lastGetTimeStr"];
        if( dTime.Length > 0 ){
            sci.lastGetTime = DateTime.ParseExact( dTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        sci.coinsAtDay = (int)(long)levelInfo["coinsAtDay"];
        sci.days = (int)(long)levelInfo["days"];
        sci.gettedCoinsCount = (int)(long)levelInfo["gettedCoinsCount"];

        return sci;
    }
}
