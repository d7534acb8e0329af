/*
 * Data models for shop items, store offers, level layouts and unlock conditions, each converted to
 * and from string-keyed dictionaries. Whole numbers are read as long and narrowed to int, and
 * written back as long, so a dictionary built by toDict can be read by fromDict. Some values are
 * not stored but rebuilt on load. A shop item's level, base id, type and feature come from its id
 * and text fields, and an offer's buff duration comes from its id.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Shop entry for ships, bombs and obstacles. type and fitchaType are set only by fromDict, from
/// item_type, item_id and item_feature.
/// </summary>
public class VirtualShopItem{
	public VirtualShopItemType type;
	public VirtualShopItemFitchaType fitchaType;
	public string item_id {get; set;}

	public string item_type {get; set;}

	public int item_number {get; set;}

	public int item_price {get; set;}

	public int item_diameter {get; set;}

	public int item_strenght {get; set;}

	public string item_feature {get; set;}

	public int feature_number {get; set;}
	
	public int item_condition {get; set;}

	public Color item_color {get; set;}
	
	public int level;
	public string icon_id {get; set;}
	public string idWhithoutLevel{ get; set;}
	public bool isItemLocked{ get; set;}
	
	/// <summary>
	/// fromDict sets these three kinds only when item_type is "obstacle".
	/// </summary>
	public bool isObstacle{ 
		get{
			return (type == VirtualShopItemType.VirtualShopItemTypeObstacleHor || 
			        type == VirtualShopItemType.VirtualShopItemTypeObstacleLike ||
			        type == VirtualShopItemType.VirtualShopItemTypeObstacleVert); 
		} 
	}

	/// <summary>
	/// Every key except isItemLocked must be present. A missing key, or a value of another boxed
	/// type, throws.
	/// </summary>
	public static VirtualShopItem fromDict(Dictionary<string,object> info){
		VirtualShopItem result = new VirtualShopItem();
		result.item_id = (string)info["item_id"]; 
		result.item_type = (string)info["item_type"];
		result.item_number = (int)((long)info["item_number"]);
		result.item_price = (int)((long)info["item_price"]);
		result.item_diameter = (int)((long)info["item_diameter"]);
		result.item_strenght = (int)((long)info["item_strenght"]);
		result.item_feature = (string)info["item_feature"];
		result.feature_number = (int)((long)info["feature_number"]);
		result.item_condition = (int)((long)info["item_condition"]);
		result.icon_id = (string)info["icon_id"];
		result.isItemLocked = false;
		// isItemLocked is optional and stays false when absent.
		if(info.ContainsKey("isItemLocked")){
			result.isItemLocked = (bool)info["isItemLocked"];
		}

		string colorStr = (string)info["item_color"];
		int colorLength = colorStr.Length;
		int firstComma = colorStr.IndexOf(",");
		int lastComma = colorStr.LastIndexOf(",");
		// Needs two different commas, neither at index 0; otherwise the color falls back to white.
		// For "255,128,0", firstComma is 3 and lastComma is 7, so the parts are "255", "128" and
		// "0", giving Color(1, 128/255, 0). A non-numeric part makes int.Parse throw.
		if (colorLength > 0 && firstComma > 0 && lastComma > 0 && firstComma != lastComma) {
			int red = int.Parse(colorStr.Substring(0, firstComma));
			int green = int.Parse(colorStr.Substring(firstComma + 1, lastComma - firstComma - 1));
			int blue = int.Parse(colorStr.Substring(lastComma + 1, colorLength - lastComma - 1));

			result.item_color = new Color(red/255f,green/255f,blue/255f);
		} else {
			result.item_color = new Color(1,1,1);
		}


		// The level is the number after the last underscore, so "ship_3" gives level 3 and base id
		// "ship". With no underscore, level stays 1 and idWhithoutLevel stays null. A non-numeric
		// suffix makes int.Parse throw.
		result.level = 1;
		int levelPos = result.item_id.LastIndexOf("_");
		if (levelPos >= 0) {
			result.level = int.Parse (result.item_id.Substring (levelPos+1, result.item_id.Length - levelPos - 1));
			result.idWhithoutLevel = result.item_id.Substring (0, levelPos);
		}
		// Any other item_type leaves type at the enum's default value.
		if (result.item_type.Equals ("bomb")) {
			result.type = VirtualShopItemType.VirtualShopItemTypeBomb;
		} else if (result.item_type.Equals ("ship")) {
			result.type = VirtualShopItemType.VirtualShopItemTypeShip;
		} else if (result.item_type.Equals ("obstacle")) {
			// The obstacle kind is chosen by substring of item_id in this order, so an id
			// containing both "lake" and "Hor" gets the lake kind. An id matching none leaves type
			// at its default.
			if (result.item_id.Contains ("lake")) {
				result.type = VirtualShopItemType.VirtualShopItemTypeObstacleLike;
			} else if (result.item_id.Contains ("Hor")) {
				result.type = VirtualShopItemType.VirtualShopItemTypeObstacleHor;
			} else if(result.item_id.Contains ("Vert")) {
				result.type = VirtualShopItemType.VirtualShopItemTypeObstacleVert;
			}
		}

		// Feature strings are matched exactly and case-sensitively. Anything else, including an
		// empty string, maps to the None feature.
		if (result.item_feature.Equals ("shield")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaShield;
		} else if (result.item_feature.Equals ("stels")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaStels;
		} else if (result.item_feature.Equals ("splash")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaSplash;
		} else if (result.item_feature.Equals ("target")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaTarget;
		} else if (result.item_feature.Equals ("speed_hor")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaMoveHor;
		} else if (result.item_feature.Equals ("speed_ver")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaMoveVer;
		} else if (result.item_feature.Equals ("damage_hor")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaDamageHor;
		} else if (result.item_feature.Equals ("damahe_ver")) {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaDamageVer;
		} else {
			result.fitchaType = VirtualShopItemFitchaType.VirtualShopItemFitchaNone;
		}
			
		return result;
	}

	/// <summary>
	/// Writes the stored fields back in the shape fromDict reads. level, type and fitchaType are
	/// left out because fromDict rebuilds them from the id and text fields.
	/// </summary>
	public Dictionary<string,object> toDict(){
		Dictionary<string,object> result = new Dictionary<string, object> ();
		result.Add ("item_id",item_id);
		result.Add ("item_type",item_type);
		result.Add ("item_number",(long)item_number);
		result.Add ("item_price",(long)item_price);
		result.Add ("item_diameter",(long)item_diameter);
		result.Add ("item_strenght",(long)item_strenght);
		result.Add ("item_feature",item_feature);
		result.Add ("feature_number",(long)feature_number);
		result.Add ("item_condition",(long)item_condition);
		result.Add ("icon_id",icon_id);
		result.Add ("isItemLocked",isItemLocked);



		// Each channel is scaled back to 0..255, truncated toward zero and joined as "r,g,b", the
		// format fromDict parses.
		int red = (int)(item_color.r * 255);
		int green = (int)(item_color.g * 255);
		int blue = (int)(item_color.b * 255);
		result.Add ("item_color",red.ToString() + "," + green.ToString() + "," + blue.ToString());

		return result;
	}

	/// <summary>
	/// The path is built from the base id, so it depends on fromDict having found an underscore.
	/// Obstacles and any other type get an empty string.
	/// </summary>
	public string getAnimationPrefabName(){
		if (item_type.Equals ("ship")) {
			return "SpineAnimation/monsters/" + idWhithoutLevel;
		} else if (item_type.Equals ("bomb")) {
			return "SpineAnimation/bombs/" + idWhithoutLevel;
		} 
		return string.Empty;
	}

	/// <summary>
	/// Sprite name for the feature. The None feature and any unlisted value fall back to "circle".
	/// </summary>
	public string getIconNameForFitcha(){
		switch (fitchaType) {
		case VirtualShopItemFitchaType.VirtualShopItemFitchaDamageHor:
			return "damageHorIcon";
		case VirtualShopItemFitchaType.VirtualShopItemFitchaDamageVer:
			return "damageVerIcon";
		case VirtualShopItemFitchaType.VirtualShopItemFitchaMoveHor:
			return "speedHorIcon";
		case VirtualShopItemFitchaType.VirtualShopItemFitchaMoveVer:
			return "speedVerIcon";
		case VirtualShopItemFitchaType.VirtualShopItemFitchaShield:
			return "icon_shield";
		case VirtualShopItemFitchaType.VirtualShopItemFitchaTarget:
			return "icon_target";
		case VirtualShopItemFitchaType.VirtualShopItemFitchaSplash:
			return "icon_explosion";
		case VirtualShopItemFitchaType.VirtualShopItemFitchaStels:
			return "icon_stells";
		default:
			return "circle";
		}
	}

	/// <summary>
	/// Obstacle types are checked before the feature and take precedence. For any other type, the
	/// localization key follows fitchaType, and the None feature gives "-".
	/// </summary>
	public string getLocalizedNameForFitcha(){
		if (type == VirtualShopItemType.VirtualShopItemTypeObstacleLike) {
			return Localization.localize ("str_like_fitcha");
		} else if (type == VirtualShopItemType.VirtualShopItemTypeObstacleHor) {
			return Localization.localize ("str_obstacle_vert_fitcha");
		} else if (type == VirtualShopItemType.VirtualShopItemTypeObstacleVert) {
			return Localization.localize ("str_obstacle_hor_fitcha");
		}

		switch (fitchaType) {
		case VirtualShopItemFitchaType.VirtualShopItemFitchaDamageHor:
			return Localization.localize ("str_damage_hor");
		case VirtualShopItemFitchaType.VirtualShopItemFitchaDamageVer:
			return Localization.localize ("str_damahe_ver");
		case VirtualShopItemFitchaType.VirtualShopItemFitchaMoveHor:
			return Localization.localize ("str_speed_hor");
		case VirtualShopItemFitchaType.VirtualShopItemFitchaMoveVer:
			return Localization.localize ("str_speed_ver");
		case VirtualShopItemFitchaType.VirtualShopItemFitchaShield:
			return Localization.localize ("str_shield");
		case VirtualShopItemFitchaType.VirtualShopItemFitchaTarget:
			return Localization.localize ("str_target");
		case VirtualShopItemFitchaType.VirtualShopItemFitchaSplash:
			return Localization.localize ("str_splash");
		case VirtualShopItemFitchaType.VirtualShopItemFitchaStels:
			return Localization.localize ("str_stels");
		default:
			return "-";
		}
	}

	/// <summary>
	/// Each predicate below compares fitchaType with a single feature value, so at most one of them
	/// is true for an item.
	/// </summary>
	public bool isNoFitcha(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaNone;
	}

	public bool isTarget(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaTarget;
	}

	public bool isSplash(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaSplash;
	}

	public bool isVerticalDamage(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaDamageVer;
	}

	public bool isHorisontalDamage(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaDamageHor;
	}

	public bool isStels(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaStels; 
	}

	public bool isShield(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaShield;
	}

	public bool isVerticalMove(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaMoveVer;
	}

	public bool isHorisontalMove(){
		return fitchaType == VirtualShopItemFitchaType.VirtualShopItemFitchaMoveHor;
	}
}

/// <summary>
/// Store offer read from a dictionary. Timed offers carry a start time and a duration derived from
/// the id.
/// </summary>
public class ShopItem{
	public string item_id {get; set;}

	public string item_type {get; set;}

	public string item_icon {get; set;}

	public string item_name {get; set;}

	public int item_number {get; set;}

	public string item_badge_text_id {get; set;}
	public string item_old_price {get; set;}
	public string inapp_id {get; set;}
	public DateTime startTime{get; set;}
	public int buffWorkTime;
	public bool consume {get; set;}

	/// <summary>
	/// All keys except startTime are required. A missing key, or a value of a different boxed type,
	/// throws.
	/// </summary>
	public static ShopItem fromDict(Dictionary<string,object>info){
		ShopItem result = new ShopItem();
		result.inapp_id = (string)info ["inapp_id"];
		result.item_badge_text_id = (string)info ["item_badge_text_id"];
		result.item_icon = (string)info ["item_icon"];
		result.item_id = (string)info ["item_id"];
		result.item_name =(string) info ["item_name"];
		result.item_number = (int)((long)info ["item_number"]);
		result.item_old_price = (string)info ["item_old_price"];
		result.item_type =(string) info["item_type"];
		result.consume =(bool) info["consume"];

		// Parsed with the invariant culture in the same d/M/yyyy HH:mm:ss pattern that toDict
		// writes. When the key is absent, the fixed value in the else branch is used.
		if (info.ContainsKey ("startTime")) {
			result.startTime = DateTime.ParseExact ((string)info ["startTime"], "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		} else {
			result.startTime = new DateTime(1970,1,1,0,0,0);
		}
		result.buffWorkTime = 0;
		// For ids containing "day", every non-digit is stripped and the rest is read as days,
		// stored as minutes. "buff_3day" gives 3 * 60 * 24 = 4320. Digits anywhere in the id are
		// joined, so "x2_3day" reads as 23 days, and an id with no digits makes int.Parse throw.
		if (result.item_id.Contains ("day")) {
			System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^0-9]");
			string onlyNumber = rgx.Replace(result.item_id, string.Empty);
			result.buffWorkTime = int.Parse(onlyNumber) * 60 * 24;
		}
		return result;
	}

	/// <summary>
	/// Seconds left until startTime plus buffWorkTime minutes, measured against the current UTC
	/// time. The value turns negative once the offer has run out.
	/// </summary>
	public double getDeltaTime(){
		return (startTime.AddMinutes (buffWorkTime) - DateTime.UtcNow).TotalSeconds;
	}

	/// <summary>
	/// Active while the end time has not passed. An offer with buffWorkTime 0 is active only until
	/// its startTime.
	/// </summary>
	public bool isActive(){
		return getDeltaTime () >= 0;
	}

	/// <summary>
	/// Fraction of the duration still left: 2160 of 4320 minutes gives 129600 / 259200 = 0.5. With
	/// buffWorkTime 0 the float division gives infinity or NaN instead of throwing.
	/// </summary>
	public float timePercent(){

		return (float)getDeltaTime () / (buffWorkTime * 60);
	}
	
	/// <summary>
	/// buffWorkTime is not written; fromDict rebuilds it from item_id.
	/// </summary>
	public Dictionary<string,object> toDict(){
		Dictionary<string,object> result = new Dictionary<string,object> ();
		result.Add ("inapp_id",inapp_id);
		result.Add ("item_badge_text_id",item_badge_text_id);
		result.Add ("item_icon",item_icon);
		result.Add ("item_id",item_id);
		result.Add ("item_name",item_name);
		result.Add ("item_number",(long)item_number);
		result.Add ("item_old_price",item_old_price);
		result.Add ("item_type",item_type);
		result.Add ("consume",consume);
		result.Add ("startTime",string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", startTime));
		return result;
	}
}

/// <summary>
/// Unlock rule for a level, where the text key in open_condition selects the enum type.
/// </summary>
public class Condition
{
	public eConditionType type;
	
	public Condition (string _open_condition, int _condition_amount, string _condition_text)
	{
		open_condition = _open_condition;
		condition_amount = _condition_amount;
		condition_text = _condition_text;
		// Runs after the assignments above. An open_condition not listed in typeStrToEnum throws
		// KeyNotFoundException here, so every condition string in level data must be one of those
		// keys.
		type = typeStrToEnum [open_condition];
	}

	public string open_condition { get; set; }
	
	public int condition_amount { get; set; }
	
	public string condition_text { get; set; }
	
	private static Dictionary<string,eConditionType> typeStrToEnum = new Dictionary<string, eConditionType>{ 
		{ "no", eConditionType.ConditionTypeNone }, 
		{ "str_condition_open_stage", eConditionType.ConditionTypeOpenStage }, 
		{ "str_condition_raiting_sum", eConditionType.ConditionTypeRaitingSum }, 
		{ "str_condition_reach_lvl", eConditionType.ConditionTypeReachLvl },
		{ "str_condition_pvp_battles_win", eConditionType.ConditionTypePVPBattlesWin },
		{ "str_condition_pvp_battles", eConditionType.ConditionTypePVPBattles },
	};
}

/// <summary>
/// Ship placement on a level map, with optional saved health.
/// </summary>
public class ShipMapData
{
	public int x;
	public int y;
	public string id;


	/// <summary>
	/// -1 marks a ship with no saved health. fromDict uses it when either HP or shieldHP is
	/// missing.
	/// </summary>
	public int HP = -1;
	public int shieldHP;

	/// <summary>
	/// Setting pos truncates each component toward zero, so (2.7, 3.9) becomes x 2, y 3.
	/// </summary>
	public Vector2 pos {
		get {
			return new Vector2 (x, y);
		}

		set {
			x = (int)value.x;
			y = (int)value.y;
		}
	}

	public Dictionary<string,object> toDict(){
		Dictionary<string,object> result = new Dictionary<string, object> ();
		result.Add ("x",(long)x);
		result.Add ("y",(long)y);
		result.Add ("type",id);
		result.Add ("HP",(long)HP);
		result.Add ("shieldHP",(long)shieldHP);
		return result;
	}

	/// <summary>
	/// Convert.ToInt32 accepts any numeric boxed type, unlike the direct long casts used in the
	/// other readers. HP and shieldHP are read only when both keys are present.
	/// </summary>
	public static ShipMapData fromDict(Dictionary<string,object> shipData){
		ShipMapData result = new ShipMapData ();
		result.x = Convert.ToInt32(shipData ["x"]);
		result.y = Convert.ToInt32(shipData ["y"]);
		result.id = (string)shipData ["type"];
		if(shipData.ContainsKey("HP") && shipData.ContainsKey("shieldHP")){
			result.HP = Convert.ToInt32 (shipData ["HP"]);
			result.shieldHP = Convert.ToInt32 (shipData ["shieldHP"]);
		} else {
			result.HP = -1;
			result.shieldHP = 0;
		}

		// Coordinates outside 0..100 are reset to 50 instead of being rejected.
		if (result.x > 100 || result.x < 0) {
			result.x = 50;
		}
		if (result.y > 100 || result.y < 0) {
			result.y = 50;
		}
		return result;
	}

}

public class BombMapData
{
	public int count;
	public string type;
}

public class Level
{
	public List<ShipMapData> ships = new List<ShipMapData>();
	public List<BombMapData> bombs = new List<BombMapData>();

	public Condition condition { get; set; }
	
	public int stage_number { get; set;}
	public int stage_order {get;set;}
	public int time_sec { get; set;}
	
	public int step_count { get; set;}
	
	public string icon_id { get; set;}
	
	public int stage_timer { get; set;}

	/// <summary>
	/// Defaults for a new level: no unlock condition, empty ship and bomb lists, and stage_order
	/// equal to the stage number.
	/// </summary>
	public static Level CreateNewLevel(int n){
		return new Level () {
			stage_number = n,
			stage_order = n,
			condition = new Condition("no", 0, string.Empty),
			time_sec = 10,
			step_count = 2,
			icon_id = "no",
			stage_timer = 0
		};
	}

	public static Level LevelFromDict(Dictionary<string,object> levelInfo){
		Level result = new Level ();
		result.stage_number = (int)((long)levelInfo ["stage_number"]);
		// stage_order is optional and falls back to stage_number.
		if (levelInfo.ContainsKey ("stage_order")) {
			result.stage_order = (int)((long)levelInfo ["stage_order"]);
		} else {
			result.stage_order = result.stage_number;
		}
		result.condition = new Condition ((string)levelInfo ["open_condition"],(int)((long)levelInfo ["condition_amount"]),(string)levelInfo ["condition_text"]);
		result.time_sec = (int)((long)levelInfo ["time_sec"]);
		result.step_count = (int)((long)levelInfo["step_count"]);
		result.icon_id = (string)levelInfo ["icon_id"];
		result.stage_timer = (int)((long)levelInfo ["stage_timer"]);
		// ships and bombs must be lists of dictionaries. A missing list, or an element of another
		// type, throws the cast exception.
		List<object> shipsList = (List<object>)levelInfo["ships"];
		foreach(var obj in shipsList){
			Dictionary<string,object> mapObject = (Dictionary<string,object>)obj;
			ShipMapData smd = ShipMapData.fromDict(mapObject);
			result.ships.Add(smd);
		}
		 
		List<object> bombsList = (List<object>)levelInfo["bombs"];
		foreach(var obj in bombsList){
			Dictionary<string,object> mapObject = (Dictionary<string,object>)obj;
			result.bombs.Add(new BombMapData(){
				count = (int)((long)mapObject["count"]),
				type = (string)mapObject["type"],
			});
		}

		return result;
	}

	/// <summary>
	/// Writes the keys LevelFromDict reads, with numbers boxed as long.
	/// </summary>
	public Dictionary<string,object> toDict(){
		Dictionary<string,object> result = new Dictionary<string, object> ();
		result.Add ("stage_number",(long)stage_number);
		result.Add ("stage_order",(long)stage_order);
		result.Add ("open_condition",condition.open_condition);
		result.Add ("condition_amount",(long)condition.condition_amount);
		result.Add ("condition_text",condition.condition_text);
		result.Add ("time_sec",(long)time_sec);
		result.Add ("step_count",(long)step_count);
		result.Add ("icon_id",icon_id);
		result.Add ("stage_timer",(long)stage_timer);
		// Ship entries carry only x, y and type. Reading them back through ShipMapData.fromDict
		// therefore gives each ship HP -1 and shieldHP 0.
		List<object> shipList = new List<object> ();
		foreach(ShipMapData smd in ships){
			Dictionary<string,object> shipInfo = new Dictionary<string, object> ();
			shipInfo.Add ("x",(long)smd.x);
			shipInfo.Add ("y",(long)smd.y);
			shipInfo.Add ("type",smd.id);
			shipList.Add (shipInfo);
		}
		result.Add ("ships",shipList);

		List<object> bombList = new List<object> ();
		foreach(BombMapData bmd in bombs){
			Dictionary<string,object> bombInfo = new Dictionary<string, object> ();
			bombInfo.Add ("count",(long)bmd.count);
			bombInfo.Add ("type",bmd.type);
			bombList.Add (bombInfo);
		}
		result.Add ("bombs",bombList);

		return result;
	}
}

public class UserLevel{

	public int level {get; set;}
	public int experiense {get; set;}
	public string level_bonus {get; set;}
}
