/*
 * Configuration shared by skill effects; the damage-over-time effect reads Damage, Duration and
 * Interval from it.
 */
using System;
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Domain.HeroInfo
{
    public class SkillEffectStats
    {
        public string ClassName;
        public int Damage;
        public float Duration;
        public float Interval;
        public float Delay;
        public BattleSkillEffectType Type;
        public bool ApplyToOwner;

        /// <summary>
        /// The multipliers default to 1, so an effect that omits them leaves values unchanged.
        /// </summary>
        public float SpeedMultiplier = 1f;
        public float DamageMultiplier = 1f;
        public float HealthMultiplier = 1f;
        public float AttackSpeedMultiplier= 1f;

        public string OnHitPrefab;
        public Color3 HeroColor;
        public string OnHitSound;
    }
}
