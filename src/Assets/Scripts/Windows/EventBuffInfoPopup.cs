/*
 * Shows the currently running buff event (double XP, double coins or plus-step) with a countdown.
 * Initialize fetches the current event of type buff_event and picks the icon and texts by its
 * type. Update recomputes the remaining time every frame and closes the window once it runs out.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class EventBuffInfoPopup : Window
{
    public Text titleLabel = null;
    public Text infoLabel = null;
    public Text btnLabel = null;
    public Text timerLabel = null;
    public Text timerValueLabel = null;
    public Image eventValueImg = null;
    EventItem eventItem;

    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());
        timerLabel.text = Localization.localize("str_left");
        btnLabel.text = Localization.localize("str_ok");
        eventItem = EventManager.instance.getCurrentEventInfoForType("buff_event");
        // Any type other than these three leaves the icon, title and info as set in the prefab.
        switch (eventItem.typeId)
        {
            case eEventItemType.event_buff_xp:
                eventValueImg.sprite = WinManager.instance.getSprite("buffDoubleIcon", "nullImg");
                titleLabel.text = Localization.localize("str_buff_xp_title");
                infoLabel.text = Localization.localize("str_buff_xp_info");
                break;
            case eEventItemType.event_buff_coins:
                eventValueImg.sprite = WinManager.instance.getSprite("buffDoubleIcon", "nullImg");
                titleLabel.text = Localization.localize("str_buff_coins_title");
                infoLabel.text = Localization.localize("str_buff_coins_info");
                break;
            case eEventItemType.event_buff_plus_step:
                eventValueImg.sprite = WinManager.instance.getSprite("buffAddOneStepIcon", "nullImg");
                titleLabel.text = Localization.localize("str_buff_plus_step_title");
                infoLabel.text = Localization.localize("str_buff_plus_step_info");
                break;
        }
    }

    public override void Update()
    {
        base.Update();
        // Remaining seconds are the start time plus the duration in minutes, minus the current UTC
        // time. An event started 10 minutes ago with a 30-minute duration leaves 1200 seconds,
        // which are formatted by Utils.secondsToMS.
        double leftTime = (eventItem.startTime.AddMinutes(eventItem.event_duration) - DateTime.UtcNow).TotalSeconds;
        if (leftTime > 0)
        {
            timerValueLabel.text = Utils.secondsToMS(leftTime);
        }
        else
        {
            // At zero or below, the window closes itself.
            hideSelf(eTranslation.TranslationBottom);
        }
    }

    public void okClicked()
    {
        SoundManager.instanse.clickSound();
        hideSelf(eTranslation.TranslationBottom);
    }

}
