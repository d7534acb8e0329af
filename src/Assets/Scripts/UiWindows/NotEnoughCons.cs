/*
 * Popup shown when the player lacks coins, offering a rewarded video, a move to the coin shop, or
 * closing. Each button closes the popup first. The video path grants the configured coin reward
 * only when the ad reports it ended or was shown. A skip gives nothing, and any other status opens
 * a text popup saying no ads are available.
 */
using UnityEngine;
using UnityEngine.UI;


public class NotEnoughCons : Popup
{
	public Text titleLabel;
	public Text notEnoughConsLabel;	
	public Text toStoreLabel;
	public Text coinsCountLabel;

	public override void Start()
	{
        base.Start();

        Analitycs.senEvent("Popup_no_coins_showed", string.Empty, string.Empty);

        titleLabel.text = Localization.localize("str_notEniughCoins_title");
		notEnoughConsLabel.text = Localization.localize("str_notEniughCoins_info");
		toStoreLabel.text = Localization.localize("str_to_store");
        coinsCountLabel.text = "+" + ConfigManager.getCoinsCountForNoCoinsVideo();

    }

	public void watchVideoClicked()
	{
		SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
        Analitycs.senEvent("double_no_coins_video_tap", string.Empty, string.Empty);

        // ShowVideo returns whether playback started. Only then is the loader shown, and the
        // callback hides it again. When it returns false, nothing further happens here.
        if (!AdsManager.ShowVideo((AdsStatus s) => {
            WinManager.hideLoader();
            if (s == AdsStatus.Ended || s == AdsStatus.ShowedVideo)
            {
                Saves.instance.addCoins(ConfigManager.getCoinsCountForNoCoinsVideo());
                Analitycs.senEvent("double_no_coins_video_finished", string.Empty, string.Empty);
            }
            else if (s != AdsStatus.Skipped)
            {
                TextPopUp.CreateTextPopup(this, Localization.localize("str_noads_text"), Localization.localize("str_noads_header"));
            }


       }))

        {
            WinManager.showLoader();
            return;
        }

    }


    public void getLifesClicked()
    {
     	SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);


        GameObject shopWinGO = WinManager.instance.PushWin(WinType.WinTypeShop, 0, false);
        shopWinGO.GetComponent<ShopWin>().setType("coins");

    }

	public void closeBtnClicked()
	{
  	   SoundManager.instanse.clickSound();
       hideSelf(eTranslation.TranslationBottom);
	}	



}
