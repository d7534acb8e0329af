/*
 * Popup telling the player that the match search found no opponent; it localizes its two labels
 * and closes upward on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class CantFoundPlayer : Popup {

	public Text title = null;
	public Text cantFindPlayer = null;

	public override void Start()
	{
		base.Start();
		title.text = Localization.localize("str_match_playerSearch");
		cantFindPlayer.text = Localization.localize("str_match_cantFindPlayer");
	}

	public void closeClicked()
	{
		SoundManager.instanse.clickSound();
		hideSelf(eTranslation.TranslationTop);
	}
}
