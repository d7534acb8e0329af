/*
 * Loads every language's strings from a JSON resource on first access, lowercasing language codes
 * and keys, and picks Russian or English by the system language.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class Localization {
	
	static Localization _instance = null;
	public static Localization instance{
		get{
			if(_instance == null){
				_instance = new Localization();
			}
			return _instance;
		}		
	}
	Dictionary<string,Dictionary<string,string>> localaized_strings = new Dictionary<string, Dictionary<string, string>>();

	Dictionary<string,string> currentLocalization;

	public Localization(){
		
		TextAsset config = (TextAsset) Resources.Load("Configs/LinesBomboom");
		Dictionary<string,object> configDict = Json.Deserialize(config.text) as Dictionary<string, object>;

		Dictionary<string, object> loc_str = (Dictionary<string,object>)configDict["localaized_strings"];
		foreach(KeyValuePair<string,object> lang_str in loc_str)
		{						
			Dictionary<string,string> slang = new Dictionary<string,string>();
			localaized_strings.Add(lang_str.Key.ToLower(),slang);
			
			Dictionary<string,object> langdata = (Dictionary<string,object>)lang_str.Value;

			Dictionary<string,object> strings = (Dictionary<string,object>)langdata["strings"];
			foreach(KeyValuePair<string,object> lstr in strings)
			{						
				slang.Add(lstr.Key.ToLower(),lstr.Value.ToString());
			}

		}		
		// The chosen code must exist in the file, or the dictionary lookup throws.
		currentLocalization = localaized_strings[localCode ()];
	}


	public static string localCode(){
		if(Application.systemLanguage == SystemLanguage.Russian){
			return "ru";
		}
		return "en";
	}


	public static string localize(string keyStr){
		if(keyStr == null){
			return string.Empty;
		}
		// Lookups lowercase the key to match the table. A missing key returns the key unchanged,
		// and an empty translation returns it prefixed with <!> so gaps show on screen.
		if(instance.currentLocalization.ContainsKey(keyStr.ToLower())){
			string ret = instance.currentLocalization[keyStr.ToLower()];
			if(ret.Length == 0){
				ret = "<!>" + keyStr;
			}
			return ret;
		}
		return keyStr;
	}
}
