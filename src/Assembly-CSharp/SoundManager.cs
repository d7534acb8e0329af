/*
 * Records sounds by name rather than playing them; Awake sets the static instance that other code
 * calls. Each sound method appends its name through play, and only while Saves reports sound on.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------
//
// the game's sounds; there is no audio device here, so what plays is kept in played
//
//----------------------------------------
public class SoundManager : MonoBehaviour {
	public static SoundManager instanse = null;

	public List<string> played = new List<string>();
	public bool isBackSoundPlaying;

	public void Awake(){
		instanse = this;
	}

	void play(string sound){
		if(Saves.instance.getSoundOn()){
			played.Add(sound);
		}
	}

	public void clickSound(){ play("click"); }
	public void winSound(){ play("win"); }
	public void loseSound(){ play("lose"); }
	public void explosionSound(){ play("explosion"); }
	public void explosionLongSound(){ play("explosionLong"); }
	public void lakeSound(){ play("lake"); }
	public void placementOnFieldSound(){ play("placementOnField"); }

	public void startBackSound(){
		// The flag keeps back from being recorded twice in a row; stopBackSound clears it so that
		// the next start records it again.
		if(isBackSoundPlaying || !Saves.instance.getSoundOn()){
			return;
		}
		isBackSoundPlaying = true;
		play("back");
	}

	public void stopBackSound(){
		isBackSoundPlaying = false;
	}
}
