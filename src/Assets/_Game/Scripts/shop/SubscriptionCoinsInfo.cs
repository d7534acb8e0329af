/*
 * Tracks a coin subscription that pays coinsAtDay coins once a day for a fixed number of days. The
 * constructor that takes a ShopItem starts it now and reads the day count from the item id;
 * getCoins records one payout, stamps the time and saves this object through Saves.
 * isReadyToGetCoins and timeToNextGetCoins both measure a 24-hour window from lastGetTime. toDict
 * and fromDict round-trip it with the same day/month/year time pattern.
 */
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
    
    public SubscriptionCoinsInfo(ShopItem shopItem){
        inapp_id = shopItem.inapp_id;
        suscription_id = shopItem.item_id;
        startTime = DateTime.UtcNow;
        lastGetTime = DateTime.UtcNow;
        coinsAtDay = shopItem.item_number;
        int itemIdStrLen = shopItem.item_id.Length;
        int lastIndexOfCharactor = shopItem.item_id.LastIndexOf("_");
        // Days come from the digits after the last underscore of item_id, e.g. "sub_30" gives 30;
        // a suffix that is not a number makes Int32.Parse throw.
        days = System.Int32.Parse(shopItem.item_id.Substring( lastIndexOfCharactor+1, itemIdStrLen-(lastIndexOfCharactor+1)));
        gettedCoinsCount = 0;
    }
    
    public bool getCoins(){
        gettedCoinsCount ++;
        lastGetTime = DateTime.UtcNow;
        Saves.instance.setCurrentSubscription( this );
        // True while payouts remain after this one: with 30 days and 29 already taken, this call
        // returns false.
        return leftDays()>0;
    }

    public double timeToNextGetCoins(){
        // Seconds left until 24 hours after the last payout; negative once that time has passed.
        return (lastGetTime.AddHours(24.0)-DateTime.UtcNow).TotalSeconds;
    }

    public bool isReadyToGetCoins(){
        // Ready only when strictly more than 1440 minutes have gone by since lastGetTime.
        return (DateTime.UtcNow-lastGetTime).TotalMinutes > 24*60;
    }
    
    public int leftDays(){
        return days-gettedCoinsCount;
    }

    public Dictionary<string, object> toDict() {
        Dictionary<string, object> info = new Dictionary<string, object>();
        info.Add( "inapp_id",inapp_id );
        info.Add( "suscription_id",suscription_id );
        info.Add( "startTimeStr",string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", startTime) );
        info.Add( "lastGetTimeStr",string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", lastGetTime) );
        // Counts are boxed as long because fromDict unboxes them as long; any other boxed type
        // would throw there.
        info.Add( "coinsAtDay",(long)coinsAtDay );
        info.Add( "days",(long)days );
        info.Add( "gettedCoinsCount",(long)gettedCoinsCount );
        return info;
    }

    public static SubscriptionCoinsInfo fromDict(Dictionary<string, object> info){
        SubscriptionCoinsInfo sci = new SubscriptionCoinsInfo();
        sci.suscription_id = (string)info["suscription_id"];
        sci.inapp_id = (string)info["inapp_id"];
        string dTime = (string)info["startTimeStr"];
        // An empty start time leaves startTime at the default DateTime.
        if( dTime.Length > 0 ){
            sci.startTime = DateTime.ParseExact( dTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        // An empty last-payout time falls back to now, which starts a fresh 24-hour wait.
        sci.lastGetTime = DateTime.UtcNow;
        dTime = (string)info["lastGetTimeStr"];
        if( dTime.Length > 0 ){
            sci.lastGetTime = DateTime.ParseExact( dTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        sci.coinsAtDay = (int)(long)info["coinsAtDay"];
        sci.days = (int)(long)info["days"];
        sci.gettedCoinsCount = (int)(long)info["gettedCoinsCount"];

        return sci;
    }
}
