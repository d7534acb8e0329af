/*
 * Non-fullscreen loader window that shows without animation and will not be hidden while it is
 * still appearing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Loader : Window {
	
	public override IEnumerator Initialize () {
		yield return StartCoroutine(base.Initialize()); 
		isFullScreen = false;
	}


	public override void hideSelf(eTranslation translation = eTranslation.TranslationBottom){
		// While appearing, hiding is retried one second later and keeps being postponed until the
		// state changes; during disappearing the call is ignored.
		if(windowFSM.GetState() == eWinState.WinStateAppear){
		
			Invoke ("hideLater", 1);
			return;
		}
		if(windowFSM.GetState() == eWinState.WinStateDisappear){
			return;
		}

		// Removes the window from WinManager, hands the object to PrefabWorkController.Push and
		// marks the state machine as disappeared.
		WinManager.instance.PullWin(true);
		PrefabWorkController.Push(gameObject);
		windowFSM.Advance(eWinState.WinStateDisappeared);
	}

	// Invoke calls only a method without parameters
	void hideLater(){
		hideSelf();
	}


	/// <summary>
	/// Showing skips the animation: the state jumps straight to Work and the image is placed at y
	/// 0. Nothing happens for a disappear call.
	/// </summary>
	public override void setAnimation(eTranslation translation, bool _isAppearAnim = true){
		if(_isAppearAnim){
			windowFSM.Advance(eWinState.WinStateWork);
			image.rectTransform.anchoredPosition = new Vector2(image.rectTransform.anchoredPosition.x, 0);
		}
	}
}
