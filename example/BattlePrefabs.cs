// The host's part: the battle's prefabs as their files would hold them, without art: each hero, combo,
// projectile and trap prefab that the shipped data names carries its view component (ClientHero,
// ClientProjectile, ClientTrap), which ClientBattleManager looks for on every object it spawns.
using System;
using System.Collections.Generic;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;
using UnityEngine;

namespace PrileTia.Example
{
	public static class BattlePrefabs
	{
		/// <summary>Height of a hero model, where hit effects and projectiles aim.</summary>
		const float HeroHeight = 2f;

		public static void Register()
		{
			foreach (HeroStats hero in GameDataRepo.Repo_HeroStats.Values)
				Add(hero.Prefab, typeof(ClientHero));
			foreach (int repo in new int[] { RepoManager.Instance.HeroRepoID, RepoManager.Instance.SkinRepoID, RepoManager.Instance.ComboRepoID })
			{
				foreach (DATASET row in RepoManager.GetRepoData(repo))
				{
					if (row.ContainsKey("path"))
						Add((string)row["path"], typeof(ClientHero));
				}
			}
			// After the combos: a combo that lays a trap names the trap's prefab.
			foreach (ProjectileStats projectile in GameDataRepo.Repo_ProjectileStats.Values)
				Add(projectile.Prefab, typeof(ClientProjectile));
			foreach (TrapInfo trap in GameDataRepo.Repo_TrapInfo.Values)
				Add(trap.Prefab, typeof(ClientTrap));
		}

		static void Add(string path, Type view)
		{
			if (string.IsNullOrEmpty(path))
				return;
			Engine.AddPrefab(path, delegate
			{
				GameObject prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				Component component = Inspector.Defaults(prefab.AddComponent(view));
				if (component is ClientHero)
					((ClientHero)component).HeroHeight = HeroHeight;
				return prefab;
			});
		}
	}
}
