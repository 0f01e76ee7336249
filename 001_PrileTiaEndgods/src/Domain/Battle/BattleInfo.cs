/*
 * Plain data records for a hero combo and a trap type, filled in from outside and read by battle
 * code such as Trap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Domain.Battle
{
    public class ComboInfo
    {
        public int ComboId;
        public List<int> HeroIds;
        public int SpawnId;
        public BattleComboType Type;
        public float IntroDuration;
        public bool UseWorldPos;
        public float Cooldown;
    }

    /// <summary>
    /// Trap reads Delay, Duration, CollisionRadius, UseWorldOffset, WorldOffset and
    /// SpawnOffsetFromOwner; its active window runs from Delay to Delay plus Duration in simulated
    /// time.
    /// </summary>
    public class TrapInfo
    {
        public string ClassName;
        public float Duration;
        public int TargetCount;
        public bool IsTimeBased;
        public bool IsCountBased;
        public bool IsOnLane;
        public float SpawnOffsetFromOwner;
        public int TrapId;
        public BattleSpawnType SpawnType;
        public int SpawnId;
        public string Bundle;
        public string Prefab;
        public float Delay;
        public float CollisionRadius;
        public bool UseWorldOffset;
        public Vector3D WorldOffset;
        public Hashtable Extra;
    }
}
