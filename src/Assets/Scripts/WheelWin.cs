/*
 * Runs the prize wheel window: builds the wheel from saved sectors, spins it and pays out the
 * prize. fillWheel, which is static, picks 12 items by level and price, gives each sector a chance
 * inversely proportional to its price so the chances total 100, and saves them. Initialize reads
 * those sectors and the spin count from Saves and builds sector slices, icons, count labels and
 * rim points over several frames. play spends a spin, which is free when the count is at its
 * maximum and otherwise follows a rewarded video. startRotation picks the prize by chance and sets
 * the angle to turn, Update eases the wheel round, and stopRotation awards the prize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WheelWin : Window
{
    
    public Text updateTimerLabel;
    public Text startCount;
    public Image locker;
    public Image circle;
    public Font countFont;
    public Image playBtnBackImg;
    public Image playBtnImg;

    public Button playBtn;
    public Button closeBtn;

    public Sprite colorSectorImg;
    private WheelSector prizeSectorItem;
    private bool isRotation = false;
    /// <summary>
    /// Degrees still to turn in the current spin; maxRotationAngle holds its start value so Update
    /// can compute the fraction left.
    /// </summary>
    private float rotationAngle;
    private float maxRotationAngle;
    private float sectorStep;
    DateTime nextWheelSpins;

    private List<WheelSector> wheelSectors;

    /// <summary>
    /// Palette for sector fills; consecutive sectors never get the same entry.
    /// </summary>
    private Color[] colors = 
    {
        new Color(129f / 255f, 19f / 255f, 127f / 255f),
        new Color(240f / 255f, 12f / 255f, 129f / 255f),
        new Color(166f / 255f, 210f / 255f, 33f / 255f),
        new Color(255f / 255f, 0, 0),
        new Color(248 / 255f, 77f / 255f, 33f / 255f)
    };

    /// <summary>
    /// Sector reached by the last spin; it starts at 0 and is kept between spins so the next spin's
    /// angle can be measured from it.
    /// </summary>
    private int prizeSectorId = -1;

    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());

        nextWheelSpins = Saves.instance.getNextWheelSpinsAddTime();
        wheelSectors = Saves.instance.getWheelSectors();

        updateTimerLabel.gameObject.SetActive(Saves.instance.getCountWheelSpins() == 0);
        playBtnImg.gameObject.SetActive(Saves.instance.getCountWheelSpins() != 0);

        // The wheel starts turned by half a sector step, and prizeSectorId starts at 0;
        // startRotation measures the first spin from this state.
        sectorStep = 360f / wheelSectors.Count;
        circle.rectTransform.Rotate(0f, 0f, sectorStep/2);
        prizeSectorId = 0;

        startCount.text = Saves.instance.getCountWheelSpins().ToString();

        if (Saves.instance.getCountWheelSpins() == 0)
        {
            playBtn.interactable = false;
            playBtnBackImg.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }

        GameObject itemPrefab = (GameObject)Resources.Load("Prefabs/elements/ItemPrefab");

        int circleSize = 630;

        int rndColor = -1;

        // Sectors are built from last to first. Each is a Radial360 fill from the top covering (i
        // + 1)/count of the circle, so later, smaller fills sit above larger ones and sector i
        // shows only the slice from i/count to (i + 1)/count; with 12 sectors, sector 0 is the
        // first 30°.
        for (int i = wheelSectors.Count - 1; i >= 0; i--)
        {
            // a is the sector's centre angle in degrees, shifted by -90 so the cos/sin positions
            // start from the top. With 12 sectors, i = 0 gives 15 - 90 = -75; cos ≈ 0.26 and -sin
            // ≈ 0.97, so the icon lands just clockwise of the top, matching the clockwise fill.
            float a = sectorStep * (i + 0.5f) - 90;

            WheelSector ws = wheelSectors[i];

            GameObject go = new GameObject();
            go.name = "sector_" + i;
            go.transform.SetParent(circle.gameObject.transform, false);
            Image im = go.AddComponent<Image>();
            im.sprite = colorSectorImg;
            im.rectTransform.sizeDelta = new Vector2(circleSize, circleSize);
            // Redraws until the index differs from the previous sector's; rndColor starts at -1 so
            // the first sector takes any colour.
            int _rndColor = rndColor;
            while (_rndColor == rndColor)
            {
                _rndColor = Utils.RandomValue(0, colors.Length);
            }
            rndColor = _rndColor;
            im.color = colors[_rndColor];
            im.type = Image.Type.Filled;
            im.fillOrigin = (int)Image.Origin360.Top;
            im.fillMethod = Image.FillMethod.Radial360;
            im.fillAmount = (i + 1.0f) / wheelSectors.Count;

            GameObject goIcon = new GameObject();
            goIcon.transform.SetParent(go.transform, false);
            VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(ws.item_id);
            // Coin prizes use a plain coin sprite; all other items get a full ItemPrefab tile
            // filled through setItemInfo.
            if (!vsi.item_type.Equals("coin"))
            {
                GameObject itemGO = Instantiate(itemPrefab);
                itemGO.transform.SetParent(goIcon.transform, false);
                VirtualShopItemUI vsiUI = itemGO.GetComponent<VirtualShopItemUI>();
                vsiUI.setItemInfo(vsi);
                vsiUI.rt.anchoredPosition = new Vector2(0, 0);
            }
            else
            {
                GameObject coinGO = new GameObject();
                coinGO.transform.SetParent(goIcon.transform, false);
                Image coinImg = coinGO.AddComponent<Image>();
                coinImg.sprite = WinManager.instance.getSprite("coin", "nullImg");
                coinImg.rectTransform.sizeDelta = new Vector2(120f, 125f);
            }
                
            // Amounts of 1 get no label. The label is parented to the wheel itself, 28% of
            // circleSize (about 176 units) from the centre along the sector's centre angle
            // (3.1415/180 turns degrees into radians), and is turned by 180 - (a - 90) so it
            // follows the sector round.
            if (ws.item_number > 1 )
            {   
                GameObject countGO = new GameObject();
                countGO.name = "count_" + i;
                countGO.transform.SetParent(circle.gameObject.transform, false);
                Text countTxt = countGO.AddComponent<Text>();
                countTxt.text = ws.item_number.ToString();
                countTxt.fontSize = 58;
                countTxt.alignment = TextAnchor.MiddleCenter;
                countTxt.font = countFont;
                countTxt.color = new Color(1, 1, 1);
                countTxt.rectTransform.sizeDelta = new Vector2(100, 100);
                countTxt.rectTransform.anchoredPosition = new Vector2(circleSize * 0.28f * Mathf.Cos(a * 3.1415f / 180), -circleSize * 0.28f * Mathf.Sin(a * 3.1415f / 180));
                countTxt.rectTransform.Rotate(0f, 0f, 180 - (a - 90));
            }

            // The dark translucent circle is added to goIcon, so it draws behind the item image
            // that is goIcon's child, and sits 37% of the sector sprite's width from the centre.
            Image icon = goIcon.AddComponent<Image>();
            icon.sprite = WinManager.instance.getSprite("circle", "nullImg");
            icon.rectTransform.sizeDelta = new Vector2(135, 135);
            icon.color = new Color(0, 0, 0, 0.3f);
            icon.rectTransform.anchoredPosition = new Vector2(im.sprite.rect.width * 0.37f * Mathf.Cos(a * 3.1415f / 180), -im.sprite.rect.width * 0.37f * Mathf.Sin(a * 3.1415f / 180));
            icon.rectTransform.Rotate(0f, 0f, 180 - (a - 90));
            icon.transform.localScale= new Vector3(0.7f, 0.7f, 0.7f);
            // Yields once per sector so building the wheel is spread over several frames.
            yield return null;
        }

        for (int i = wheelSectors.Count - 1; i >= 0; i--)
        {
            float a = sectorStep * (i + 0.5f) - 90;

            GameObject pointGO = new GameObject();
            pointGO.name = "point_" + i;
            pointGO.transform.SetParent(circle.gameObject.transform, false);
            Image pointImg = pointGO.AddComponent<Image>();
            pointImg.sprite = WinManager.instance.getSprite("wheelSectorPoint", "nullImg");
            pointImg.rectTransform.sizeDelta = new Vector2(pointImg.sprite.rect.width / 2f, pointImg.sprite.rect.height / 2f);
            // Rim points sit at radius circleSize/2 = 315, offset 15° (π/12 rad) from each sector
            // centre; on the 12-sector wheel fillWheel builds, that is half a step, which puts
            // each point on a boundary between sectors.
            pointImg.rectTransform.anchoredPosition = new Vector2(circleSize * 0.5f * Mathf.Cos(a * 3.1415f / 180 + 3.1415f / 12f), -circleSize * 0.5f * Mathf.Sin(a * 3.1415f / 180 + 3.1415f / 12f));

            yield return null;
        } 

        isFullScreen = false;
    }

    public override void Update()
    {
        base.Update();

        if (isRotation)
        {
            // np is the fraction of the spin still left, falling from 1 to 0. Speed is np^0.95,
            // clamped to at least 0.02, times 1700°/s, so the wheel starts near 1700°/s and slows
            // to no less than 34°/s before it stops.
            float np = (rotationAngle / maxRotationAngle);
            float angleForOffset = Mathf.Clamp(Mathf.Pow(np, 0.95f) , 0.02f, 1) * 1700 * Time.deltaTime;
            rotationAngle -= angleForOffset;
            // On the last frame the overshoot (rotationAngle is now negative) is taken off the
            // step, so the total turn equals maxRotationAngle exactly; stopRotation runs before
            // this final Rotate.
            if (rotationAngle < 0)
            {
                angleForOffset += rotationAngle;
                stopRotation();
            }
            circle.rectTransform.Rotate(0f, 0f, angleForOffset);
            // s is how far the wheel is past the last sector boundary; eulerAngles.z lies in
            // 0..360, so s is never negative. Within 8° of a boundary the locker tilts by -(8 -
            // s)·6: s = 0 gives -48°, s = 7 gives -6°.
            float curAngle = circle.rectTransform.eulerAngles.z;
            float s = curAngle % sectorStep;

            if (Mathf.Abs(s) < 8f)
            {
                locker.rectTransform.eulerAngles = new Vector3(0f, 0f, -Mathf.Abs(8.0f - s) * 6);
            }
        }

        // While no spins remain, the label counts down to nextWheelSpins every frame.
        if (Saves.instance.getCountWheelSpins() == 0)
        {
            double sec = (nextWheelSpins - DateTime.UtcNow).TotalSeconds;
            updateTimerLabel.text = Utils.secondsToHMS(sec);
        }
    }

    /// <summary>
    /// Locks both buttons for the spin, picks the prize, sets the turn angle and spends one spin in
    /// Saves.
    /// </summary>
    private void startRotation()
    {
        isRotation = true;

        playBtn.interactable = false;
        closeBtn.interactable = false;

        playBtnBackImg.color = new Color(0.5f, 0.5f, 0.5f, 1);

        // Walks the sectors from last to first, adding up item_chance, and takes the first whose
        // running total reaches rnd. With chances 50, 30, 20 for sectors 2, 1, 0 and rnd = 65,
        // sector 2 ends at 50 and sector 1 at 80, so sector 1 wins.
        float rnd = Utils.RandomValue(0, 100);
        float sum = 0;
        int prizeSectorIdPrev = prizeSectorId;
        for (int i = wheelSectors.Count - 1; i >= 0; i--)
        {
            WheelSector ws = wheelSectors[i];
            if (rnd <= sum + ws.item_chance)
            {
                prizeSectorItem = ws;
                prizeSectorId = i;
                break;
            }
            sum += ws.item_chance;
        }

        // The turn is a number of full turns from Utils.RandomValue(3, 6), plus the gap between
        // the new and previous sector centres, plus a jitter of Utils.RandomValue(0, 0.6·step) -
        // 0.3·step; with a 30° step that is up to 18 minus 9, keeping the stop near the prize
        // sector's centre.
        rotationAngle = Utils.RandomValue(3, 6) * 360 + (prizeSectorId + 0.5f) * sectorStep - (prizeSectorIdPrev + 0.5f) * sectorStep + Utils.RandomValue(0, (int)(sectorStep * 0.6f)) - sectorStep * 0.3f;
        maxRotationAngle = rotationAngle;

        Saves.instance.setCountWheelSpins(Saves.instance.getCountWheelSpins() - 1);
        startCount.text = Saves.instance.getCountWheelSpins().ToString();

        if (Saves.instance.getCountWheelSpins() == 0)
        {
            updateTimerLabel.gameObject.SetActive(true);
            playBtnImg.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called from Update on the last frame of a spin: restores the buttons and the play button's
    /// active colour, then awards prizeSectorItem.
    /// </summary>
    private void stopRotation()
    {
        isRotation = false;
        Debug.Log("WheelWin::stopRotation 1");
        playBtn.interactable = true;
        closeBtn.interactable = true;

        playBtnBackImg.color = new Color(0.96862745098039215686274509803922f, 0.8784313725490196078431372549020f, 0.25098039215686274509803921568627f, 1);

        Debug.Log("WheelWin::stopRotation 2");
        VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(prizeSectorItem.item_id);
        // Coins are not added here; GetCoins receives the config item's item_number. Other items
        // are added to Saves with the sector's item_number before the getItem popup is pushed.
        if (vsi.item_type.Equals("coin"))
        {
            WinManager.instance.PushWin("Prefabs/Popups/GetCoins", eTranslation.TranslationBottom, 0f, true, false).GetComponent<GetCoins>().setCoinsCount(vsi.item_number);
        }
        else
        {
            Saves.instance.addVirtualShopItem(ConfigManager.instance.getVirtualItemForId(prizeSectorItem.item_id), prizeSectorItem.item_number);
            WinManager.instance.PushWin("Prefabs/Popups/getItem", eTranslation.TranslationBottom, 0f, true, false).GetComponent<GetItem>().setItemId(prizeSectorItem.item_id);
        }

        if (vsi.item_type.Equals("ship"))
        {
            Analitycs.senEvent("monster_wheel_recived", "item_id", vsi.item_id);
        }
        else if (vsi.item_type.Equals("bomb"))
        {
            Analitycs.senEvent("bomb_wheel_recived", "item_id", vsi.item_id);
        }

        // prizeSectorId is kept so the next spin is measured from where this one stopped.
        prizeSectorItem = null;
        rotationAngle = 0;

        // The buttons were re-enabled above; the play button is disabled again when that was the
        // last spin.
        if (Saves.instance.getCountWheelSpins() <= 0)
        {
            playBtn.interactable = false;
            playBtnBackImg.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
    }

    /// <summary>
    /// Does nothing without spins. When the count equals wheelMaxSpinCount the spin is free;
    /// otherwise it starts only after a rewarded video.
    /// </summary>
    public void play()
    {
        SoundManager.instanse.clickSound();

        if (Saves.instance.getCountWheelSpins() <= 0)
            return;

        if (Saves.instance.getCountWheelSpins() == ConfigManager.wheelMaxSpinCount())
        {
            startRotation();
            return;
        }

        Analitycs.senEvent("Wheel_video_tap", string.Empty, string.Empty);
        // The callback hides the loader and starts the spin on Finished or ShowedVideo; any other
        // status except Skipped shows the no-ads popup. When ShowVideo returns false the loader is
        // shown, and the callback hides it.
        bool isAdsHaveVideo = AdsManager.ShowVideo((AdsStatus s) =>
        {
            WinManager.hideLoader();
            if ((s == AdsStatus.Finished) || (s == AdsStatus.ShowedVideo))
            {
                startRotation();
                Analitycs.senEvent("wheel_video_finished", string.Empty, string.Empty);
            }
            else if (s != AdsStatus.Skipped)
            {
                TextPopUp.CreateTextPopup(this, Localization.localize("str_noads_text"), Localization.localize("str_noads_header"));
            }
        });
        if (!isAdsHaveVideo)
            WinManager.showLoader();
    }

    /// <summary>
    /// Each candidate's weight is 100 / item_price · c, so cheaper items are drawn more often. With
    /// c = 1 and prices 10 and 50 the weights are 10 and 2, maxOdds is 12, and the cheaper item is
    /// drawn about 10 times in 12.
    /// </summary>
    public static void fillWheel()
    {
        Dictionary<string, VirtualShopItem> items = ConfigManager.instance.getVirtualItemsForLevlLess(Saves.instance.getLevel() + ConfigManager.getWheelDeltaLevelCoeff(), ConfigManager.getWheelItemLevelCoeff());

        float c = ConfigManager.getWheelItemPosibilityCoeff();

        float maxOdds = 0;
        foreach (var item in items)
        {
            maxOdds += 100f / item.Value.item_price * c;
        }

        List<WheelSector> sectors = new List<WheelSector>();

        int maxPrice = 0;
        for (int i = 0; i < 12; i++)
        {
            WheelSector wsItem = new WheelSector();
            // rnd is drawn in steps of 0.001 across 0..maxOdds; the loop takes the first item
            // whose running weight exceeds it, in the dictionary's enumeration order.
            float rnd = Utils.RandomValue(0, (int)(maxOdds * 1000)) / 1000f;
            float sum = 0;
            VirtualShopItem itemSelect = null;
            foreach (var item in items)
            {
                itemSelect = item.Value;
                sum += 100f / item.Value.item_price * c;
                if (sum > rnd)
                {
                    break;
                }
            }

            // Only coin sectors copy item_number from the config item.
            if (itemSelect.item_type.Equals("coin"))
                wsItem.item_number = itemSelect.item_number;

            wsItem.item_id = itemSelect.item_id;
            maxPrice += itemSelect.item_price;
            sectors.Add(wsItem);
        }

        // maxCount is the sum of maxPrice / price_i, so the chance below works out to 100 ·
        // (1/price_i) / Σ(1/price_j): the chances total 100, matching the 0..100 draw in
        // startRotation, and are inversely proportional to price. With 6 sectors priced 10 and 6
        // priced 30, each cheap sector gets 12.5 and each dear one about 4.17.
        float maxCount = 0;
        for (int i = 0; i < 12; i++)
        {
            maxCount += (float)maxPrice / ConfigManager.instance.getVirtualItemForId(sectors[i].item_id).item_price;
        }

        float percent = 0;
        for (int i = 0; i < 12; i++)
        {
            sectors[i].item_chance = maxPrice * 100 / (ConfigManager.instance.getVirtualItemForId(sectors[i].item_id).item_price * maxCount);
            percent += sectors[i].item_chance;
        }

        Saves.instance.setWheelSectors(sectors);
    }

}
