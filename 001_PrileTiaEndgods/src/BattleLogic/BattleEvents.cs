/*
 * Defines the argument objects for battle events such as hero spawns and hits, projectile and trap
 * spawns and moves, effect changes and periodic match updates. Fourteen classes pair a static
 * Serialize(object), which casts its argument and writes the public fields to a byte array, with a
 * static Deserialize(byte[]), which builds a fresh instance and reads the same fields back in the
 * same order. Thirteen of them use BinSerializer, running one sequence of ref calls in both
 * directions. BattleHeroHitEventArgs uses BinaryWriter and BinaryReader instead. Lists travel as a
 * one-byte count followed by their elements, and the remaining classes are plain holders with no
 * byte form.
 */
namespace PrileTia.Endgods.BattleLogic
{
    using PrileTia.Endgods;
    using PrileTia.Endgods.Domain;
    using PrileTia.Endgods.Util;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Payload for a hero that entered the battle. Only the nine fields written in Serialize travel
    /// in the byte form: CommandIndex and IsBoss are never written, so Deserialize leaves them at 0
    /// and false.
    /// </summary>
    public class BattleHeroSpawnSucceedEventArgs : EventArgs
    {
        public uint CommandIndex;
        public ushort UniqueId;
        public ushort HeroId;
        public byte LaneIndex;
        public int PlayerIndex;
        public bool IsBoss;
        public bool IsCombo;
        public int ComboId;
        /// <summary>
        /// Written with a single Serialize(ref Vector3D) call, whereas the projectile and trap
        /// payloads write a Vector3D as three separate X, Y, Z calls.
        /// </summary>
        public Vector3D Position;
        public PrileTia.Endgods.Domain.Enum.HeroStatus State;
        public bool SpawnedByPlayer;

