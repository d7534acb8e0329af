/*
 * Shows an opponent found by the pvp search: name, avatar, rating position, last online date,
 * coins to gain, and a preview of their defence layout on a random battle background. setEnemy
 * fills everything and fixes the attack price. Attacking spends that price, closes the window and
 * creates the challenge, while next closes it and starts another random search.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayerFinded : Window {

    public Text enemyFinded = null;
    public Text enemyName = null;
    public Image enemyAvatar = null;
    public Text placeInRaiting = null;
    public Text lastUpTime = null;
    public Text placeInRaitingValue = null;
    public Text lastUpTimeValue = null;
    public Text canGetCoins = null;
    public Text canGetCoinsValue = null;
    public Text attackBtnLabel = null;
    public Text nextBtnLabel = null;
    public RectTransform fieldRt = null;
    public Image battleBackImg = null;
    public Button attackBtn = null;
    public Button nextBtn = null;

    private UserInfo ui = null;

    private int attackCost = 0;

    private string battleBackImgName = null;

    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());
        enemyFinded.text = Localization.localize("str_match_playerFinded");
        placeInRaiting.text = Localization.localize("str_match_place_in_raiting");
        lastUpTime.text = Localization.localize("str_lastOnline");
        canGetCoins.text = Localization.localize("str_match_can_get_coins");
        nextBtnLabel.text = Localization.localize("str_next");
    }

    public override IEnumerator active()
    {
        yield return StartCoroutine(base.active());
        // Moves the tutorial on from step 22, reached by placing an item on the battlefield, to
        // step 23.
        if (Saves.instance.getTutorialState() == 22)
        {
            Tutorial.ShowTutorialState(23, null);
        }
        yield return null;
    }

    public void setEnemy(UserInfo _ui, bool hideNext = false)
    {
        ui = _ui;
        // With hideNext, the next button is hidden and the attack button is centered horizontally.
        if (hideNext)
        {
            attackBtn.image.rectTransform.anchoredPosition = new Vector2(0f, attackBtn.image.rectTransform.anchoredPosition.y);
            nextBtn.gameObject.SetActive(false);
        }
        enemyName.text = ui.userName;
        enemyAvatar.sprite = WinManager.instance.getSprite(ui.avatarName, "nullImg");
        // Shows the enemy's position and its difference to the player's own rating, for example
        // 120(+30) when getRaiting returns 150.
        placeInRaitingValue.text = ui.raitePos.ToString() + "(+" + (Saves.instance.getRaiting() - ui.raitePos).ToString() + ")";
        lastUpTimeValue.text = ui.lastUpTime.ToShortDateString();
        for (int i = 0; i < ui.pvpShipsDisposal.Count; i++)
        {
            ShipMapData smd = new ShipMapData();
            smd.id = ui.pvpShipsDisposal[i].id;
            smd.x = ui.pvpShipsDisposal[i].x;
            // Mirrors y around 50, so a saved 30 is drawn at 70.
            smd.y = 100 - ui.pvpShipsDisposal[i].y;
            smd.HP = ui.pvpShipsDisposal[i].HP;
            smd.shieldHP = ui.pvpShipsDisposal[i].shieldHP;
            addItem(smd);
        }
        canGetCoinsValue.text = PVPController.canGetCoins(ui.pvpShipsDisposal).ToString();
        attackCost = PVPController.challengeCost(ui.pvpShipsDisposal);
        attackBtnLabel.text = Localization.localize("str_send_request") + " " + attackCost;
        // The chosen background name is kept so attackBtnClicked can pass the same one to the
        // challenge.
        battleBackImgName = PVPController.getRandomBackgroundImgName();
        battleBackImg.sprite = WinManager.instance.getSprite(battleBackImgName,"nullImg");
    }

    private void addItem(ShipMapData smd)
    {
        // Anything not of ship type is drawn as an obstacle.
        VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(smd.id);
        if (vsi.type == VirtualShopItemType.VirtualShopItemTypeShip)
        {
            addShip(smd);
        }
        else
        {
            addObstacle(smd);
        }
    }

    private void addObstacle(ShipMapData smd)
    {
        GameObject obj = new GameObject();
        obj.transform.SetParent(fieldRt.gameObject.transform, false);
        // Sibling index 1 puts the obstacle near the start of the field's children, so UI elements
        // later in the order draw over it.
        obj.transform.SetSiblingIndex(1);
        Obstacle obstacle = obj.AddComponent<Obstacle>();
        Vector2 fieldSize = new Vector2(fieldRt.rect.width, fieldRt.rect.height);
        obstacle.init(fieldSize, smd.id, GameManager.coordToFieldPos(smd.pos, fieldSize));
    }

    private void addShip(ShipMapData smd)
    {
        GameObject obj = new GameObject();
        obj.transform.SetParent(fieldRt.gameObject.transform, false);
        Ship ship = obj.AddComponent<Ship>();
        Vector2 fieldSize = new Vector2(fieldRt.rect.width, fieldRt.rect.height);
        ship.init(fieldSize, smd.id, GameManager.coordToFieldPos(smd.pos, fieldSize));
        ship.getUI().setItMask();
        // A zero or negative HP leaves the ship with whatever values init set.
        if (smd.HP > 0)
        {
            ship.setHPandShield(smd.HP, smd.shieldHP);
        }
    }

    public void attackBtnClicked()
    {
        SoundManager.instanse.clickSound();
        // Coins are checked and spent before the challenge is created; with too few coins, only
        // the popup opens and nothing is spent.
        if (Saves.instance.getCoins() < attackCost)
        {
            WinManager.instance.PushWin("Prefabs/Popups/NotEnoughCons", eTranslation.TranslationBottom);
            return;
        }
        Saves.instance.addCoins(-attackCost);
        backClicked();
        PVPController.instance.CreateChallenge(ui, battleBackImgName);
    }

    public void nextBtnClicked()
    {
        backClicked();
        PVPController.RandomClicked();
    }
}
