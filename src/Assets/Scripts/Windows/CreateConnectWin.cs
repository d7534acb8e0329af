/*
 * Popup telling the player that a server connection must be created. Its button runs the delegate
 * set by setBtnDelegate, if any, and then closes through backClicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateConnectWin : Popup {

    public Text titleLabel = null;
    public Text infoLabel = null;
    public Text btnLabel = null;

    public btnCalback btnDelegate = null;

    public override void Start()
    {
        base.Start();
        titleLabel.text = Localization.localize("str_not_connection_title");
        infoLabel.text = Localization.localize("str_need_create_connect_to_server");
        btnLabel.text = Localization.localize("str_not_connection_create");
    }

    public void setBtnDelegate(btnCalback _btnDelegate)
    {
        btnDelegate = _btnDelegate;
    }

    public void okClicked()
    {
        // The delegate runs before the popup closes, and the popup closes even when no delegate
        // was set.
        if (btnDelegate != null)
        {
            btnDelegate();
        }
        backClicked();
    }
}
