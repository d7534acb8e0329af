/*
 * Rate-us popup. Opening it raises the saved show counter and logs an event. The rate button marks
 * rating as done, logs, and opens an external page.
 */
using UnityEngine;
using UnityEngine.UI;


public class RaitMePopup : Popup
{

    public Text titleLabel;
    public Text rateUsLabel;
    public Text rateBtnLabel;



    public override void Start()
	{
		base.Start();

        titleLabel.text = Localization.localize("str_dear_friend");
        rateUsLabel.text = Localization.localize("str_rate_us");
        rateBtnLabel.text = Localization.localize("str_rate_us_please");

        Saves.instance.addOneCountShowRateMeBage();
        Analitycs.senEvent("Rateme_window_opened", string.Empty, string.Empty);
	}



	public void closeClicked()
	{
		hideSelf(eTranslation.TranslationBottom);
		SoundManager.instanse.clickSound();
	}

    /// <summary>
    /// The popup stays open after rating; only closeClicked hides it.
    /// </summary>
    public void rateBtnClicked()
    {
        Analitycs.senEvent("Rateme_rated", string.Empty, string.Empty);
        Saves.instance.setRateMeClicked(true);

        Application.OpenURL("https://rateme.example/APP_LINK_ID?pid=Rateme");
        SoundManager.instanse.clickSound();
    }
}
