/*
 * Lets the player pick one avatar from a row of buttons and store it. Initialize highlights the
 * first button, and each btnClicked dims the previous one and highlights the new one, so activeBtn
 * always names the single highlighted button. okClicked takes the sprite name from the active
 * button's "Image" child, saves it, calls backClicked and then runs any callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AvatarChoiseWin : Window {

    public Text title;

    public Button[] buttons;
    Button activeBtn;

    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());

        title.text = Localization.localize("str_chose_avatar");

        winType = WinType.WinTypeAvatarChoise;

        // Initialize must run before btnClicked or okClicked, because both use activeBtn and it is
        // first set here.
        ActiveBtn(buttons[0]);

        yield return null;
    }

    void ActiveBtn(Button btn)
    {
        activeBtn = btn;

        ColorBlock colors = btn.colors;
        colors.normalColor = new Color(1, 1, 1, 1);
        colors.highlightedColor = new Color(1, 1, 1, 1);
        colors.pressedColor = new Color(1, 1, 1, 0.5f);
        colors.disabledColor = new Color(0.5f, 0.5f, 0.5f, 1);
        btn.colors = colors;
    }

    void DisactiveBtn(Button btn)
    {
        ColorBlock colors = btn.colors;
        colors.normalColor = new Color(1,1,1, 0.5f);
        colors.highlightedColor = new Color(1,1,1, 0.5f);
        colors.pressedColor = new Color(1, 1, 1, 1);
        colors.disabledColor = new Color(0.5f,0.5f,0.5f, 1);
        btn.colors = colors;
    }

    /// <summary>
    /// i indexes buttons directly, so it must lie within the array.
    /// </summary>
    public void btnClicked(int i) {
        SoundManager.instanse.clickSound();

        DisactiveBtn(activeBtn);
        ActiveBtn(buttons[i]);
    }

    public void okClicked() {
        SoundManager.instanse.clickSound();

        string avatarName =  activeBtn.transform.FindChild("Image").GetComponent<Image>().sprite.name;

        Saves.instance.setPlayerAvatar(avatarName);

        Saves.instance.save();

        WinManager.instance.ActiveInQueue(0);

        backClicked();

        if (btnDelegate != null)
        {
            btnDelegate();
        }
    }
}
