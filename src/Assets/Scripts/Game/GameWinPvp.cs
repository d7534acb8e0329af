/*
 * Runs a PvP battle window in one of two modes chosen by GameManager.instance.isPvpReplay: a live
 * turn, where the player drops bombs on the top field, or a replay, where the opponent's recorded
 * shots are played onto the player's own ships in the bottom field. initializeGameParam loads the
 * BattleInfo and builds the per-step progress icons, and setWinState rebuilds the ships from the
 * recorded battle state. In replay, Update plays one recorded step at a time through the shared
 * preCreatedBomb. stepEnded applies damage, records a live turn through PVPController, clears
 * ships with 0 HP and rebuilds the state again before showing results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameWinPvp : GameWin
{
	/// <summary>
	/// Battle loaded by GameManager.instance.challengeId; it holds the recorded steps, the ship
	/// layouts and the per-bomb usage counts.
	/// </summary>
	private BattleInfo challenge;
	/// <summary>
	/// The player's own ships and obstacles, which are built only in replay mode; the inherited
	/// items list holds the opponent's field.
	/// </summary>
	protected List<Item> selfItems = new List<Item> ();

	public Filler progressFiller;
	public Image progressStar1;
	public Image progressStar2;
	public Image progressStar3;

	/// <summary>
	/// Index of the last replayed recorded step, so -1 means no enemy step has been shown yet.
	/// </summary>
	private int enemyStepNumber = -1;
	/// <summary>
	/// Countdown in seconds until the next replayed shot. It starts at 1 s, and each shot resets it
	/// to 2 s.
	/// </summary>
	private float enemyAnimFierInterval = 1f;

	public override System.Collections.IEnumerator active ()
	{
		yield return StartCoroutine (base.active ());
		setWinState();
		yield return null;
	}

	public override void initializeGameParam ()
	{
		stepLabel.text = Localization.localize ("str_challenges_turn");
		touchToReplaceLabel.text = Localization.localize ("str_touch_bomb_to_replace");


		progressFiller.Offset = 0f;

		readyBtn.setActive (false);
		topGameFieldRaycaster = topGameField.GetComponent<GraphicRaycaster> ();
		bottomGameFieldRaycaster = bottomGameField.GetComponent<GraphicRaycaster> ();
		challenge = PVPController.instance.getChallengeById (GameManager.instance.challengeId);

		float width = oneStateIconPref.rectTransform.rect.width * 0.7f;
		// The strip is 0.7 of an icon's width per step. Each icon is centred at (i - n/2 - 0.5) *
		// width, so for n = 4 the icons sit at -1.5, -0.5, 0.5 and 1.5 widths and the row is
		// centred.
		stateBack.rectTransform.sizeDelta = new Vector2 (width * challenge.getStepsCount (), stateBack.rectTransform.rect.height);
		stateProgress.Add (1, new Dictionary<int, Gradient> ());
		for (int i = 1; i <= challenge.getStepsCount (); ++i) {
			GameObject stateIconProg = UnityEngine.Object.Instantiate (oneStateIconPref.gameObject);
			stateIconProg.transform.SetParent (stateBack.transform, false);
			Image stateImage = stateIconProg.GetComponent<Image> ();
			stateImage.rectTransform.anchoredPosition = new Vector2 ((i - challenge.getStepsCount () / 2f - 0.5f) * width, 0f);
			stateProgress [1].Add (i, stateIconProg.GetComponent<Gradient> ());
			setState (1, i, false);
		}

		addBombBtnsFromSave();

		readyLabel.text = Localization.localize ("str_start");
		battleBackImg.sprite = WinManager.instance.getSprite (challenge.battleBackImgName, "nullImg");

		setWinState();

		// The reusable bomb starts parked off-field at x = -500. stepEnded returns bombs to the
		// same spot.
		preCreatedBomb = addBomb (string.Empty, new Vector2 (-500f, 0f), true);
	}

	protected override System.Collections.Generic.Dictionary<string, VirtualShopItem> getAvalibleBombs()
	{
		// Copies the saved bomb dictionary, then removes the bombs already used in this battle.
		// For example, 3 owned and 2 used leaves 1 available, while 2 owned and 2 used drops the
		// key.
		Dictionary<string, VirtualShopItem> avalibleBombs = new Dictionary<string, VirtualShopItem>(Saves.instance.getVirtualShopItemsForType ("bomb"));
		// Keys are copied first because entries are removed while looping.
		List<string> avalibleKeys = new List<string> (avalibleBombs.Keys);
		foreach (string key in avalibleKeys) {
			if (challenge.usedBombs.ContainsKey(key)){
				avalibleBombs[key].item_number -= challenge.usedBombs[key];
				if (avalibleBombs[key].item_number <= 0){
					avalibleBombs.Remove(key);
				}
			}
		}
		return avalibleBombs;
	}

	public override void Update ()
	{
		if (windowFSM == null)
			return;

		base.Update ();
		if (windowFSM.GetState () == eWinState.WinStateWork) {
			// Replay only: counts the delay down each frame. When it expires, the next recorded
			// step is loaded, and this stops after the last step.
			if (GameManager.instance.isPvpReplay && challenge != null)
				if (enemyStepNumber < (challenge.steps.Count - 1)) {
					if (enemyAnimFierInterval <= 0) {
						enemyStepNumber++;
						List<BombStepInfo> bombList = challenge.steps[enemyStepNumber].bombsInfos;
						// Only the first bomb of each recorded step is replayed.
						BombStepInfo info = bombList[0];
						Vector2 field_bg_size = new Vector2 (topGameField.rect.width, topGameField.rect.height);
						Vector2 bombFieldPos = GameManager.coordToFieldPos (new Vector2 (info.x, info.y), field_bg_size);
						preCreatedBomb.dh.transform.SetParent (bottomGameField.transform);
						preCreatedBomb.sumDamage = info.damage;
						preCreatedBomb.setItemTypeId (info.bombType);
						preCreatedBomb.dh.setTypeAndSize (info.bombType, preCreatedBomb.size);
						preCreatedBomb.getUI().showAnimation();
						// The recorded coordinate is converted against the top field's size and
						// made positive with Abs(height + y). The bomb then flies from there to
						// the point mirrored in y, over a distance S of twice that height.
						preCreatedBomb.dh.positionOnField = new Vector2 (bombFieldPos.x, Mathf.Abs (field_bg_size.y + bombFieldPos.y));
						preCreatedBomb.dh.isOn = false;
						preCreatedBomb.hideInfo ();
						bombSetetAtStep.Add (preCreatedBomb);
						
						preCreatedBomb.enablePhysic(false);
						preCreatedBomb.dh.enablePhysic(false);
						preCreatedBomb.startField = topGameField;
						preCreatedBomb.endField = bottomGameField;
						preCreatedBomb.startPosition = preCreatedBomb.dh.positionOnField;
						preCreatedBomb.endPosition = new Vector2 (preCreatedBomb.startPosition.x, - preCreatedBomb.startPosition.y);
						preCreatedBomb.S = - preCreatedBomb.dh.positionOnField.y * 2;

						// Moving the bomb to the last sibling draws it above the ships.
						preCreatedBomb.gameObject.transform.SetSiblingIndex (preCreatedBomb.gameObject.transform.parent.childCount);
						lockBombs(true);
						enemyAnimFierInterval = 2f;
						stepAnimationTime = 0f;
						// The window pauses now, and startAnim moves it to the step animation 0.5
						// s later.
						Invoke("startAnim", 0.5f);
						windowFSM.Advance (eWinState.WinStatePause);
					} else {
						enemyAnimFierInterval -= Time.deltaTime;
					}
				}
		}
	}

	private void startAnim(){
		windowFSM.Advance (eWinState.WinStateStepAnimation);
	}

	protected override void settetBombsProcess (RectTransform startField, RectTransform endField, List<Item> _ships)
	{
		// In replay, placement comes from the recorded steps, so the base placement logic is
		// skipped.
		if (!GameManager.instance.isPvpReplay)
			base.settetBombsProcess (startField, endField, _ships);
	}

	/// <summary>
	/// Colours the first stepsCount step icons with the done gradient and the rest with the flat
	/// undone colour. For example, 2 of 5 steps fills icons 1 and 2. damagePercent is 0–100 and
	/// becomes a 0–1 fill.
	/// </summary>
	private void updateStatus(int stepsCount, float damagePercent, bool endIsWin = true){
		for (int i = 1; i <= challenge.getStepsCount (); i++) {
			if (stepsCount >= i){
				stateProgress[1][i].StartColor = (UnityEngine.Color32)new Color (161f / 255f, 207f / 255f, 34f / 255f);
				stateProgress[1][i].EndColor = (UnityEngine.Color32)new Color (68f / 255f, 162f / 255f, 43f / 255f);
			}
			else{
				stateProgress[1][i].StartColor = (UnityEngine.Color32)new Color (78f / 255f, 142f / 255f, 154f / 255f);
				stateProgress[1][i].EndColor = (UnityEngine.Color32)new Color (78f / 255f, 142f / 255f, 154f / 255f);
			}
			stateProgress[1][i].ApplyProperties();
		}

		float oldPercent = progressFiller.Offset;
		progressFiller.Offset = damagePercent / 100;
		// The victory or defeat text appears only on the update that carries the fill past half
		// from below, so it shows once.
		if (progressFiller.Offset > 0.5 && oldPercent < 0.5f){
			if (endIsWin){
				TextElem.CreateTextElem(bottomGameField.gameObject, Localization.localize("str_victory"), TextElemApearType.MoveUp)
					.setColor(new Color(1f, 1f, 0f))
						.setFontSize(72)
							.setBorderColor(new Color(1f, 0f, 0f), 2)
								.setAnimTime(1.5f);
			}
			else{
				TextElem.CreateTextElem(bottomGameField.gameObject, Localization.localize("str_defeat"), TextElemApearType.MoveUp)
					.setColor(new Color(1f, 1f, 0f))
						.setFontSize(56)
							.setBorderColor(new Color(1f, 0f, 0f), 2)
								.setAnimTime(1.5f);
			}
		}
		// Stars are only switched on and never hidden here.
		if (challenge.starCount >= 1){
			progressStar1.gameObject.SetActive(true);
		}
		if (challenge.starCount >= 2){
			progressStar2.gameObject.SetActive(true);
		}
		if (challenge.starCount == 3){
			progressStar3.gameObject.SetActive(true);
		}
	}

	protected virtual void setWinState(){
		// Live mode: destroys and rebuilds the opponent ships from the last recorded step, or from
		// shipsPlayer2 if there is none. y is flipped as 100 - y because the stored coordinates
		// use a 0–100 scale.
		if (!GameManager.instance.isPvpReplay) {
			foreach (Item item in items) {
				Destroy (item.gameObject);
			}
			items.Clear ();

			GameStep step = challenge.lastStep ();
			List<ShipMapData> dataList = null;
			if (step != null) {
				dataList = step.shipsOnEndStep;
			} else {
				dataList = challenge.shipsPlayer2;
			}
			
			for (int i = 0; i < dataList.Count; i++) {
				ShipMapData data = new ShipMapData ();
				data.id = dataList[i].id;
				data.x = dataList[i].x;
				data.y = 100 - dataList[i].y;
				data.HP = dataList[i].HP;
				data.shieldHP = dataList[i].shieldHP;
				addItem (data);
			}
			
			// Bombs stay usable only when the player is first player and the battle is current.
			lockBombs (!challenge.isFirstPlayer || !challenge.isCurrent);
		} else {
			// Replay mode: rebuilds the player's own ships from the initial layout before any
			// step, or from the end state of the step just shown.
			foreach (Item item in selfItems) {
				Destroy (item.gameObject);
			}
			selfItems.Clear ();
			if (GameManager.instance.isPvpReplay)
				if (enemyStepNumber <= (challenge.steps.Count - 1)) {
					foreach (Item item in items) {
						Destroy (item.gameObject);
				}
			items.Clear ();
			List<ShipMapData> dataList = null;
			if (enemyStepNumber < 0) {
				dataList = challenge.shipsPlayer2;
			} else {
				dataList = challenge.steps [enemyStepNumber].shipsOnEndStep;
			}
			for (int i = 0; i < dataList.Count; i++) {
				addSelfItem (dataList [i], false);
								}
							}
			lockBombs (true);
		}

		if (GameManager.instance.isPvpReplay) {
			int sumDamage = 0;
			// Sums the damage of steps 0..enemyStepNumber as a whole-number percent of sumHP. For
			// example, 150 damage against 400 HP gives 37.
			for (int i = 0; i < enemyStepNumber + 1; i++) {
			    sumDamage += challenge.steps[i].sumDamage;			
			}
			int sumDamagePrecents = (int)(sumDamage * 100.0f / challenge.sumHP);
			updateStatus(enemyStepNumber+1, sumDamagePrecents, false);
		} else {
			updateStatus(challenge.steps.Count, challenge.sumDamagePercent);
		}
	}

	public void addSelfItem(ShipMapData smd, bool draged = true)
	{
		VirtualShopItem itemInfo = ConfigManager.instance.getVirtualItemForId (smd.id);
		// Ships with 0 HP are not recreated, but obstacles are.
		if (smd.HP == 0 && itemInfo.type == VirtualShopItemType.VirtualShopItemTypeShip)
			return;
		
		Item item = null;
		if (itemInfo.type == VirtualShopItemType.VirtualShopItemTypeShip) {
			item = addSelfShip (smd, draged);
		} else {
			item = addSelfObstacle (smd, draged);
		}
		GameObject dragElem = null;
		// A dragged item is wrapped in a drag element under the field's parent. Otherwise it is
		// placed straight into the bottom field. Obstacles go to sibling index 1, so later
		// siblings draw over them.
		if (draged) {
			dragElem = UnityEngine.Object.Instantiate (dragElemPrefab);
			dragElem.transform.SetParent (bottomGameField.gameObject.transform.parent, false);
			item.transform.SetParent (dragElem.transform, false);
			if (itemInfo.type != VirtualShopItemType.VirtualShopItemTypeShip){
				dragElem.transform.SetSiblingIndex (1);
			}
		} else {
			item.transform.SetParent (bottomGameField.gameObject.transform, false);
			if (itemInfo.type != VirtualShopItemType.VirtualShopItemTypeShip){
				item.transform.SetSiblingIndex (1);
			}
		}
		if (dragElem != null) {
			Vector2 field_bg_size = new Vector2 (bottomGameField.rect.width, bottomGameField.rect.height);
			DragHandeler draghandler = dragElem.GetComponent<DragHandeler> ();
			item.getUI ().dragHanadler = draghandler;
			draghandler.setOnField (true);
			draghandler.item = item;
			draghandler.init ();								
			draghandler.setTypeAndSize (smd.id, item.size);
			draghandler.positionOnField = GameManager.coordToFieldPos (smd.pos, field_bg_size);
			draghandler.isOn = draged;
		}
	}

	/// <summary>
	/// Builds an obstacle at the converted field position and registers it in selfItems. For
	/// dragged items it is offset by half its size inside the drag element.
	/// </summary>
	public Item addSelfObstacle(ShipMapData smd, bool draged = true)
	{
		Vector2 field_bg_size = new Vector2 (bottomGameField.rect.width, bottomGameField.rect.height);
		GameObject item_obj = new GameObject ();
		item_obj.name = "obstacle";
		Obstacle item = item_obj.AddComponent<Obstacle> ();
		item.init (field_bg_size, smd.id, GameManager.coordToFieldPos (smd.pos, field_bg_size));
		selfItems.Add (item);
		if (draged) {
			item.rt.anchoredPosition = new Vector2 (item.size.x / 2, - item.size.y / 2);
		}
		return item;
	}
	
	public Item addSelfShip(ShipMapData smd, bool draged = true)
	{
		Vector2 field_bg_size = new Vector2 (bottomGameField.rect.width, bottomGameField.rect.height);
		GameObject item_obj = new GameObject ();
		item_obj.name = "ship";
		Ship item = item_obj.AddComponent<Ship> ();
		item.init (field_bg_size, smd.id, GameManager.coordToFieldPos (smd.pos, field_bg_size));
		item.getUI ().showAnimation ();
		// HP and shield are set only for positive HP, so a 0 value keeps whatever Ship.init gives.
		if (smd.HP > 0) {
			item.setHPandShield (smd.HP, smd.shieldHP);
		}
		selfItems.Add (item);
		if (draged) {
			item.rt.anchoredPosition = new Vector2 (item.size.x / 2, - item.size.y / 2);
		}
		return item;
	}

	/// <summary>
	/// Records the finished live turn. It stores each bomb's landing point in field coordinates
	/// with its truncated damage and marks that bomb type as used. It also stores every opponent
	/// item with y flipped back and reports ships at 0 HP as destroyed.
	/// </summary>
	private void createGameStep(){
		GameStep step = new GameStep ();
		foreach (Bomb bomb in bombSetetAtStep) {
			Vector2 pos = GameManager.fieldPosToCoord(bomb.endPosition, new Vector2(topGameField.rect.width, topGameField.rect.height));
			BombStepInfo bi = new BombStepInfo((int)pos.x, (int)pos.y, bomb.info.item_id, (int)bomb.sumDamage);
			step.addBombStepInfo(bi);
			challenge.bombShuted(bomb.info.item_id);
		}
		for (int i = 0; i < items.Count; i++) {
			VirtualShopItem vsi = items[i].info;
			ShipMapData data = new ShipMapData();
			data.id = vsi.item_id;
			Vector2 pos = GameManager.fieldPosToCoord(items[i].positionOnFieldReal, new Vector2(topGameField.rect.width, topGameField.rect.height));
			data.x = (int) pos.x;
			data.y = 100 - (int) pos.y;
			if (items[i].type == VirtualShopItemType.VirtualShopItemTypeShip){
				Ship sh = (Ship)items[i];
				data.HP = sh.hp;
				data.shieldHP = sh.shieldHP;
				if (sh.hp == 0){
					challenge.shipDestroed(sh.info.item_id);
				}
			}
			step.shipsOnEndStep.Add(data);
		}

		// The last argument is true when no bombs are left to place or to pick.
		PVPController.instance.step (challenge.id, step, avalibleItems.Count == 0 && itemBtns.Count == 0);
	}

	protected override void stepEnded ()
	{
		if (!GameManager.instance.isPvpReplay) {
			// The step is recorded before destroyed ships are removed below, so their 0 HP is
			// captured.
			computeBombsDamage (bottomGameField, topGameField, items);
			createGameStep ();
		} else {
			computeBombsDamage(bottomGameField, topGameField, selfItems);
		}

		foreach (Item item in items) {
			if (item.type == VirtualShopItemType.VirtualShopItemTypeShip){
				((Ship)item).visualiseDamage();
			}
		}

		foreach (Item item in selfItems) {
			if (item.type == VirtualShopItemType.VirtualShopItemTypeShip){
				((Ship)item).visualiseDamage();
			}
		}

		// Spent bombs explode and return off-field to x = -500 under the start field's parent for
		// reuse.
		foreach (Bomb bomb in bombSetetAtStep) {
			bomb.showExplosion();
			bomb.enablePhysic(true);
			bomb.dh.enablePhysic(true);
			bomb.dh.transform.SetParent(bomb.startField.transform.parent);
			bomb.dh.positionOnField = new Vector2(-500f, 0f);
			bomb.getUI().hideAnimation();
		}

		shakeTime = 1f;
		bombSetetAtStep.Clear ();

		// i is stepped back after RemoveAt so the item that shifts into slot i is not skipped.
		for (int i = 0; i < items.Count; i++) {
			if (items[i].type == VirtualShopItemType.VirtualShopItemTypeShip &&
			    ((Ship)items[i]).hp == 0){
				Destroy(items[i].gameObject);
				items.RemoveAt(i);
				i--;
			}
		}

		setWinState();

		if (GameManager.instance.isPvpReplay){
			// After the last recorded step, the window closes and the attack result opens 2 s
			// later.
			if (enemyStepNumber >= challenge.steps.Count - 1){
				Invoke("backClicked", 2f);
				Invoke("showAttackResult", 2f);
			}
		}
		else{
			// Once the battle is no longer current, bombs lock and the result is shown after 1.2
			// s.
			if (!challenge.isCurrent){
				lockBombs(true);
				Invoke("showResult", 1.2f);
			}
			if (challenge.isFirstPlayer && shipCount () == 0){
				lockBombs(true);
			}
		}
	}

	

	public override void dragEvent (DragHandeler dh)
	{
	}

	public void showSelfAttackResultShipsDestroed()
	{
		GameObject result = WinManager.instance.PushWin ("Prefabs/pvp/pvpAttackResult",
		                       eTranslation.TranslationBottom);
		result.GetComponent<PvpAttackResult> ().setShipsDestroed();
	}

	public void showSelfAttackResultBombEnds()
	{
		GameObject result = WinManager.instance.PushWin ("Prefabs/pvp/pvpAttackResult",
		                                                 eTranslation.TranslationBottom);
		result.GetComponent<PvpAttackResult> ().setBombEnds();
	}

	public void showAttackResult()
	{
		GameObject result = WinManager.instance.PushWin ("Prefabs/pvp/pvpAttackResult",
		                        eTranslation.TranslationBottom);
		result.GetComponent<PvpAttackResult> ().enemyAtackEnds ();
	}

	public void showResult()
	{
		// Marks the battle viewed and adds rating experience, then closes this window. Popups are
		// pushed in order: add-favourite (if the opponent is not yet a favourite), level-up, win
		// or loss result, and finally the reason the attack ended.
		Saves.instance.setChellengeViewed (challenge.id, true);
		bool levelUp = PVPController.instance.addRaitinExp (challenge);
		WinManager.instance.PullWin (true, true);
		if (!Saves.instance.isAllreadyInFavorites (challenge.player2Id)) {
			WinManager.instance.PushWin ("Prefabs/Popups/AddFavoritePopup", eTranslation.TranslationBottom).GetComponent<AddFavoritePopup> ().setChallengeId (challenge.id);
		}
		if (levelUp) {
			WinManager.instance.PushWin ("Prefabs/Popups/LevelUp",
			                             eTranslation.TranslationBottom);
		}
		if (challenge.isWin) {
			GameObject result = WinManager.instance.PushWin ("Prefabs/pvp/battleResultSelfWin",
			                           eTranslation.TranslationBottom);
			result.GetComponent<BattleResultSelf> ().setChallenge (challenge.id);
		} else {
			GameObject result = WinManager.instance.PushWin ("Prefabs/pvp/battleResultAttackedWin",
			                                                 eTranslation.TranslationBottom);
			result.GetComponent<BattleResultAttacked> ().setChallenge (challenge.id);
		}
		if (shipCount () == 0) {
			showSelfAttackResultShipsDestroed ();
		} else if (avalibleItems.Count == 0 && itemBtns.Count == 0) {
			showSelfAttackResultBombEnds ();
		}
	}
}
