/*
 * Records one bomb hit (board cell x,y, bomb kind, damage) and turns it into a string-keyed
 * dictionary and back, for storage or sending.
 */
using UnityEngine;
using System.Collections.Generic;

public class BombStepInfo {
	public int damage;
	public int x;
	public int y;
	public string bombType;

	public BombStepInfo(int _x, int _y, string _bombType,int _damage){
		damage = _damage;
		x = _x;
		y = _y;
		bombType = _bombType;
	}
	
	
	public Dictionary<string,object> toDict(){
		Dictionary<string,object> data = new Dictionary<string, object>();
		data.Add("damage",(long)damage);
		data.Add("x",(long)x);
		data.Add("y",(long)y);
		data.Add("bombType",bombType);

		return data;
	}

	public static BombStepInfo fromDict(Dictionary<string,object> bombData){

		// Convert.ToInt32 accepts the long values toDict writes as well as other boxed numbers; a
		// missing key throws.
		return new BombStepInfo(System.Convert.ToInt32(bombData["x"]),System.Convert.ToInt32(bombData["y"]),
		                                         (string)bombData["bombType"],System.Convert.ToInt32(bombData["damage"]));
	}
}
