/*
 * Generic message popup. Its OK button runs an optional callback and then closes the popup. The
 * visibility of its close button depends on which setter was called.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextPopUp : Popup
{
    public Text title;
	public Text text;
    public Text btnLabel;

    public Image closeBtn;
	public btnCalback btnDelegate;

	/// <summary>
	/// Read only in Start, so setBtnInfo, setBtnDelegate or setBtnDelegateNoClose must be called
	/// before Start runs to show the close button. If none is called, the button stays hidden.
	/// </summary>
	bool isCloseBtn;



	public static TextPopUp CreateTextPopup(Window win, string tStr, string titleStr)
	{
        TextPopUp popup = WinManager.instance.PushWin("Prefabs/Popups/TextPopUp", eTranslation.TranslationBottom, 0, true, false).GetComponent<TextPopUp>();
		popup.setText(tStr, titleStr);
		return popup;
	}


    public override void Start()
	{
		base.Start();

		closeBtn.gameObject.SetActive(isCloseBtn);
	}


	public void setText(string tStr, string titleStr)
	{
		title.text = titleStr;

		text.text = tStr;
	}

	public void setBtnInfo(string btnStr, btnCalback _btnDelegate)
	{
        btnLabel.text = btnStr;
		btnDelegate = _btnDelegate;
		isCloseBtn = true;
	}

	public void setBtnDelegate(btnCalback _btnDelegate)
	{
		btnDelegate = _btnDelegate;
		isCloseBtn = true;
	}

	public void setBtnDelegateNoClose(btnCalback _btnDelegate)
	{
		btnDelegate = _btnDelegate;
		isCloseBtn = false;
	}

	public void closeClicked()
	{
		SoundManager.instanse.clickSound();

		hideSelf(eTranslation.TranslationBottom);
	}

	public void okClicked()
	{
		SoundManager.instanse.clickSound();

		if (btnDelegate != null)
		{
			btnDelegate();
		}

		hideSelf(eTranslation.TranslationBottom);
	}


}
