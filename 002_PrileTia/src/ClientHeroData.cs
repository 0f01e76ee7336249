/*
 * Plain data holders: an attack index with an animation name, a hit force with the attacker's
 * position, and an effect object with its stats.
 */
using UnityEngine;
using PrileTia.Endgods.Domain;
using System;
using HeroInfo = PrileTia.Endgods.Domain.HeroInfo;

[Serializable]
public class AnimNamePair
{
    public int AttackIndex;
    public string AnimName;
}

struct FinalHitData
{
    public HeroInfo.HitForce HitForce { get; set; }
    public Vector3 AttackerPosition { get; set; }
}

class ActiveSkillEffectData
{
    public GameObject FxObj;
    public HeroInfo.SkillEffectStats Stats;
}