        /// <summary>
        /// The cast makes a non-matching obj throw InvalidCastException, and a null obj fails with
        /// NullReferenceException at the first field access. Because the return sits inside the
        /// using block, GetBuffer is evaluated before the serializer is disposed.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleHeroSpawnSucceedEventArgs args = (BattleHeroSpawnSucceedEventArgs) obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                // Field order is the byte layout: UniqueId first, State through SerializeEnum,
                // SpawnedByPlayer last. Any line inserted or moved here needs the same change at
                // the matching line of Deserialize, or every later field is read out of step.
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.HeroId);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.IsCombo);
                serializer.Serialize(ref args.ComboId);
                serializer.Serialize(ref args.Position);
                serializer.SerializeEnum(ref args.State);
                serializer.Serialize(ref args.SpawnedByPlayer);
                return serializer.GetBuffer();
            }
        }

        /// <summary>
        /// Creates an empty instance and runs the identical call sequence on a BinSerializer built
        /// over arg, so each ref call fills the field at the position where Serialize wrote it.
        /// </summary>
        public static object Deserialize(byte[] arg)
        {
            BattleHeroSpawnSucceedEventArgs args = new BattleHeroSpawnSucceedEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.HeroId);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.IsCombo);
                serializer.Serialize(ref args.ComboId);
                serializer.Serialize(ref args.Position);
                serializer.SerializeEnum(ref args.State);
                serializer.Serialize(ref args.SpawnedByPlayer);
            }
            return args;
        }
    }

    /// <summary>
    /// Plain holder of three auto-properties with no byte form of its own; PlayerIndex, SlotIndex
    /// and IsCombo are stored exactly as set.
    /// </summary>
    public class BattleHeroSpawnFailedEventArgs : EventArgs
    {
        // Properties
        public int PlayerIndex { get; set; }

        public byte SlotIndex { get; set; }

        public bool IsCombo { get; set; }
    }

    public class BattleReadyEventArgs : EventArgs
    {
        /// <summary>
        /// The Players property hands out and replaces this reference directly, so a caller that
        /// adds to or clears the returned list changes the list this object holds; null is accepted
        /// as well.
        /// </summary>
        private System.Collections.Generic.List<Player> players_local;

        public System.Collections.Generic.List<Player> Players
        {
            get { return this.players_local; }
            set { this.players_local = value; }
        }
    }

    // Represents event arguments containing information about the start of a battle.
    public class BattleStartedEventArgs : EventArgs
    {
    }

    // Represents event arguments containing information about the paused state of a battle.
    public class BattlePausedEventArgs : EventArgs
    {
        // Flag indicating whether the battle is paused or not.
        private bool isPaused;

        public bool IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        }
    }

    /// <summary>
    /// Byte layout is Type through SerializeEnum, then TargetId, then SpeedMultiplier, and
    /// Deserialize reads in that same order.
    /// </summary>
    public class BattleEffectRemovedEventArgs : EventArgs
    {
        public Domain.Enum.BattleSkillEffectType Type;
        public ushort TargetId;
        public float SpeedMultiplier;

        /// <summary>
        /// Follows the same cast rule as the other Serialize methods: an obj of another type throws
        /// InvalidCastException.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleEffectRemovedEventArgs args = (BattleEffectRemovedEventArgs) obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                // The enum goes through SerializeEnum rather than Serialize, and Deserialize must
                // use SerializeEnum at the same position to read it back.
                serializer.SerializeEnum(ref args.Type);
                serializer.Serialize(ref args.TargetId);
                serializer.Serialize(ref args.SpeedMultiplier);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleEffectRemovedEventArgs args = new BattleEffectRemovedEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.SerializeEnum(ref args.Type);
                serializer.Serialize(ref args.TargetId);
                serializer.Serialize(ref args.SpeedMultiplier);
            }
            return args;
        }
    }

    /// <summary>
    /// Five ushort fields written in declaration order. Because they all share one type, swapping
    /// two lines on only one side would go unnoticed and silently exchange their values, e.g.
    /// TargetId landing in OriginHeroId.
    /// </summary>
    public class BattleEffectAppliedEventArgs : EventArgs
    {
        public ushort TargetId;
        public ushort OriginHeroId;
        public ushort OriginAttackIndex;
        public ushort OriginEffectIndex;
        public ushort AttackerUniqueId;

        public static byte[] Serialize(object obj)
        {
            BattleEffectAppliedEventArgs args = (BattleEffectAppliedEventArgs) obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.TargetId);
                serializer.Serialize(ref args.OriginHeroId);
                serializer.Serialize(ref args.OriginAttackIndex);
                serializer.Serialize(ref args.OriginEffectIndex);
                serializer.Serialize(ref args.AttackerUniqueId);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleEffectAppliedEventArgs args = new BattleEffectAppliedEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.TargetId);
                serializer.Serialize(ref args.OriginHeroId);
                serializer.Serialize(ref args.OriginAttackIndex);
                serializer.Serialize(ref args.OriginEffectIndex);
                serializer.Serialize(ref args.AttackerUniqueId);
            }
            return args;
        }
    }

    // Represents event arguments containing information about a hit on an artifact in a battle.
    public class BattleArtifactHitEventArgs : EventArgs
    {
        // Index of the lane where the hit occurred.
        public byte LaneIndex;

        // Index of the player concerned by the hit
        public int PlayerIndex;

        // Type ID of the damage received by the artifact.
        public uint DamageType;

        // The amount of damage received by the artifact.
        public int Damage;

        // Team ID of the attacker
        public byte TeamIndex;

        /// <summary>
        /// Writes the five fields in declaration order, LaneIndex, PlayerIndex, DamageType, Damage
        /// and TeamIndex, and Deserialize follows the same sequence.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleArtifactHitEventArgs args = (BattleArtifactHitEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.DamageType);
                serializer.Serialize(ref args.Damage);
                serializer.Serialize(ref args.TeamIndex);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleArtifactHitEventArgs args = new BattleArtifactHitEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.DamageType);
                serializer.Serialize(ref args.Damage);
                serializer.Serialize(ref args.TeamIndex);
            }
            return args;
        }
    }

    /// <summary>
    /// The smallest payload: a uint UniqueId followed by a ushort TypeId. UniqueId is a uint here,
    /// while the spawn and update payloads use a ushort UniqueId.
    /// </summary>
    public class BattleProjectileHitEventArgs : EventArgs
    {
        public uint UniqueId;
        public ushort TypeId;

        public static byte[] Serialize(object obj)
        {
            BattleProjectileHitEventArgs args = (BattleProjectileHitEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.TypeId);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleProjectileHitEventArgs args = new BattleProjectileHitEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.TypeId);
            }
            return args;
        }
    }

    /// <summary>
    /// Besides the match update, this is the payload with a variable-length part: TargetIds travels
    /// as a count byte and that many ushort values, placed between OwnerId and the two positions.
    /// </summary>
    public class BattleProjectileSpawnedEventArgs : EventArgs
    {
        public ushort UniqueId;
        public ushort ProjectileTypeId;
        public byte LaneIndex;
        public int PlayerIndex;
        public bool IsOnLane;
        public ushort OwnerId;
        /// <summary>
        /// May be null on the sending side; Deserialize always creates a list, so a receiver gets
        /// an empty list, not null, when there are zero targets.
        /// </summary>
        public List<ushort> TargetIds;
        public Vector3D WorldPosition;
        public Vector3D TargetPosition;

        public static byte[] Serialize(object obj)
        {
            BattleProjectileSpawnedEventArgs args = (BattleProjectileSpawnedEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.ProjectileTypeId);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.IsOnLane);
                serializer.Serialize(ref args.OwnerId);

                // Null is encoded as count 0. The count is a single byte, so the cast keeps only
                // the low 8 bits: 300 ids become a count of 44 and only the first 44 ids are
                // written, while lists of up to 255 round-trip intact.
                byte targetCount = (args.TargetIds == null) ? (byte)0 : (byte)args.TargetIds.Count;
                serializer.Serialize(ref targetCount);
                // The loop is bounded by the byte count rather than TargetIds.Count, so writer and
                // reader agree on how many ids follow.
                for (int i = 0; i < targetCount; i++)
                {
                    ushort targetId = args.TargetIds[i];
                    serializer.Serialize(ref targetId);
                }

                // Positions go component by component, X, Y, Z, with the world position before the
                // target position; Deserialize reads them in the same order.
                serializer.Serialize(ref args.WorldPosition.X);
                serializer.Serialize(ref args.WorldPosition.Y);
                serializer.Serialize(ref args.WorldPosition.Z);
                serializer.Serialize(ref args.TargetPosition.X);
                serializer.Serialize(ref args.TargetPosition.Y);
                serializer.Serialize(ref args.TargetPosition.Z);

                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleProjectileSpawnedEventArgs args = new BattleProjectileSpawnedEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                byte targetCount = 0;

                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.ProjectileTypeId);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.IsOnLane);
                serializer.Serialize(ref args.OwnerId);

                // Reads the count byte at the same point Serialize wrote it, right after OwnerId;
                // the list is then created with that capacity and filled by the loop.
                serializer.Serialize(ref targetCount);
                args.TargetIds = new List<ushort>(targetCount);
                for (int i = 0; i < targetCount; i++)
                {
                    ushort targetId = 0;
                    serializer.Serialize(ref targetId);
                    args.TargetIds.Add(targetId);
                }

                serializer.Serialize(ref args.WorldPosition.X);
                serializer.Serialize(ref args.WorldPosition.Y);
                serializer.Serialize(ref args.WorldPosition.Z);
                serializer.Serialize(ref args.TargetPosition.X);
                serializer.Serialize(ref args.TargetPosition.Y);
                serializer.Serialize(ref args.TargetPosition.Z);
            }
            return args;
        }
    }

    /// <summary>
    /// Same header as a projectile spawn (UniqueId, type id, LaneIndex, PlayerIndex, IsOnLane,
    /// OwnerId), followed by WorldPos as three components, with no target list.
    /// </summary>
    public class BattleTrapSpawnedEventArgs : EventArgs
    {
        public ushort UniqueId;
        public ushort TrapId;
        public byte LaneIndex;
        public int PlayerIndex;
        public bool IsOnLane;
        public ushort OwnerId;
        public Vector3D WorldPos;

        public static byte[] Serialize(object obj)
        {
            BattleTrapSpawnedEventArgs args = (BattleTrapSpawnedEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.TrapId);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.IsOnLane);
                serializer.Serialize(ref args.OwnerId);
                serializer.Serialize(ref args.WorldPos.X);
                serializer.Serialize(ref args.WorldPos.Y);
                serializer.Serialize(ref args.WorldPos.Z);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleTrapSpawnedEventArgs args = new BattleTrapSpawnedEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.TrapId);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.IsOnLane);
                serializer.Serialize(ref args.OwnerId);
                serializer.Serialize(ref args.WorldPos.X);
                serializer.Serialize(ref args.WorldPos.Y);
                serializer.Serialize(ref args.WorldPos.Z);
            }
            return args;
        }
    }

    /// <summary>
    /// Carries both a scalar Position and a Position3D. The byte layout follows declaration order:
    /// UniqueId, Health, scalar Position, LaneIndex, the three Position3D components, then
    /// PlayerIndex.
    /// </summary>
    public class BattleProjectileUpdateEventArgs : EventArgs
    {
        public ushort UniqueId;
        public ushort Health;
        public float Position;
        public byte LaneIndex;
        public Vector3D Position3D;  
        public int PlayerIndex;

        /// <summary>
        /// Same cast rule as elsewhere; the buffer is built field by field in declaration order.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleProjectileUpdateEventArgs args = (BattleProjectileUpdateEventArgs) obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.Health);
                serializer.Serialize(ref args.Position);
                serializer.Serialize(ref args.LaneIndex);
                
                // Serialize Position3D
                serializer.Serialize(ref args.Position3D.X);
                serializer.Serialize(ref args.Position3D.Y);
                serializer.Serialize(ref args.Position3D.Z);
                
                // PlayerIndex comes after the position components, so Deserialize also reads it
                // last.
                serializer.Serialize(ref args.PlayerIndex);
                
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleProjectileUpdateEventArgs args = new BattleProjectileUpdateEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.Health);
                serializer.Serialize(ref args.Position);
                serializer.Serialize(ref args.LaneIndex);
                
                // Deserialize Position3D
                serializer.Serialize(ref args.Position3D.X);
                serializer.Serialize(ref args.Position3D.Y);
                serializer.Serialize(ref args.Position3D.Z);
                
                serializer.Serialize(ref args.PlayerIndex);
            }
            return args;
        }
    }

    /// <summary>
    /// Like the projectile update without Health and PlayerIndex: UniqueId, scalar Position,
    /// LaneIndex, then Position3D as X, Y, Z.
    /// </summary>
    public class BattleTrapUpdateEventArgs : EventArgs
    {
        public ushort UniqueId;
        public float Position;
        public byte LaneIndex;
        public Vector3D Position3D;

        /// <summary>
        /// Any change to this order must be made to Deserialize as well, or LaneIndex and the
        /// position components are read out of step.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleTrapUpdateEventArgs args = (BattleTrapUpdateEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.Position);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.Position3D.X);
                serializer.Serialize(ref args.Position3D.Y);
                serializer.Serialize(ref args.Position3D.Z);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleTrapUpdateEventArgs args = new BattleTrapUpdateEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.Position);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.Position3D.X);
                serializer.Serialize(ref args.Position3D.Y);
                serializer.Serialize(ref args.Position3D.Z);
            }
            return args;
        }
    }

    // Represents event arguments containing information about the end result of a battle.
    public class BattleEndedEventArgs : EventArgs
    {
        // Index of the player concerned by the final result
        private int playerIndex;

        // The final result of the battle
        private Domain.Enum.BattleResult result;

        // The type of reward won at the end of the battle
        private Domain.Enum.BattleRewardType rewardType;

        // The amount of reward won at the end of the battle
        private int rewardAmount;

        // The amount of exp earned at the end of the battle
        private int exp;

        // The duration of the battle
        private float duration;

        // Team ID of the winning side
        private byte winningTeam;

        /// <summary>
        /// The properties below pass straight through to the commented fields above with no checks,
        /// so any value, including a negative reward or duration, is stored as given.
        /// </summary>
        public int PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }

        public Domain.Enum.BattleResult Result
        {
            get { return result; }
            set { result = value; }
        }

        public Domain.Enum.BattleRewardType RewardType
        {
            get { return rewardType; }
            set { rewardType = value; }
        }

        public int RewardAmount
        {
            get { return rewardAmount; }
            set { rewardAmount = value; }
        }

        public int Exp
        {
            get { return exp; }
            set { exp = value; }
        }

        public float Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public byte WinningTeam
        {
            get { return winningTeam; }
            set { winningTeam = value; }
        }
    }

    /// <summary>
    /// Write order differs from declaration order: UniqueId, AttackIndex, LanePos, Direction, and
    /// then CurrentState last through SerializeEnum.
    /// </summary>
    public class BattleHeroStateChangeEventArgs : EventArgs
    {
        public ushort UniqueId;
        public Domain.Enum.HeroStatus CurrentState;
        public byte AttackIndex;
        public float LanePos;
        public Vector3D Direction;
        /// <summary>
        /// Direction is written as one Vector3D call, as in the spawn payload, not as three
        /// components.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleHeroStateChangeEventArgs args = (BattleHeroStateChangeEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.AttackIndex);
                serializer.Serialize(ref args.LanePos);
                serializer.Serialize(ref args.Direction);
                serializer.SerializeEnum(ref args.CurrentState);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleHeroStateChangeEventArgs args = new BattleHeroStateChangeEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.AttackIndex);
                serializer.Serialize(ref args.LanePos);
                serializer.Serialize(ref args.Direction);
                serializer.SerializeEnum(ref args.CurrentState);
            }
            return args;
        }
    }

    /// <summary>
    /// Byte layout is UniqueId, CurrentHealth, Position, LaneIndex, PlayerIndex, AttackIndex,
    /// Direction and finally CurrentState, so CurrentState, though declared before Direction, is
    /// written after it.
    /// </summary>
    public class BattleHeroUpdateEventArgs : EventArgs
    {
        public ushort UniqueId;
        /// <summary>
        /// A ushort, so only health values from 0 to 65535 fit here, unlike the int health fields
        /// of Player.
        /// </summary>
        public ushort CurrentHealth;
        public float Position;
        public byte LaneIndex;
        public int PlayerIndex;
        public byte AttackIndex;
        public Domain.Enum.HeroStatus CurrentState;
        public Vector3D Direction;
        public static byte[] Serialize(object obj)
        {
            BattleHeroUpdateEventArgs args = (BattleHeroUpdateEventArgs) obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.CurrentHealth);
                serializer.Serialize(ref args.Position);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.AttackIndex);
                serializer.Serialize(ref args.Direction);
                serializer.SerializeEnum(ref args.CurrentState);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleHeroUpdateEventArgs args = new BattleHeroUpdateEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.CurrentHealth);
                serializer.Serialize(ref args.Position);
                serializer.Serialize(ref args.LaneIndex);
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.AttackIndex);
                serializer.Serialize(ref args.Direction);
                serializer.SerializeEnum(ref args.CurrentState);
            }
            return args;
        }
    }

    /// <summary>
    /// Per-player snapshot with two variable-length float lists. The layout is PlayerIndex, Health,
    /// Mana, Ping, cooldown count and values, TimePassed, combo cooldown count and values, so Ping
    /// and TimePassed do not sit in declaration order.
    /// </summary>
    public class BattleMatchUpdateEventArgs : EventArgs
    {
        public int PlayerIndex;
        public int Health;
        public int Mana;
        /// <summary>
        /// Null is sent as an empty list; after Deserialize both lists are always non-null.
        /// </summary>
        public List<float> CooldownValues;
        public List<float> ComboCooldownValues;
        public ushort Ping;
        public float TimePassed;

        public static byte[] Serialize(object obj)
        {
            BattleMatchUpdateEventArgs args = (BattleMatchUpdateEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.Health);
                serializer.Serialize(ref args.Mana);
                serializer.Serialize(ref args.Ping);
                // Same one-byte count as the projectile target list: null gives 0, and 260
                // cooldowns would be cast to 4, so only the first 4 would be written.
                byte cooldownValCount = (args.CooldownValues == null) ? (byte)0 : (byte)args.CooldownValues.Count;
                serializer.Serialize(ref cooldownValCount);
                for(int i = 0; i < cooldownValCount; i++)
                {
                    float cooldownVal = args.CooldownValues[i];
                    serializer.Serialize(ref cooldownVal);
                }
                // TimePassed sits between the two lists, so a reader has to consume every cooldown
                // value before it reaches TimePassed.
                serializer.Serialize(ref args.TimePassed);
                byte comboCooldownValCount = (args.ComboCooldownValues == null) ? (byte)0 : (byte)args.ComboCooldownValues.Count;
                serializer.Serialize(ref comboCooldownValCount);
                for (int i = 0; i < comboCooldownValCount; i++)
                {
                    float comboCooldownVal = args.ComboCooldownValues[i];
                    serializer.Serialize(ref comboCooldownVal);
                }
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleMatchUpdateEventArgs args = new BattleMatchUpdateEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                // Both counts start at 0 and are overwritten when their byte is read at the
                // matching step below.
                byte cooldownValCount = 0;
                byte comboCooldownValCount = 0;
                serializer.Serialize(ref args.PlayerIndex);
                serializer.Serialize(ref args.Health);
                serializer.Serialize(ref args.Mana);
                serializer.Serialize(ref args.Ping);
                serializer.Serialize(ref cooldownValCount);
                // Sized from the count just read, so the adds in the loop below do not need to
                // grow the list.
                args.CooldownValues = new List<float>(cooldownValCount);
                for (int i = 0; i < cooldownValCount; i++)
                {
                    float cooldownVal = 0;
                    serializer.Serialize(ref cooldownVal);
                    args.CooldownValues.Add(cooldownVal);
                }
                serializer.Serialize(ref args.TimePassed);
                serializer.Serialize(ref comboCooldownValCount);
                args.ComboCooldownValues = new List<float>(comboCooldownValCount);
                for (int i = 0; i < comboCooldownValCount; i++)
                {
                    float comboCooldownVal = 0;
                    serializer.Serialize(ref comboCooldownVal);
                    args.ComboCooldownValues.Add(comboCooldownVal);
                }
            }
            return args;
        }
    }

    /// <summary>
    /// Layout is Type through SerializeEnum, then UniqueId, then PlayerIndex, mirrored by
    /// Deserialize.
    /// </summary>
    public class BattleObjectRemovedEventArgs : EventArgs
    {
        public Domain.Enum.BattleObjectType Type;
        public ushort UniqueId;
        public int PlayerIndex;

        public static byte[] Serialize(object obj)
        {
            BattleObjectRemovedEventArgs args = (BattleObjectRemovedEventArgs)obj;
            using (BinSerializer serializer = new BinSerializer())
            {
                serializer.SerializeEnum(ref args.Type);
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.PlayerIndex);
                return serializer.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            BattleObjectRemovedEventArgs args = new BattleObjectRemovedEventArgs();
            using (BinSerializer serializer = new BinSerializer(arg))
            {
                serializer.SerializeEnum(ref args.Type);
                serializer.Serialize(ref args.UniqueId);
                serializer.Serialize(ref args.PlayerIndex);
            }
            return args;
        }
    }

    // Represents event arguments containing information about a local player's index assigned to.
    public class BattlePlayerIndexAssignedEventArgs : EventArgs
    {
        private int playerIndex;

        public int PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }
    }

    /// <summary>
    /// Carries no data; raising the event is the whole message.
    /// </summary>
    public class BattleResetEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Unlike the other payloads, this one uses System.IO.BinaryWriter, which writes fixed widths
    /// in little-endian order: ushort 2 bytes, two ints 4 each, byte 1, ushort 2 and bool 1, so a
    /// buffer is 14 bytes.
    /// </summary>
    public class BattleHeroHitEventArgs : EventArgs
    {
        public ushort UniqueId;
        public int Damage;
        public int AttackerHeroId;
        public byte AttackIndex;
        public ushort AttackerUniqueId;
        public bool IsImmunity;

        /// <summary>
        /// MemoryStream.ToArray copies only the bytes written, not the stream's whole internal
        /// buffer, so the result has exactly the 14 bytes written.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            BattleHeroHitEventArgs args = (BattleHeroHitEventArgs)obj;
            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(stream);
            writer.Write(args.UniqueId);
            writer.Write(args.Damage);
            writer.Write(args.AttackerHeroId);
            writer.Write(args.AttackIndex);
            writer.Write(args.AttackerUniqueId);
            writer.Write(args.IsImmunity);
            return stream.ToArray();
        }

        /// <summary>
        /// Object initializer assignments run in textual order, so the Read calls consume bytes in
        /// the order Serialize wrote them. A buffer shorter than 14 bytes makes a Read throw
        /// EndOfStreamException, and any extra bytes are ignored.
        /// </summary>
        public static object Deserialize(byte[] arg)
        {
            var stream = new System.IO.MemoryStream(arg);
            var reader = new System.IO.BinaryReader(stream);
            var args = new BattleHeroHitEventArgs
            {
                UniqueId = reader.ReadUInt16(),
                Damage = reader.ReadInt32(),
                AttackerHeroId = reader.ReadInt32(),
                AttackIndex = reader.ReadByte(),
                AttackerUniqueId = reader.ReadUInt16(),
                IsImmunity = reader.ReadBoolean()
            };
            return args;
        }
    }

    /// <summary>
    /// Snapshot lists of heroes, traps and projectiles, each element a small struct. The lists are
    /// created empty at construction, so callers can add to them without a null check.
    /// </summary>
    public class MatchSyncDataArgs : EventArgs
    {
        /// <summary>
        /// Structs are copied when read from a List, so Heroes[i].UniqueId = x does not compile; to
        /// change a field, read the element, edit the copy and assign it back to Heroes[i].
        /// </summary>
        public struct Hero
        {
            public ushort UniqueId;
            public ushort HeroId;
            /// <summary>
            /// PlayerIndex is a short in these three structs, while the event args above use int.
            /// </summary>
            public short PlayerIndex;
            public byte LaneIndex;
            public Domain.Enum.HeroStatus State;
        }

        public struct Trap
        {
            public ushort UniqueId;
            public ushort TrapId;
            public short PlayerIndex;
            public Vector3D WorldPos;
        }

        public struct Projectile
        {
            public ushort UniqueId;
            public ushort ProjectileId;
            public short PlayerIndex;
        }

        public List<Hero> Heroes = new List<Hero>();
        public List<Trap> Traps = new List<Trap>();
        public List<Projectile> Projectiles = new List<Projectile>();

    }
    /// <summary>
    /// Names the hero by UniqueId and gives its player index before and after the change; it has no
    /// byte form in this file.
    /// </summary>
    public class BattleHeroPlayerIndexChangedArgs : EventArgs
    {
        public ushort UniqueId;
        public int OldPlayerIndex;
        public int NewPlayerIndex;
    }
}
