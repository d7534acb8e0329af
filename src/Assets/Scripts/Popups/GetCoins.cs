/*
 * Shows a coin reward and credits it when either button is pressed. The shop button also opens the
 * shop on its bomb tab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GetCoins : Popup
{
    public Text titleLabel;
    public Text infoLabel;
    public Text coinsValueLabel;
    public Text okBtnLabel;
    public Text toShopBtnLabel;
    private int coinsCount;

    /// <summary>
    /// The labels are filled only after the base Initialize coroutine has finished.
    /// </summary>
    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());

        titleLabel.text = Localization.localize("str_get_coins_title");
        infoLabel.text = Localization.localize("str_get_coins_info");
        okBtnLabel.text = Localization.localize("str_get_coins_btn_get");
		toShopBtnLabel.text = Localization.localize("str_to_shop");
        yield return null;
    }

    /// <summary>
    /// This must be called before a button is pressed, because both buttons credit whatever
    /// coinsCount holds.
    /// </summary>
    public void setCoinsCount(int _coinsCount)
    {
        coinsCount = _coinsCount;
        coinsValueLabel.text = "x" + coinsCount.ToString();
    }

    public void okBtnClicked()
    {
        // Coins are added when the button is pressed, not when the popup opens. Closing the popup
        // another way credits nothing.
        Saves.instance.addCoins(coinsCount);
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }

    public void toShopBtnClicked()
    {
        Saves.instance.addCoins(coinsCount);
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
        // The shop opens after this popup starts hiding and is set to its "bomb" tab.
        WinManager.instance.PushWin(WinType.WinTypeShop).GetComponent<ShopWin>().setType("bomb");
    }
}
