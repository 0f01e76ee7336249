/*
 * Plain data: a player's health, mana and their maxima, plus two int-keyed maps of deployed units,
 * each holding an ID, a lane and a position.
 */
using System.Collections.Generic;

public class AI_HeroInfo
{
	public int ID;
	public int LaneId;
	public float Pos;
}

public class AI_PlayerInfo
{
	public int Health;
	public int MaxHealth;
	public int Mana;
	public int MaxMana;
	public Dictionary<int, AI_HeroInfo> DeployedHeros = new Dictionary<int,AI_HeroInfo> ();
	public Dictionary<int, AI_HeroInfo> DeployedBoss = new Dictionary<int,AI_HeroInfo> ();
}
