using System.Collections.Generic;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;

/// <summary>
/// Battle numbers of heroes and combos in the shape the hero and combo list items read. An unknown
/// id gives an empty DATASET.
/// </summary>
public static class UIActionShopCommands
{
	/// <summary>
	/// "cooldown" is the hero's recharge time in seconds and "manacost" the mana a spawn takes,
	/// the same values the match uses.
	/// </summary>
	public static DATASET GetHeroStatsByID(int id)
	{
		DATASET outputData = new DATASET();
		if (GameDataRepo.Repo_HeroStats.ContainsKey(id))
		{
			HeroStats stats = GameDataRepo.Repo_HeroStats[id];
			outputData.Add("id", id);
			outputData.Add("cooldown", stats.Recharge);
			outputData.Add("manacost", stats.Mana);
		}
		return outputData;
	}

	/// <summary>
	/// "heroidlist" is the combo's own hero list, not a copy.
	/// </summary>
	public static DATASET GetComboStatsByID(int id)
	{
		DATASET outputData = new DATASET();
		if (GameDataRepo.Repo_ComboInfo.ContainsKey(id))
		{
			ComboInfo info = GameDataRepo.Repo_ComboInfo[id];
			outputData.Add("id", id);
			outputData.Add("cooldown", info.Cooldown);
			outputData.Add("heroidlist", info.HeroIds);
		}
		return outputData;
	}
}
