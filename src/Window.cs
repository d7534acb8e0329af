/*
 * Gives every window a small state machine and a slide animation. setAnimation moves a window to
 * Appear or Disappear and works out a start and end position from the image's home position and
 * the slide direction. WinManager's per-frame updateTranslation then lerps the image between them
 * over apearTime. A finished slide enters Work, or enters Disappeared, after which the window
 * removes itself and reactivates the new top.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

//--------------------------------------
//
// state machine of the windows: Advance calls the callback set for (state, next) and always goes to next
//
//----------------------------------------
public class FiniteStateMachine<T> {
	public delegate void Callback();

	T state;
	Dictionary<KeyValuePair<T, T>, Callback> transitions = new Dictionary<KeyValuePair<T, T>, Callback>();

	public void Initialise(T s){
		state = s;
	}

	public void AddTransition(T from, T to, Callback cb){
		// Adding a pair again replaces its callback.
		transitions[new KeyValuePair<T, T>(from, to)] = cb;
	}

	/// <summary>
	/// The new state is stored before the callback runs, so GetState inside it already returns
	/// next. A null callback is skipped.
	/// </summary>
	public void Advance(T next){
		Callback cb;
		KeyValuePair<T, T> key = new KeyValuePair<T, T>(state, next);
		state = next;
		if(transitions.TryGetValue(key, out cb) && cb != null){
			cb();
		}
	}

	public T GetState(){
		return state;
	}
}

public enum eTranslation {
	TranslationNone,
	TranslationTop,
	TranslationBottom,
	TranslationLeft,
	TranslationRight,
	TranslationCustom
}

//--------------------------------------
//
// base class of every window: WinManager creates it, runs Initialize, winAdded, setAnimation
//
//----------------------------------------
public class Window : MonoBehaviour {

	public enum eWinState {
		WinStateAppear,
		WinStateWork,
		WinStateDisappear,
		WinStateDisappeared,
		WinStateStepAnimation,
		WinStatePVPSetShips,
		WinStatePause
	}

	public class WindowFSM : FiniteStateMachine<eWinState> {}

	protected WindowFSM windowFSM;
	public WinType winType;
	public Image image;
	protected bool isFullScreen = true;
	protected btnCalback btnDelegate;

	protected bool isAppearAnim;
	protected float apearTime = 0.3f;
	protected float apearDeltaTime;

	protected eTranslation translation;
	bool isTranslationStarted;
	Vector2 homePosition;
	Vector2 animFrom;
	Vector2 animTo;

	public bool fullScreen {
		get { return isFullScreen; }
	}

	public eWinState state {
		// Before Initialize has run there is no machine, and the state reads as Appear.
		get { return windowFSM == null ? eWinState.WinStateAppear : windowFSM.GetState(); }
	}

	/// <summary>
	/// Each call creates a new machine, dropping transitions added before. The image position read
	/// here becomes the rest position of every slide.
	/// </summary>
	public virtual IEnumerator Initialize(){
		windowFSM = new WindowFSM();
		windowFSM.Initialise(eWinState.WinStateAppear);
		if(image == null){
			image = GetComponent<Image>();
		}
		if(image != null){
			homePosition = image.rectTransform.anchoredPosition;
		}
		yield break;
	}

	public virtual IEnumerator active(){
		yield break;
	}

	public virtual IEnumerator dontActive(bool act = false){
		yield break;
	}

	public virtual void willApear(){
	}

	public virtual void winAdded(){
	}

	public virtual void Update(){
	}

	public virtual void backClicked(){
		hideSelf(eTranslation.TranslationBottom);
	}

	//--------------------------------------
	//
	// android escape button
	//
	//----------------------------------------
	protected virtual void esqapeClicked(){
		// Escape acts only in Work, so a window that is still sliding ignores it.
		if(windowFSM != null && windowFSM.GetState() == eWinState.WinStateWork){
			backClicked();
		}
	}

	public void escape(){
		esqapeClicked();
	}

	public virtual void hideSelf(eTranslation translation = eTranslation.TranslationBottom){
		// Hiding again while disappearing, or before Initialize, does nothing.
		if(windowFSM == null || windowFSM.GetState() == eWinState.WinStateDisappear || windowFSM.GetState() == eWinState.WinStateDisappeared){
			return;
		}
		setAnimation(translation, false);
	}

	public virtual void setAnimation(eTranslation translation, bool _isAppearAnim = true){
		this.translation = translation;
		isAppearAnim = _isAppearAnim;
		isTranslationStarted = true;
		// Needs Initialize to have run first, because windowFSM must exist.
		windowFSM.Advance(_isAppearAnim ? eWinState.WinStateAppear : eWinState.WinStateDisappear);
		startAnimateTranslation();
	}

	protected virtual void startAnimateTranslation(){
		apearDeltaTime = 0;
		if(image == null){
			return;
		}
		// For Bottom with home at 0, 0 and height 1136, away is 0, -1136: showing slides up from
		// there and hiding slides down to it. None and Custom leave away at home, so the window
		// stays still but the slide still takes apearTime.
		Vector2 away = homePosition;
		float h = image.rectTransform.rect.height;
		if(translation == eTranslation.TranslationTop){
			away.y = homePosition.y + h;
		}else if(translation == eTranslation.TranslationBottom){
			away.y = homePosition.y - h;
		}else if(translation == eTranslation.TranslationLeft){
			away.x = homePosition.x - image.rectTransform.rect.width;
		}else if(translation == eTranslation.TranslationRight){
			away.x = homePosition.x + image.rectTransform.rect.width;
		}
		// Showing starts from wherever the image is now, while hiding always starts from home.
		animFrom = isAppearAnim ? image.rectTransform.anchoredPosition : homePosition;
		if(isAppearAnim && animFrom.Equals(homePosition)){
			animFrom = away;   // not moved off screen (as a Popup is in winAdded): slides in from away
		}
		animTo = isAppearAnim ? homePosition : away;
	}

	protected virtual void animateTranslation(){
		apearDeltaTime += Time.deltaTime;
		if(image != null){
			// Lerp clamps its fraction, so the last frame lands exactly on animTo even when
			// apearDeltaTime overshoots 0.3.
			image.rectTransform.anchoredPosition = Vector2.Lerp(animFrom, animTo, apearDeltaTime / apearTime);
		}
		if(apearDeltaTime >= apearTime){
			endTranslation();
		}
	}

	// called by WinManager every frame for the windows it holds
	public void updateTranslation(){
		// Leaving Appear or Disappear, as endTranslation does, stops the animation.
		if(isTranslationStarted && (windowFSM.GetState() == eWinState.WinStateAppear || windowFSM.GetState() == eWinState.WinStateDisappear)){
			animateTranslation();
		}
	}

	protected virtual void endTranslation(){
		// After a slide-out the window leaves WinManager's lists and is destroyed, and then the
		// window now on top is activated.
		if(isAppearAnim){
			windowFSM.Advance(eWinState.WinStateWork);
		}else{
			windowFSM.Advance(eWinState.WinStateDisappeared);
			WinManager.instance.RemoveWin(this);
			WinManager.instance.ActiveCurrent();
		}
	}

	// 0 when fully shown, 1 when fully away
	protected float getAnimT(){
		// At 0.15 of 0.3 s this gives 0.5 either way. At the start of a showing slide it is 1, and
		// at the start of a hiding slide it is 0.
		float t = Mathf.Clamp(apearDeltaTime / apearTime, 0, 1);
		return isAppearAnim ? 1 - t : t;
	}

	public void setBtnDelegate(btnCalback del){
		btnDelegate = del;
	}

	public void ShowInternetProblemWin(){
		TextPopUp.CreateTextPopup(this, Localization.localize("str_no_connection_text"), Localization.localize("str_no_connection_title"));
	}
}
