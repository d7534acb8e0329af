/*
 * Result window for a PvP attack: the caller picks one of three setters to fill title and message,
 * and OK closes the window. The first two setters share the self-attack title and differ only in
 * whether all ships were destroyed or the bombs ran out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PvpAttackResult : Window
{

    public Text titleLabel;
    public Text infoLabel;
    public Text okBtnLabel;


    /// <summary>
    /// Only the OK caption is set here; title and text come from the setter the caller uses.
    /// </summary>
    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());

        okBtnLabel.text = Localization.localize("str_ok");



    }

    public void setShipsDestroed()
    {
        infoLabel.text = Localization.localize("str_pvp_self_atack_result_info_all_ships_destroed");
        titleLabel.text = Localization.localize("str_pvp_self_atack_result_title");
    }

    public void setBombEnds()
    {
        infoLabel.text = Localization.localize("str_pvp_self_atack_result_info_bomb_ends");
        titleLabel.text = Localization.localize("str_pvp_self_atack_result_title");
    }

    public void enemyAtackEnds()
    {
        infoLabel.text = Localization.localize("str_pvp_atack_result_info");
        titleLabel.text = Localization.localize("str_pvp_atack_result_title");
    }

    public void okClicked()
    {
        SoundManager.instanse.clickSound();
     
            hideSelf(eTranslation.TranslationBottom);

    }
}
