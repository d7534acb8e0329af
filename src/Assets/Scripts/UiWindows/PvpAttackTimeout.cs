/*
 * Popup telling the player they cannot attack a given opponent yet, with the opponent's card and a
 * live countdown. setTimeUser supplies the start time and the opponent. Update then counts down
 * from the configured timeout, and at zero it switches the button caption to attack. The button
 * always closes the popup, and creates a challenge against that opponent only once the countdown
 * has finished.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PvpAttackTimeout: Popup
{
    public Text title;
	public Text text;
    public Text leftLabel;
    public Text timeLabel;
    public Text btnLabel;
    public Image avatarBackImg;
    public Image avatarImg;
    public Text nameLabel;
    public Text plaseLabel;
    public Text plaseValueLabel;
    public Text levelLabel;
    public Text levelValueLabel;



    private DateTime startTime;
    private UserInfo ui;
    /// <summary>
    /// Starts above zero so Update computes the time on the first frame. Once it drops to zero or
    /// below, Update stops recalculating and okClicked treats the timeout as over.
    /// </summary>
    private double secondsLeft = 1;


	public override void Start()
	{
        base.Start();

        title.text = Localization.localize("str_cant_attack_timout_title");
        // The timeout is counted in seconds, as Update shows; dividing by 60 twice expresses it in
        // hours.
        text.text =string.Format(Localization.localize("str_cant_attack_timout_info"), ConfigManager.getPVPAttackTimout() / 60 / 60);
        leftLabel.text = Localization.localize("str_left") + ":" ;

    }

    public void setTimeUser(DateTime _startTime, UserInfo _ui)
    {
        startTime = _startTime;
        ui = _ui;
        levelValueLabel.text = ui.level.ToString();
        avatarImg.sprite = WinManager.instance.getSprite(ui.avatarName, "userInfoPvpOrelIcon");
        nameLabel.text = ui.userName;
        avatarBackImg.color = ConfigManager.getOreolColor(ui.OreolId);
        
 
        levelLabel.text = Localization.localize("str_user_level");
        // Shows the opponent's rating place plus the gap to the player's own rating: place 120
        // against an own rating of 150 gives "120(+30)".
        plaseValueLabel.text = ui.raitePos.ToString() + "(+" + (Saves.instance.getRaiting() - ui.raitePos).ToString() +")";
        plaseLabel.text = Localization.localize("str_match_place_in_raiting");
    }



    private void Update()
    {
        base.Update();
        if (secondsLeft > 0)
        {
            // startTime is compared with UtcNow, so it must be a UTC time. With a 3600-second
            // timeout and 600 seconds elapsed, 3000 seconds remain.
            double seconds = ConfigManager.getPVPAttackTimout() - (DateTime.UtcNow - startTime).TotalSeconds;
            if (seconds > 0)
            {
                timeLabel.text = Utils.secondsToHMS(seconds);
            }
            else
            {
                timeLabel.text = "00:00:00";
                btnLabel.text = Localization.localize("str_attack");
            }
            

            secondsLeft = seconds;
           
        }
    }


    public void okClicked()
    {
        backClicked();


        if (secondsLeft <= 0)
        {
            PVPController.instance.CreateChallenge(ui, null);
        }

    }


}
