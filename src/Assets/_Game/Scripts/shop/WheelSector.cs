/*
 * One sector of a prize wheel, giving an item id, how many of it are won and the chance of landing
 * on it, with conversion to and from a dictionary for saving.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

public class WheelSector {
    public string item_id { get; set; }
    public int item_number  { get; set; }
    public float item_chance  { get; set; }


    public WheelSector(){
        // Sectors award one item unless item_number is set otherwise.
        item_number = 1;
    }

    public Dictionary<string, object> toDict() {
        Dictionary<string, object> info = new Dictionary<string, object>();
        info.Add( "item_id",item_id );
        info.Add( "item_number",(long)item_number );
        info.Add( "item_chance",(double)item_chance );
        return info;
    }

  
    /// <summary>
    /// Unboxes item_number as long and item_chance as double, the types toDict writes; values boxed
    /// as any other type throw InvalidCastException.
    /// </summary>
    public static WheelSector fromDict(Dictionary<string, object> info){
        return new WheelSector(){
            item_id = (string)info["item_id"],
            item_number =(int)(long)info["item_number"],
            item_chance = (float)(double)info["item_chance"]
        };    
    }
}
