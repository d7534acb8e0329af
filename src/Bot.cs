using UnityEngine;
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class Bot 
{
	public Bot()
	{

	}

	public static void CreateBot()
	{
	}

	public static string botAnalyticsPref(UserInfo p)
	{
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
		return challenges.player2Id.Equals("bot") || challenges.player1Id.Equals("bot");
	}
	private static bool isBotAttack(BattleInfo challenge)
	{
		return false;
	}

	public static void scheduleAnswer()
	{

	}
	public static void answer()
	{
	}


	private static void botStep(BattleInfo challenge, System.Random rnd)
	{
	}

}
