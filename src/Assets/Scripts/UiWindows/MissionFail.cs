/*
 * Failure popup with two buttons. Each button closes the popup and then runs the optional
 * callback. The second button also opens the inventory window set to improve bombs. Start
 * localizes the button captions, and setText fills the body and title.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionFail : Popup
{
  

    public Text title;
	public Text text;

    public Text okBtnLabel;
    public Text inventoryBtnLabel;

    public btnCalback btnDelegate;



    public override void Start()
	{
		base.Start();

        okBtnLabel.text = Localization.localize("str_ok");
 
        inventoryBtnLabel.text = Localization.localize("str_impruve_bombs");
	}


	public void setText(string tStr, string titleStr)
	{
		title.text = titleStr;

		text.text = tStr;
	}


	public void setBtnDelegate(btnCalback _btnDelegate)
	{
		btnDelegate = _btnDelegate;
	}


	public void okClicked()
	{
		SoundManager.instanse.clickSound();

		hideSelf(eTranslation.TranslationBottom);


		if (btnDelegate != null)
		{
			btnDelegate();
		}
	}

    /// <summary>
    /// The callback runs before the inventory window is pushed, so its effects happen first.
    /// </summary>
    public void toInventoryClicked()
    {
        SoundManager.instanse.clickSound();

        hideSelf(eTranslation.TranslationBottom);


        if (btnDelegate != null)
        {
            btnDelegate();
        }

        WinManager.instance.PushWin(WinType.WinTypeInventory, 0, false).GetComponent<InventoryWin>().setType("bomb").setItForImpruve();
    }

}
