using UnityEngine;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

public class WheelSector {
    public string item_id { get; set; }
    public int item_number  { get; set; }
    public float item_chance  { get; set; }


    public WheelSector(){
        item_number = 1;
    }

    public Dictionary<string, object> toDict() {
        Dictionary<string, object> levelInfo = new Dictionary<string, object>();
        levelInfo.Add( "item_id",item_id );
        levelInfo.Add( "item_number",(long)item_number );
        levelInfo.Add( "item_chance",(double)item_chance );
        return levelInfo;
    }

  
    public static WheelSector fromDict(Dictionary<string, object> levelInfo){
        return new WheelSector(){
            item_id = (string)levelInfo["item_id"],
            item_number =(int)(long)levelInfo["item_number"],
            item_chance = (float)(double)levelInfo["item_chance"]
        };    
    }
}
