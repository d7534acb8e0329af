/*
 * Collects the bombs dropped in one game step with their running damage total and the ships left
 * at its end. It serializes all of them to nested dictionaries and lists, which fromDict reads
 * back under the same keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameStep {
	public List<BombStepInfo> bombsInfos;
	public int sumDamage;
	public List<ShipMapData> shipsOnEndStep = new List<ShipMapData>();

	public GameStep(){
		bombsInfos = new List<BombStepInfo>();
	}

	/// <summary>
	/// Adding through this method keeps sumDamage equal to the sum of the bombs' damage; adding to
	/// the list directly skips the total.
	/// </summary>
	public void addBombStepInfo(BombStepInfo bsi){
		sumDamage += bsi.damage;
		bombsInfos.Add(bsi);
	}


	public Dictionary<string,object> toDict(){
		Dictionary<string,object> data = new Dictionary<string, object>();
		data.Add("sumDamage",(long)sumDamage);
		List<object> bombsData = new List<object>();
		foreach(BombStepInfo bsi in bombsInfos){
			bombsData.Add(bsi.toDict());
		}
		data.Add("bombsDicts",bombsData);
		List<object> shipsData = new List<object>();
		foreach(ShipMapData smd in shipsOnEndStep){
			shipsData.Add(smd.toDict());
		}
		data.Add("shipsOnEndStep",shipsData);
		return data;
	}
	
	public static GameStep fromDict(Dictionary<string,object> stepData){
		
		GameStep gameStep = new GameStep();
		// Bombs below go straight into the list rather than through addBombStepInfo, so this
		// stored total is not counted twice.
		gameStep.sumDamage = System.Convert.ToInt32(stepData["sumDamage"]);
		
		List<object> bombsData = (List<object>)stepData["bombsDicts"];
		
		foreach(object itemObj in bombsData){
			gameStep.bombsInfos.Add(BombStepInfo.fromDict((Dictionary<string,object>)itemObj));
		}
		
		List<object> shipsData = (List<object>)stepData["shipsOnEndStep"];
		foreach(object itemObj in shipsData){
			gameStep.shipsOnEndStep.Add(ShipMapData.fromDict((Dictionary<string,object>)itemObj));
		}
		return gameStep;
	}
}
