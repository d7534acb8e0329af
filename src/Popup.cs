/*
 * Base for popups that do not fill the screen, built on Window. A popup starts off screen, slides
 * in with a dimming layer behind it, and closes toward the bottom on back or escape. When the
 * disappear animation ends, it removes the dim layer and itself from WinManager and reactivates
 * the window underneath.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

//--------------------------------------
//
// base class for simple popup window
//
//----------------------------------------



public class Popup : Window{
	
	protected Image shadow;

	public Popup() : base()
	{
	
	}

	public virtual void Start()
	{
	}

	public override IEnumerator Initialize()
	{
		yield return StartCoroutine(base.Initialize());
		isFullScreen = false;
	}


	//--------------------------------------
	//
	// call no matter case of default os (android escape button)
	//
	//----------------------------------------
	protected override void esqapeClicked()
	{
		SoundManager.instanse.clickSound();
		hideSelf(eTranslation.TranslationBottom);
	}


	public override void winAdded()
	{
		base.winAdded();

		Vector2 pos = this.image.rectTransform.anchoredPosition;
		// Moves the popup off screen by its own height, upward when anchored to the top and
		// downward otherwise, so the appear animation can slide it in.
		if (image.rectTransform.anchorMin.y == 1)
		{
			pos.y = image.rectTransform.rect.height;
		}
		else
		{
			pos.y = -image.rectTransform.rect.height;
		}
		this.image.rectTransform.anchoredPosition = pos;
	}

	//--------------------------------------
	//
	// call no matter case of default os (android escape button) 
	//
	//----------------------------------------
	public override void backClicked()
	{
		SoundManager.instanse.clickSound();
		hideSelf(eTranslation.TranslationBottom);
	}

	public override IEnumerator dontActive(bool act = false)
	{
		if (windowFSM != null)
		{
			// While the popup is disappearing it stays active, so its hide animation can finish.
			if (windowFSM.GetState() != eWinState.WinStateDisappear) 
			{
				gameObject.SetActive(act);
			}
		}
		else
		{
			gameObject.SetActive(act);
		}
		yield return null;
	}

	public override void setAnimation(eTranslation translation, bool _isAppearAnim = true)
	{
		GameObject shadowGO = new GameObject();
		shadowGO.transform.SetParent(transform, false);
		Image shad = shadowGO.AddComponent<Image>();
		shad.color = new Color(0, 0, 0, 0.2f);
		// The 10000 by 10000 image covers any screen, and sibling index 0 puts it behind the
		// popup's content.
		shad.rectTransform.sizeDelta = new Vector2(10000, 10000);
		shad.transform.SetSiblingIndex(0);
		shadow = shad;
		base.setAnimation(translation, _isAppearAnim);
	}

	protected override void animateTranslation()
	{
		base.animateTranslation();
		float t = getAnimT();
		
		if (this.shadow)
		{
			// The dim alpha is 0.2 at t = 0 and 0 at t = 1.
			this.shadow.color = new Color(0, 0, 0, (1 - t) * 0.2f);
		}
	}

	protected override void endTranslation()
	{
		if(this.shadow && !isAppearAnim)
		{
			Destroy(this.shadow);
			WinManager.instance.RemoveWin(this);
			WinManager.instance.ActiveCurrent();
		}
		else
		{
			base.endTranslation();
		}
	}

}
