/*
 * Swings a hero's weapon objects toward positions announced by Helsing2ComboProjectile. Spawn
 * caches each weapon's transform, animator and rotation in a WeaponInfo. The static
 * ChangeWeaponDirection event then picks the first free weapon of this hero, aims it and triggers
 * its Attack animation. A coroutine frees that weapon 0.9 seconds later and turns it back. The
 * handler is attached in Spawn and detached in ServerRemove, because the static event would
 * otherwise keep calling this instance.
 */
using PrileTia.Endgods.BattleLogic;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Per-weapon state. IsSelected marks a weapon as busy with an attack until ResetWeapon clears it.
/// </summary>
public class WeaponInfo
{
    public Transform CacheTransform;
    public Animator Animator;
    public Quaternion DefaultRotation;
    public bool IsSelected;

    public WeaponInfo(Transform _weapon, Animator _animator, Quaternion _defaultRotation, bool _isSelected)
    {
        CacheTransform = _weapon;
        Animator = _animator;
        DefaultRotation = _defaultRotation;
        IsSelected = _isSelected;
    }
}

public class ClientHelsing2Combo: ClientHero
{
    public List<GameObject> Weapons = new List<GameObject>();

    /// <summary>
    /// Filled in Spawn in the same order as Weapons.
    /// </summary>
    private List<WeaponInfo> _weaponsInfo = new List<WeaponInfo>();

    public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);

        for (int i = 0; i < Weapons.Count; i++)
        {
            Transform t = Weapons[i].transform;
            Animator anim = Weapons[i].GetComponentInChildren<Animator>();
            Quaternion rot = Weapons[i].transform.rotation;
            WeaponInfo weapon = new WeaponInfo(t, anim, rot, false);
            _weaponsInfo.Add(weapon);
        }

        Helsing2ComboProjectile.ChangeWeaponDirection += _onChangeWeaponDirection;
    }

    public override void ServerUpdate(BattleHeroUpdateEventArgs arg)
    {
        base.ServerUpdate(arg);
    }

    void _onChangeWeaponDirection(ushort _uniqueID, Vector3 _targetPos)
    {
        // The event is static and shared by every hero, so the ID check drops calls meant for
        // other instances.
        if (_uniqueID == UniqueID && Weapons != null)
        {
            if (CurrentState != PrileTia.Endgods.Domain.Enum.HeroStatus.Dying)
            {
                Vector3 _dir = _targetPos - CachedTransform.position;
                // Forcing y to -10 tilts the aim downward by a fixed amount, whatever the
                // horizontal distance.
                _dir.y = -10;
                for (int i = 0; i < _weaponsInfo.Count; i++)
                {
                    // Only the first free weapon attacks. If every weapon is busy, the event does
                    // nothing.
                    if (!_weaponsInfo[i].IsSelected)
                    {
                        _weaponsInfo[i].IsSelected = true;
                        _weaponsInfo[i].CacheTransform.rotation = Quaternion.LookRotation(_dir.normalized);

                        PlayWeaponAnim(_weaponsInfo[i], "Attack");
                        break;
                    }
                }
            }
        }
    }

    void PlayWeaponAnim(WeaponInfo _weapon, string _animName)
    {
        // Resetting first drops any trigger still pending from an earlier call before the trigger
        // is set again.
        _weapon.Animator.ResetTrigger(_animName);
        _weapon.Animator.SetTrigger(_animName);
        // The coroutine is started by name with one argument, so ResetWeapon must keep this exact
        // name and a single parameter.
        StartCoroutine("ResetWeapon", _weapon);
    }

    IEnumerator ResetWeapon(WeaponInfo weapon)
    {
        yield return new WaitForSeconds(0.9f);
        weapon.IsSelected = false;
        RotateToDefault(weapon);
    }

    void RotateToDefault(WeaponInfo weapon)
    {
        // Time.time soon exceeds 1, and the lerp factor is clamped, so the weapon snaps to the
        // hero's own rotation rather than turning gradually.
        weapon.CacheTransform.rotation = Quaternion.Lerp(weapon.CacheTransform.rotation, CachedTransform.rotation, Time.time * 1f);
    }

    public override void ServerRemove()
    {
        base.ServerRemove();
        Helsing2ComboProjectile.ChangeWeaponDirection -= _onChangeWeaponDirection;
    }
}
