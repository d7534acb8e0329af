using UnityEngine;
using System.Collections.Generic;

public class GameStep {
	public List<BombStepInfo> bombsInfos;
	public int sumDamage;
	public List<ShipMapData> shipsOnEndStep = new List<ShipMapData>();

	public GameStep(){
		bombsInfos = new List<BombStepInfo>();
	}

	public void addShipInfo(BombStepInfo bsi){
		sumDamage += bsi.damage;
		bombsInfos.Add(bsi);
	}


	public Dictionary<string,object> toDict(){
		Dictionary<string,object> data = new Dictionary<string, object>();
		data.Add("sumDamage",(long)sumDamage);
		List<object> swithshBombsData = new List<object>();
		foreach(BombStepInfo bsi in bombsInfos){
			swithshBombsData.Add(bsi.toDict());
		}
		data.Add("bombsDicts",swithshBombsData);
		List<object> shipsData = new List<object>();
		foreach(ShipMapData smd in shipsOnEndStep){
			shipsData.Add(smd.toDict());
		}
		data.Add("shipsOnEndStep",shipsData);
		return data;
	}
	
	public static GameStep fromDict(Dictionary<string,object> shipData){
		
		GameStep gameStep = new GameStep();
		gameStep.sumDamage = System.Convert.ToInt32(shipData["sumDamage"]);
		
		List<object> switshBombsData = (List<object>)shipData["bombsDicts"];
		
		foreach(object itemObj in switshBombsData){
			gameStep.bombsInfos.Add(BombStepInfo.fromDict((Dictionary<string,object>)itemObj));
		}
		
		List<object> switshShipsData = (List<object>)shipData["shipsOnEndStep"];
		foreach(object itemObj in switshShipsData){
			gameStep.shipsOnEndStep.Add(ShipMapData.fromDict((Dictionary<string,object>)itemObj));
		}
		return gameStep;
	}
}
