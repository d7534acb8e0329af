/*
 * Declares the shared enums, callback delegate types and two interfaces used across the game's
 * scripts. Each enum's members take implicit values counting from 0 in declaration order.
 * IHasChanged derives from IEventSystemHandler, so it meets the handler constraint of
 * ExecuteEvents.ExecuteHierarchy, which walks up from an object to the first one with an enabled
 * implementer.
 */
using UnityEngine.EventSystems;
using System.Collections.Generic;

public enum VirtualShopItemType {
	VirtualShopItemTypeNone,
	VirtualShopItemTypeShip,
	VirtualShopItemTypeBomb,
	VirtualShopItemTypeShooter,
	VirtualShopItemTypeCoin,
	VirtualShopItemTypeObstacleLike,
	VirtualShopItemTypeObstacleHor,
	VirtualShopItemTypeObstacleVert
}

public enum VirtualShopItemFitchaType {
	VirtualShopItemFitchaNone,
	VirtualShopItemFitchaShield,
	VirtualShopItemFitchaStels,
	VirtualShopItemFitchaSplash,
	VirtualShopItemFitchaTarget,
	VirtualShopItemFitchaMoveHor,
	VirtualShopItemFitchaMoveVer,
	VirtualShopItemFitchaDamageHor,
	VirtualShopItemFitchaDamageVer
}

public enum eConditionType {
	ConditionTypeNone,
	ConditionTypeOpenStage,
	ConditionTypeRaitingSum,
	ConditionTypeReachLvl,
	ConditionTypePVPBattlesWin,
	ConditionTypePVPBattles
}

// saved as an int in BattleInfo: 0 current, 1 the attacker (player1) won, 2 the attacker lost
public enum BattleStateType {
	/// <summary>
	/// These members hold the implicit values 0, 1 and 2 in declaration order, so inserting or
	/// reordering members changes what an already saved int means.
	/// </summary>
	BattleStateCurrent,
	BattleStateWin,
	BattleStateLose
}

public enum CollisionInfoType {
	CollisionInfoCircle,
	CollisionInfoRect
}

public enum AdsStatus {
	ShowedVideo,
	Finished,
	Skipped,
	Ended,
	Error
}

public delegate void btnCalback();
public delegate void requestEndDelegate(bool isSuccess);
public delegate void canLoadConfigs();
public delegate void leaderboardDelegate(List<UserInfo> users);
public delegate void SaveCompleted();
public delegate void VirtualItemBuyDel(VirtualShopItem info);
public delegate void adsCallback(AdsStatus status);

public interface IHasChanged : IEventSystemHandler {
	void tryDragDisabledElem(DragHandeler dh);
	void startDragElem(DragHandeler dh);
	void endDrag();
}

public interface IInventoryWinChoise {
	void elementChoisen(string id, string type);
}
