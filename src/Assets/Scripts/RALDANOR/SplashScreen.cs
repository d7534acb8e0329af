/*
 * Shows the splash logo and loading label, asks LoadAppMediator.checkVersion whether this version
 * may start, and then either starts the game or pushes a forced-update popup. The static
 * isAppLounched flag is shared by three launch paths: the version callback, the two-second timer
 * in Update and guestClicked. Each path can see through it whether another has already fired.
 * Update's timer only advances after the callback has stored a passing result in Saves.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreen : Window
{
    public Image background;
    public Image gameName;
    public Image loader;
    public Text loadingLabel;
    public Sprite ruLogo;
    public Sprite enLogo;
    public Button socialBtn;
    public Button guestBtn;
    public Image socialIcon;
    public Text socialBtnLabel;
    public Text guestBtnLabel;

    public Sprite fbIcon;
    public Sprite vkIcon;

    float       t;

    /// <summary>
    /// Static, so it outlives this window instance; Start resets it each time a splash is shown.
    /// </summary>
    static bool isAppLounched = false;

    public void Start()
    {
        isAppLounched   = false;
        Debug.Log("ALRADOR SplashScreen::Start 1");

        loadingLabel.text           = Localization.localize("str_loading");

        t                           = 0;

        if(Application.systemLanguage == SystemLanguage.Russian)
            gameName.sprite         = ruLogo;
        else
            gameName.sprite         = enLogo;

        // Shows the logo at half its sprite's pixel size, e.g. a 1024x512 sprite becomes 512x256.
        gameName.rectTransform.sizeDelta    = new Vector2(gameName.sprite.rect.width / 2, gameName.sprite.rect.height / 2);

        RectTransform rt                    = WinManager.instance.canvas.GetComponent<RectTransform>();
        // The width is taken from the canvas height.
        background.rectTransform.sizeDelta  = new Vector2(rt.sizeDelta.y, 0);

        LoadAppMediator.checkVersion( 
            (bool startGame) => 
            {
                Saves.setVersionIsOk(startGame);
                // Launches only if no other path has already set the flag; a failed check pushes
                // the ForceUpdate popup instead.
                if(startGame && !isAppLounched)
                {
                    isAppLounched   = true;
                    LoadAppMediator.instance.StartGame(); 
                    loadingLabel.gameObject.SetActive(false);
                }
                else if(!startGame && !isAppLounched)
                {
                    WinManager.instance.PushWin("Prefabs/Popups/ForceUpdate", eTranslation.TranslationBottom, 0, true, false);
                }
            }
        );
    }

    public override void Update()
    {
        // Does nothing once the timer has passed two seconds, or while the version check has not
        // passed, so the count only starts after the callback stores a true result.
        if (t > 2 || !Saves.getVersionIsOk())
            return;

        t += Time.deltaTime;
        if (t >= 2)
        {
            isAppLounched   = true;
            StartCoroutine(startGame());
        }
    }

    IEnumerator startGame()
    {
        yield return StartCoroutine(LoadAppMediator.instance.StartGame());
        loadingLabel.gameObject.SetActive(false);
        loadingLabel.gameObject.SetActive(false);
    }

    public void guestClicked()
    {
        isAppLounched= true;
        LoadAppMediator.instance.StartGame();
        loadingLabel.gameObject.SetActive(false);
    }
}
