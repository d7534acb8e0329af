/*
 * Simulates a bot opponent for the PVP mode entirely on the device. CreateBot saves the bot as a
 * favourite, with a generated battlefield and two scheduled attack times. scheduleAnswer sets a
 * reply time for each battle the player started against the bot, and answer turns due attack and
 * reply times into finished BattleInfo records added to PVPController. Each simulated battle is
 * played step by step by botStep, which copies the defender's field and applies damage through
 * culculateDamageForBomb. That method is a field-data version of the game's bomb, ship and
 * obstacle hit rules, sized against the GameWinPvp prefab's layout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class Bot 
{
	public Bot()
	{

	}

	// the bot player, a favourite of the player, and its two attacks
	public static void CreateBot()
	{
		UserInfo bot = new UserInfo();
		bot.userId = "bot";
		bot.userName = Localization.localize("str_bot_name");
		bot.avatarName = "f" + Utils.RandomValue(1, 9).ToString();
		bot.level = ConfigManager.getBotLevel();
		bot.OreolId = ConfigManager.getBotOreol();
		bot.raiting = ConfigManager.getBotRaiting();
		// raitePos gets the same configured rating as raiting, and attack later copies raitePos
		// into the battle as the bot's rating.
		bot.raitePos = ConfigManager.getBotRaiting();
		bot.lastUpTime = DateTime.UtcNow;
		int count = ConfigManager.getStartMonstrCount();
		for (int i = 0; i < count; i++)
		{
			ShipMapData smd = new ShipMapData();
			smd.id = "ship1_1";
			// Monsters are spread evenly across x on the 0..100 scale and never touch the edges:
			// with count 3, i = 0, 1, 2 gives x = 25, 50, 75.
			smd.x = (i + 1) * 100 / (count + 1);
			smd.y = Utils.RandomValue(20, 81);
			bot.pvpShipsDisposal.Add(smd);
		}
		Saves.instance.addFavorites(bot);
		// Attack times are stored as absolute UTC times, and answer compares them with
		// DateTime.UtcNow, so both must stay in UTC.
		Saves.instance.setBotAttackTime(1, DateTime.UtcNow.AddMinutes(ConfigManager.getBotAttackDelay(1)));
		Saves.instance.setBotAttackTime(2, DateTime.UtcNow.AddMinutes(ConfigManager.getBotAttackDelay(2)));
		Saves.instance.save();
	}

	public static string botAnalyticsPref(UserInfo p)
	{
		// Empty for real players, so their analytics names are unchanged.
		return isBot(p)? "_bot" : string.Empty;
	}
	public static string botAnalyticsPref(BattleInfo challenges)
	{
		return isBot(challenges)? "_bot" : string.Empty;
	}
	public static bool isBot(UserInfo p)
	{
		return p.userId.Equals("bot");
	}
	public static bool isBot(string id)
	{
		return id.Equals("bot");
	}
	public static bool isBot(BattleInfo challenges)
	{
		// A battle involves the bot if it is either participant; isBotAttack narrows this to
		// battles the bot started as player1.
		return challenges.player2Id.Equals("bot") || challenges.player1Id.Equals("bot");
	}
	private static bool isBotAttack(BattleInfo challenge)
	{
		return isBot(challenge.player1Id);
	}

	// the answer times of the battles the player finished against the bot that the bot has not answered
	public static void scheduleAnswer()
	{
		System.Random rnd = new System.Random();
		foreach (BattleInfo bi in PVPController.instance.getPastChallenges())
		{
			// Schedules only battles the player started against the bot that have no reply time
			// yet and whose reply battle (id plus _answer) does not exist yet. This way a reply is
			// scheduled once, even after its time has been removed.
			if (isBot(bi) && !isBotAttack(bi) && !isTimeSet(Saves.instance.getBotAnswerTime(bi.id)) && PVPController.instance.getChallengeById(answerId(bi)) == null)
			{
				// rnd.Next(n + 1) yields 0..n. With a base delay of 30 and a spread of 10, the
				// reply comes 30 to 40 minutes after the battle's last change.
				int delay = ConfigManager.getBotAnswerDelay() + rnd.Next(ConfigManager.getBotAnswerDelayRnd() + 1);
				Saves.instance.setBotAnswerTime(bi.id, bi.lastChangeTime.AddMinutes(delay));
			}
		}
	}

	// the bot's attacks whose time has come: its scheduled ones and its answers
	public static void answer()
	{
		UserInfo bot = null;
		// If several favourites carry the bot id, the last one found is used.
		foreach (UserInfo ui in Saves.instance.getFavorites())
		{
			if (isBot(ui))
			{
				bot = ui;
			}
		}
		List<ShipMapData> ships = Saves.instance.getPvpShipsDisposal();
		if (bot == null || ships.Count == 0)
		{
			return;		// no battlefield yet: the bot waits for one
		}
		System.Random rnd = new System.Random();
		// The two scheduled attacks are numbered 1 and 2. Each fires once after its time passes,
		// and the already-attacked flag plus the save right after it keep it from repeating.
		for (int i = 1; i <= 2; i++)
		{
			DateTime time = Saves.instance.getBotAttackTime(i);
			if (!Saves.instance.getBotAlreadyAttacked(i) && isTimeSet(time) && time < DateTime.UtcNow)
			{
				attack(bot, Guid.NewGuid().ToString("N"), time, ships, rnd);
				Saves.instance.setBotAlreadyAttacked(i);
				Saves.instance.save();
			}
		}
		foreach (BattleInfo bi in PVPController.instance.getPastChallenges())
		{
			DateTime time = Saves.instance.getBotAnswerTime(bi.id);
			// Reply times are removed once used, and scheduleAnswer then finds the reply battle
			// and does not set them again.
			if (isBot(bi) && !isBotAttack(bi) && isTimeSet(time) && time < DateTime.UtcNow)
			{
				attack(bot, answerId(bi), time, ships, rnd);
				Saves.instance.removeBotAnswerTime(bi.id);
			}
		}
	}

	static bool isTimeSet(DateTime time)
	{
		// A time equal to this fixed DateTime marks a slot as unset; any other value, even one
		// long past, counts as scheduled.
		return time != new DateTime(1970, 1, 1, 0, 0, 0);
	}

	static string answerId(BattleInfo challenge)
	{
		// The reply battle's id is derived from the original, which lets scheduleAnswer look it up
		// and avoid scheduling a second reply.
		return challenge.id + "_answer";
	}

	// the battle in which the bot attacked the player's battlefield
	static void attack(UserInfo bot, string id, DateTime time, List<ShipMapData> ships, System.Random rnd)
	{
		BattleInfo bi = new BattleInfo();
		bi.id = id;
		bi.player1Id = bot.userId;
		bi.player1Name = bot.userName;
		bi.player1Avatar = bot.avatarName;
		bi.player1Lvl = bot.level;
		bi.player1Oreol = bot.OreolId;
		bi.player1Raiting = bot.raitePos;
		// The player is always player2, the defender, and the ships come from the player's saved
		// battlefield.
		bi.player2Id = Saves.instance.getGSPlayerId();
		bi.player2Name = Saves.instance.getPlayerName();
		bi.player2Avatar = Saves.instance.getPlayerAvatar();
		bi.player2Lvl = Saves.instance.getLevel();
		bi.player2Oreol = Saves.instance.getOreolId();
		bi.player2Raiting = Saves.instance.getRaiting();
		bi.battleBackImgName = PVPController.getRandomBackgroundImgName();
		PVPController.setDefenderShips(bi, ships);
		// the attacker's turns count from the defender's level, as on the attacker's device
		int steps = BattleInfo.getStepsCount(bi.player2Lvl);
		// The loop stops at the step limit or as soon as no monster is left alive, so botStep is
		// only called while liveShips has at least one target.
		while (bi.steps.Count < steps && liveShips(bi).Count > 0)
		{
			botStep(bi, rnd);
		}
		PVPController.finish(bi);
		// The battle is dated at its scheduled time rather than the current time, so late
		// processing keeps the intended order.
		bi.lastChangeTime = time;
		PVPController.instance.AddChallenge(bi);
	}

	// the monsters the last step left alive (all of them before the first step)
	static List<ShipMapData> liveShips(BattleInfo challenge)
	{
		GameStep last = challenge.lastStep();
		List<ShipMapData> res = new List<ShipMapData>();
		// Monsters with negative HP still count as alive; botStep treats them as untouched and
		// gives them full strength.
		foreach (ShipMapData smd in (last != null ? last.shipsOnEndStep : challenge.shipsPlayer2))
		{
			// Obstacles and other non-ship items are skipped, and HP of exactly 0 means destroyed.
			if (ConfigManager.instance.getVirtualItemForId(smd.id).type == VirtualShopItemType.VirtualShopItemTypeShip && smd.HP != 0)
			{
				res.Add(smd);
			}
		}
		return res;
	}

	// one throw of the bot: a bomb of its arsenal (the first bomb of each kind) aimed at one of the monsters left, with the
	// battle's damage rules
	private static void botStep(BattleInfo challenge, System.Random rnd)
	{
		GameStep last = challenge.lastStep();
		GameStep step = new GameStep();
		foreach (ShipMapData smd in (last != null ? last.shipsOnEndStep : challenge.shipsPlayer2))
		{
			// Each step works on a deep copy made through toDict and fromDict, so the previous
			// step's shipsOnEndStep keeps its own HP and shields.
			ShipMapData s = ShipMapData.fromDict(smd.toDict());
			VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(s.id);
			// Negative HP marks a monster not set up yet. It gets the item's full strength and,
			// for shield items, a shield of feature_number points.
			if (vsi.type == VirtualShopItemType.VirtualShopItemTypeShip && s.HP < 0)
			{
				s.HP = vsi.item_strenght;
				s.shieldHP = vsi.isShield() ? vsi.feature_number : 0;
			}
			step.shipsOnEndStep.Add(s);
		}
		List<ShipMapData> ships = liveShips(challenge);
		// The target is drawn from the previous state's live monsters, but only its x and y are
		// used; the damage lands on the copies in the new step.
		ShipMapData target = ships[rnd.Next(ships.Count)];
		// rnd.Next(-5, 6) gives -5..5, so the aim wanders up to 5 points from the target and is
		// then clamped to 0..100. A target at x 98 with +5 lands at 100.
		int x = Math.Min(100, Math.Max(0, target.x + rnd.Next(-5, 6)));
		int y = Math.Min(100, Math.Max(0, target.y + rnd.Next(-5, 6)));
		// Bomb ids are the keys returned for the bomb type, and one is picked uniformly.
		List<string> arsenal = new List<string>(ConfigManager.instance.getVirtualItemsForType("bomb", true, 1).Keys);
		VirtualShopItem bomb = ConfigManager.instance.getVirtualItemForId(arsenal[rnd.Next(arsenal.Count)]);

		// HP before the hit is recorded by index so the loop below can tell which monsters this
		// bomb destroyed: those that went from above 0 to exactly 0.
		List<int> hp = new List<int>();
		foreach (ShipMapData s in step.shipsOnEndStep)
		{
			hp.Add(s.HP);
		}
		int damage = culculateDamageForBomb(bomb, new Vector2(x, y), step.shipsOnEndStep);
		for (int i = 0; i < step.shipsOnEndStep.Count; i++)
		{
			if (hp[i] > 0 && step.shipsOnEndStep[i].HP == 0)
			{
				challenge.shipDestroed(step.shipsOnEndStep[i].id);
			}
		}
		// the attacker sees the field upside down: the step keeps the point where it fell on the attacker's screen
		step.addBombStepInfo(new BombStepInfo(x, 100 - y, bomb.item_id, damage));
		challenge.steps.Add(step);
		challenge.bombShuted(bomb.item_id);
	}

	// the size of the fields of the battle windows laid out on the screen
	static Vector2 fieldSize()
	{
		// The prefab is loaded only to read its bottom field's RectTransform; nothing is
		// instantiated.
		GameWinPvp win = ((GameObject)Resources.Load("Prefabs/Windows/GameWinPvp")).GetComponent<GameWinPvp>();
		return layoutSize(win.bottomGameField);
	}

	static Vector2 layoutSize(RectTransform rt)
	{
		// Walks up the parents: each level's size is its parent's size times its anchor span plus
		// sizeDelta, and the top level uses the window size. For example, a parent 1000 wide with
		// anchors 0..1 and sizeDelta.x of -40 gives 960.
		Vector2 parent = rt.parent != null ? layoutSize((RectTransform)rt.parent) : WinManager.instance.winSize;
		return new Vector2(parent.x * (rt.anchorMax.x - rt.anchorMin.x) + rt.sizeDelta.x, parent.y * (rt.anchorMax.y - rt.anchorMin.y) + rt.sizeDelta.y);
	}

	// GameWin.culculateDamageForBomb on the field's data: coord is the bomb's point (0..100) of the field; the ships take the damage
	static int culculateDamageForBomb(VirtualShopItem bomb, Vector2 coord, List<ShipMapData> field)
	{
		Vector2 size = fieldSize();
		Vector2 endPosition = GameManager.coordToFieldPos(coord, size);
		float bombSize = GameManager.fieldItemSize(bomb.item_diameter, size.y);
		float rBomb = bombSize / 2f;
		int summDamage = 0;

		List<ShipMapData> ships = new List<ShipMapData>();
		List<ShipMapData> obstacles = new List<ShipMapData>();
		// Obstacles are taken whatever their state, while only monsters with HP above 0 can take
		// damage.
		foreach (ShipMapData smd in field)
		{
			VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(smd.id);
			if (vsi.isObstacle)
			{
				obstacles.Add(smd);
			}
			else if (vsi.type == VirtualShopItemType.VirtualShopItemTypeShip && smd.HP > 0)
			{
				ships.Add(smd);
			}
		}

		float damageModifikator = 1f;
		bool isInLaik = false;
		// Any touched border halves the damage of every hit. A touched lake may cancel the bomb
		// entirely, which is checked below.
		foreach (ShipMapData o in obstacles)
		{
			if (obstacleIntersect(o, size, endPosition, rBomb))
			{
				switch (ConfigManager.instance.getVirtualItemForId(o.id).type)
				{
					case VirtualShopItemType.VirtualShopItemTypeObstacleLike:
						isInLaik = true;
						break;
					case VirtualShopItemType.VirtualShopItemTypeObstacleVert:
					case VirtualShopItemType.VirtualShopItemTypeObstacleHor:
						damageModifikator = 0.5f;
						break;
				}
			}
		}
		if (isInLaik)
		{
			foreach (ShipMapData s in ships)					//a monster hit in the lake takes the damage
			{
				// A monster only counts here when the bomb lies almost wholly within it (overlap
				// above 0.99). One such monster is enough to let the bomb through.
				if (shipIntersect(s, size, endPosition, rBomb) > 0.99f)
				{
					isInLaik = false;
				}
			}
		}
		if (isInLaik)
		{
			// A bomb in a lake that fully hits no monster does no damage at all, splash and line
			// effects included.
			return 0;
		}

		foreach (ShipMapData s in ships)
		{
			VirtualShopItem info = ConfigManager.instance.getVirtualItemForId(s.id);
			Vector2 shipPos = GameManager.coordToFieldPos(s.pos, size);
			float rShip = GameManager.fieldItemSize(info.item_diameter, size.y) / 2;
			float delt = shipIntersect(s, size, endPosition, rBomb);
			// The branches are exclusive, so a monster touched directly never also takes splash or
			// line damage.
			if (delt > 0)
			{
				// Target bombs turn any overlap above feature_number percent into a full hit: with
				// a feature of 60, an overlap of 0.7 becomes 1.
				if (bomb.isTarget() && delt > (float)bomb.feature_number / 100)
				{
					delt = 1;
				}
				// Damage is truncated to an int: strength 100, overlap 0.6 and a border modifier
				// of 0.5 give 30.
				int damage = (int)(bomb.item_strenght * delt * damageModifikator);
				summDamage += shipDamage(s, damage);
			}
			else if (bomb.isSplash())
			{
				// Splash widens the radius by feature_number percent and deals half damage on the
				// overlap with that wider circle.
				delt = shipIntersect(s, size, endPosition, bombSize * (1 + bomb.feature_number / 100f) / 2);
				if (delt > 0)
				{
					int damage = (int)(bomb.item_strenght * delt * 0.5f * damageModifikator);
					summDamage += shipDamage(s, damage);
				}
			}
			else if (bomb.isHorisontalDamage() || bomb.isVerticalDamage())
			{
				// a border across the line between the bomb and the monster stops the line (or halves it at its end)
				bool hor = bomb.isHorisontalDamage();
				float damageMult = 1f;
				foreach (ShipMapData o in obstacles)
				{
					// Only borders across the line matter: vertical borders block a horizontal
					// line, and horizontal borders block a vertical one.
					if (ConfigManager.instance.getVirtualItemForId(o.id).type != (hor ? VirtualShopItemType.VirtualShopItemTypeObstacleVert : VirtualShopItemType.VirtualShopItemTypeObstacleHor))
					{
						continue;
					}
					Vector2 obsPos = GameManager.coordToFieldPos(o.pos, size);
					float half = (hor ? obstacleSize(o, size).y : obstacleSize(o, size).x) / 2;
					float b = hor ? endPosition.x : endPosition.y;
					float sp = hor ? shipPos.x : shipPos.y;
					float op = hor ? obsPos.x : obsPos.y;
					float distToObst = hor ? Mathf.Abs(endPosition.y - obsPos.y) : Mathf.Abs(endPosition.x - obsPos.x);
					// The border must lie strictly between the bomb and the monster along the
					// line, and the line must pass within the border's half-length plus the bomb
					// radius. Passing through its middle blocks the line fully; passing by its end
					// halves it. When several borders qualify, the last one in the list sets the
					// multiplier.
					if (op > Math.Min(b, sp) && op < Math.Max(b, sp) && distToObst < half + rBomb)
					{
						damageMult = distToObst < half ? 0f : 0.5f;
					}
				}
				float dist = hor ? Mathf.Abs(endPosition.y - shipPos.y) : Mathf.Abs(endPosition.x - shipPos.x);
				// Across the line, a monster whose body fully covers the bomb's width takes full
				// damage, and one only partly crossed takes half.
				if (dist < rShip - rBomb && damageMult > 0f)
				{
					summDamage += shipDamage(s, (int)(bomb.item_strenght * damageMult));
				}
				else if (dist < rShip + rBomb && damageMult > 0f)
				{
					summDamage += shipDamage(s, (int)(bomb.item_strenght * 0.5f * damageMult));
				}
			}
		}
		return summDamage;
	}

	// Ship.intersect
	static float shipIntersect(ShipMapData s, Vector2 size, Vector2 position, float r)
	{
		float distance = (GameManager.coordToFieldPos(s.pos, size) - position).magnitude;
		float halfSize = GameManager.fieldItemSize(ConfigManager.instance.getVirtualItemForId(s.id).item_diameter, size.y) / 2;
		// Returns the overlap fraction along a line through both centres: 1 when the circle of
		// radius r lies inside the monster, 0 when they are apart, and linear in between. Half
		// size 50, r 10 and distance 50 give 0.5.
		if (distance <= halfSize - r)
		{
			return 1.0f;
		}
		else if (distance < halfSize + r)
		{
			return (halfSize + r - distance) / (2 * r);
		}
		return 0.0f;
	}

	// Ship.damage
	static int shipDamage(ShipMapData s, int d)
	{
		// A shield absorbs the whole hit, and nothing spills into HP even when d exceeds the
		// shield. The returned amount comes from Utils.Min of the pool and d, so summDamage does
		// not count overkill.
		if (s.shieldHP > 0)
		{
			int shield = Utils.Min(s.shieldHP, d);
			s.shieldHP = Math.Max(0, s.shieldHP - d);
			return shield;
		}
		int res = Utils.Min(s.HP, d);
		s.HP = Math.Max(0, s.HP - d);
		return res;
	}

	// ObstacleUI.setFieldSize
	static Vector2 obstacleSize(ShipMapData o, Vector2 size)
	{
		VirtualShopItem vsi = ConfigManager.instance.getVirtualItemForId(o.id);
		if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleHor)
		{
			// Borders are a fixed 42 units thick and span item_diameter percent of the field.
			// Lakes read their width and height percentages from the comma-separated item_feature.
			return new Vector2(size.x * vsi.item_diameter / 100, 42);
		}
		if (vsi.type == VirtualShopItemType.VirtualShopItemTypeObstacleVert)
		{
			return new Vector2(42, size.y * vsi.item_diameter / 100);
		}
		string[] percent = vsi.item_feature.Split(',');
		return new Vector2(size.x * int.Parse(percent[0]) / 100, size.y * int.Parse(percent[1]) / 100);
	}

	// Obstacle.intersect
	static bool obstacleIntersect(ShipMapData o, Vector2 size, Vector2 position, float r)
	{
		Vector2 pos = GameManager.coordToFieldPos(o.pos, size);
		Vector2 half = obstacleSize(o, size);
		half = new Vector2(half.x / 2, half.y / 2);
		switch (ConfigManager.instance.getVirtualItemForId(o.id).type)
		{
			case VirtualShopItemType.VirtualShopItemTypeObstacleVert:
				// For hits, borders count as 2 units thick.
				half.x = 1;
				break;
			case VirtualShopItemType.VirtualShopItemTypeObstacleHor:
				half.y = 1;
				break;
		}
		return Utils.circleIntersectRectangle(pos.x - half.x, pos.y - half.y, pos.x + half.x, pos.y + half.y, position.x, position.y, r);
	}

}
