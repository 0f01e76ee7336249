using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic;
using UnityEngine;

/// <summary>
/// Projectile of the Helsing combo: as it is fired, the combo hero that owns it is told where to
/// turn one of its weapons.
/// </summary>
public class Helsing2ComboProjectile : ClientProjectile
{
    public delegate void WeaponDirectionHandler(ushort uniqueID, Vector3 targetPos);

    /// <summary>
    /// Raised with the owner's UniqueID and the point aimed at; every combo hero hears it and
    /// keeps its own.
    /// </summary>
    public static event WeaponDirectionHandler ChangeWeaponDirection;

    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);

        // A shot whose owner is not on the map has no weapon to turn.
        if (_owner != null && ChangeWeaponDirection != null)
        {
            Vector3 targetPos = _target != null ? _target.CachedTransform.position : VectorUtil.FromVector3D(arg.TargetPosition);
            ChangeWeaponDirection(_owner.UniqueID, targetPos);
        }
    }
}
