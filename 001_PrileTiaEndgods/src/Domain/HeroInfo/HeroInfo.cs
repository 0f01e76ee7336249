/*
 * Data types describing heroes: their shop listings, unit and skill stats, skin and portrait
 * listings, and the conditions for unlocking them. Most classes are property bags with no logic,
 * filled in and read by other code. The only behaviour is in HeroUnlockConditions, whose two
 * static checks test one requirement object against player records and purchase lists. They can
 * also write what the player has achieved into a second HeroUnlockConditions used as a progress
 * report. Constructors pre-allocate lists and nested objects so these checks can use them without
 * null tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.UserType;
using PrileTia.Helper;
using UnityEngine;

namespace PrileTia.Endgods.Domain.HeroInfo
{
    /// <summary>
    /// Price and availability data for selling one hero. Every property reads and writes its
    /// backing field directly, with no validation, so callers must keep the values consistent
    /// themselves. AvailablesBefore is nullable, unlike the DateTime in the skin and portrait
    /// listings, so it can be left without a value; callers decide what an empty value means.
    /// </summary>
    public class HeroShopInfo
    {
        int m_heroId;
        int m_gold;
        int m_gem;
        int m_buyNowGem;
        int m_giftGem;
        bool m_isLimitedEdition;
        bool m_forceBuy;
        int m_unitAvailables;
        Faction m_faction;
        DateTime? m_availablesBefore;
        bool m_defaultAvailable;
        bool m_defaultUnlocked;

        public int HeroId
        {
            get { return m_heroId; }
            set { m_heroId = value; }
        }
        public Faction Faction
        {
            get { return m_faction; }
            set { m_faction = value; }
        }
        public int Gold
        {
            get { return m_gold; }
            set { m_gold = value; }
        }
        public int Gem
        {
            get { return m_gem; }
            set { m_gem = value; }
        }
        public int BuyNowGem
        {
            get { return m_buyNowGem; }
            set { m_buyNowGem = value; }
        }
        public int GiftGem
        {
            get { return m_giftGem; }
            set { m_giftGem = value; }
        }
        public bool IsLimitedEdition
        {
            get { return m_isLimitedEdition; }
            set { m_isLimitedEdition = value; }
        }
        public bool ForceBuy
        {
            get { return m_forceBuy; }
            set { m_forceBuy = value; }
        }
        public int UnitAvailables
        {
            get { return m_unitAvailables; }
            set { m_unitAvailables = value; }
        }
        public DateTime? AvailablesBefore
        {
            get { return m_availablesBefore; }
            set { m_availablesBefore = value; }
        }
        public bool DefaultAvailable
        {
            get { return m_defaultAvailable; }
            set { m_defaultAvailable = value; }
        }
        public bool DefaultUnlocked
        {
            get { return m_defaultUnlocked; }
            set { m_defaultUnlocked = value; }
        }
    }

    /// <summary>
    /// Push applied by a hit, held as public fields. Nothing here normalises Direction or limits
    /// ForceMagnitude, so the values are used as whoever filled them supplied them.
    /// </summary>
    public class HitForce
    {
        public float ForceMagnitude;
        public Vector3D Direction;
        public HitForceType ForceType;
    }

    /// <summary>
    /// Hero data: unit stats and skills
    /// </summary>
    public class HeroSkillStats
    {
        /// <summary>
        /// Damage applied by this skill; its sign and scaling are left to the battle code that
        /// reads it.
        /// </summary>
        public int Damage;

        public string ClassName;
        public string AnimName;

        public BattleAttackType Type;
        public BattleTargetFilter TargetType;
        public BattleTargetLaneFilter LaneFilterType;
        public float Range; // AttackRange
        public float Cooldown;
        /// <summary>
        /// Created empty by the constructor, so it is non-null unless a caller replaces it with
        /// null.
        /// </summary>
        public List<SkillEffectStats> Effects;

        public int SpawnId;
        public BattleSpawnType SpawnType;

        // for Infusion or Charge types
        public float CycleLength;
        /// <summary>
        /// Hit timings for cycled skills, also created empty by the constructor; an empty list is
        /// the default rather than null.
        /// </summary>
        public List<float> Hits;
        public float ChargeSpeed;

        // for Special Type
        public int MaxUses;

        // for area of effect types
        public float CosArc; // AttackCosArc, 'Half Arc in Cosinus'

        /// <summary>
        /// NeedSort says whether targets should be ordered, and SortCond gives the ordering to use
        /// when they are.
        /// </summary>
        public bool NeedSort;
        public BattleSortCondition SortCond;
        public String OnHitFx;
        public String OnHitSound;
        public bool WontAffectOwnerRotation;

        /// <summary>
        /// Not created by the constructor, so it stays null for skills that apply no push; readers
        /// must check it before use.
        /// </summary>
        public HitForce Force;

        /// <summary>
        /// Untyped key/value bag for settings with no dedicated field; it is null until assigned,
        /// and callers must cast its entries themselves.
        /// </summary>
        public Hashtable Extra;

        /// <summary>
        /// These back the owner-related attack type properties below; both start at the enum's
        /// default value.
        /// </summary>
        BattleAttackType m_ownerImmunity;
        BattleAttackType m_ownerInvisibility;

        public BattleAttackType OwnerImmunity
        {
            get { return m_ownerImmunity; }
            set { m_ownerImmunity = value; }
        }

        public BattleAttackType OwnerInvisibility
        {
            get { return m_ownerInvisibility; }
            set { m_ownerInvisibility = value; }
        }

        /// <summary>
        /// Only the two lists are allocated here; strings, Force and Extra start as null and number
        /// fields start at zero.
        /// </summary>
        public HeroSkillStats()
        {
            Effects = new List<SkillEffectStats>();
            Hits = new List<float>();
        }
    }

    /// <summary>
    /// Sale data for one hero skin, tied to a hero through HeroId. AvailableBefore is a plain
    /// DateTime, so an instance whose date was never set holds DateTime.MinValue rather than an
    /// empty value.
    /// </summary>
    public class HeroSkinShopInfo
    {
        int m_heroSkinId;
        int m_gold;
        int m_gem;
        int m_giftGem;
        bool m_isLimitedEdition;
        int m_unitAvailable;
        DateTime m_availableBefore;
        int m_nameId;
        int m_heroId;

        public int HeroSkinId
        {
            get { return m_heroSkinId; }
            set { m_heroSkinId = value; }
        }
        public int Gold
        {
            get { return m_gold; }
            set { m_gold = value; }
        }
        public int Gem
        {
            get { return m_gem; }
            set { m_gem = value; }
        }
        public int GiftGem
        {
            get { return m_giftGem; }
            set { m_giftGem = value; }
        }
        public bool isLimitedEdition
        {
            get { return m_isLimitedEdition; }
            set { m_isLimitedEdition = value; }
        }
        public int UnitAvailable
        {
            get { return m_unitAvailable; }
            set { m_unitAvailable = value; }
        }
        public DateTime AvailableBefore
        {
            get { return m_availableBefore; }
            set { m_availableBefore = value; }
        }
        public int NameId
        {
            get { return m_nameId; }
            set { m_nameId = value; }
        }
        public int HeroId
        {
            get { return m_heroId; }
            set { m_heroId = value; }
        }
    }

    /// <summary>
    /// Hero stats, combines unit, skills, prefab settings and skins
    /// </summary>
    public class HeroStats
    {
        /// <summary>
        /// Backing fields for the property-style members. Numeric fields start at zero and strings
        /// start as null until a loader assigns them.
        /// </summary>
        int m_heroId;

        int m_health;
        int m_mana;

        float m_speed;
        float m_recharge;

        float m_collisionRadius;

        Faction m_faction;

        string m_heroClass;
        string m_spawnClass;
        string m_moveClass;
        string m_attackClass;
        string m_idleClass;
        string m_deathClass;

        string m_spawnAnim;
        string m_moveAnim;
        string m_idleAnim;
        string m_deathAnim;

        float m_deathDuration;
        float m_spawnDuration;

        /// <summary>
        /// Each entry is a HeroSkillStats describing one skill; the list is created empty in the
        /// constructor.
        /// </summary>
        List<HeroSkillStats> m_skills;

        /// <summary>
        /// Id lists for voices, combos and skins, each created empty by the constructor so they can
        /// be enumerated without a null test.
        /// </summary>
        List<int> m_voiceIds;
        List<int> m_comboIds;
        List<int> m_skinIds;

        /// <summary>
        /// Bundle and prefab names are stored as given; this class does not check that they resolve
        /// to real assets.
        /// </summary>
        string m_bundle;
        string m_prefab;
        
        BattleAttackType m_immunity;
        BattleAttackType m_invisibility;
        BattleSkillEffectType m_effectImmunity;

        int m_targetPriority;
        bool m_noResetPlayerIndexAfterDeath;

        public int HeroId
        {
            get { return m_heroId; }
            set { m_heroId = value; }
        }

        public int Health
        {
            get { return m_health; }
            set { m_health = value; }
        }

        public int Mana
        {
            get { return m_mana; }
            set { m_mana = value; }
        }

        public float Speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public float Recharge
        {
            get { return m_recharge; }
            set { m_recharge = value; }
        }

        public float CollisionRadius
        {
            get { return m_collisionRadius; }
            set { m_collisionRadius = value; }
        }

        public Faction Faction
        {
            get { return m_faction; }
            set { m_faction = value; }
        }

        public string HeroClass
        {
            get { return m_heroClass; }
            set { m_heroClass = value; }
        }

        public string SpawnClass
        {
            get { return m_spawnClass; }
            set { m_spawnClass = value; }
        }

        public string MoveClass
        {
            get { return m_moveClass; }
            set { m_moveClass = value; }
        }

        public string AttackClass
        {
            get { return m_attackClass; }
            set { m_attackClass = value; }
        }

        public string IdleClass
        {
            get { return m_idleClass; }
            set { m_idleClass = value; }
        }

        public string DeathClass
        {
            get { return m_deathClass; }
            set { m_deathClass = value; }
        }

        public string SpawnAnim
        {
            get { return m_spawnAnim; }
            set { m_spawnAnim = value; }
        }

        public string MoveAnim
        {
            get { return m_moveAnim; }
            set { m_moveAnim = value; }
        }

        public string IdleAnim
        {
            get { return m_idleAnim; }
            set { m_idleAnim = value; }
        }

        public string DeathAnim
        {
            get { return m_deathAnim; }
            set { m_deathAnim = value; }
        }

        public float DeathDuration
        {
            get { return m_deathDuration; }
            set { m_deathDuration = value; }
        }

        public float SpawnDuration
        {
            get { return m_spawnDuration; }
            set { m_spawnDuration = value; }
        }

        public List<HeroSkillStats> Skills
        {
            get { return m_skills; }
            set { m_skills = value; }
        }

        public List<int> VoiceIds
        {
            get { return m_voiceIds; }
            set { m_voiceIds = value; }
        }

        public List<int> ComboIds
        {
            get { return m_comboIds; }
            set { m_comboIds = value; }
        }

        public List<int> SkinIds
        {
            get { return m_skinIds; }
            set { m_skinIds = value; }
        }

        public string Bundle
        {
            get { return m_bundle; }
            set { m_bundle = value; }
        }

        public string Prefab
        {
            get { return m_prefab; }
            set { m_prefab = value; }
        }

        /// <summary>
        /// These are public fields rather than properties, so they do not appear beside the backing
        /// fields above; they keep their zero or default values until assigned.
        /// </summary>
        public HeroShapeType ShapeType;
        public float LifeTime;
        public float HalfWidth;
        public bool NoLaneCheck;

        public BattleAttackType Immunity
        {
            get { return m_immunity; }
            set { m_immunity = value; }
        }

        public BattleAttackType Invisibility
        {
            get { return m_invisibility; }
            set { m_invisibility = value; }
        }

        public BattleSkillEffectType EffectImmunity
        {
            get { return m_effectImmunity; }
            set { m_effectImmunity = value; }
        }

        public float SpawnOffsetFromOwner;
        public int TargetPriority
        {
            get { return m_targetPriority; }
            set { m_targetPriority = value; }
        }

        public bool NoResetPlayerIndexAfterDeath
        {
            get { return m_noResetPlayerIndexAfterDeath; }
            set { m_noResetPlayerIndexAfterDeath = value; }
        }

        /// <summary>
        /// Free-form extra data, null by default like HeroSkillStats.Extra.
        /// </summary>
        public Hashtable Extra;

        /// <summary>
        /// The lists are assigned through their property setters, which here simply store to the
        /// backing fields.
        /// </summary>
        public HeroStats()
        {
            Skills = new List<HeroSkillStats>();

            VoiceIds = new List<int>();
            ComboIds = new List<int>();
            SkinIds = new List<int>();
        }
    }

    /// <summary>
    /// Requirements a hero needs before it can be unlocked. The same type serves two roles: it
    /// holds the required values when passed as _conditions, and it receives the player's current
    /// values when passed as _progress.
    /// </summary>
    public class HeroUnlockConditions
    {
        int m_heroId;
		RequiredPlayerLevelInfo m_requiredPlayerLevelInfo;
        RequiredHeroInfo m_requiredHeroInfo;

        public int HeroId
        {
            get { return m_heroId; }
            set { m_heroId = value; }
        }
        public RequiredPlayerLevelInfo ReqPlayerLevelInfo
        {
            get { return m_requiredPlayerLevelInfo; }
            set { m_requiredPlayerLevelInfo = value; }
        }
        public RequiredHeroInfo ReqHeroInfo
        {
            get { return m_requiredHeroInfo; }
            set { m_requiredHeroInfo = value; }
        }

        
        /// <summary>
        /// Both nested objects are allocated so that the static checks can read
        /// _conditions.ReqPlayerLevelInfo and write _progress.ReqHeroInfo without null checks.
        /// Replacing either one with null through its setter would make those checks throw.
        /// </summary>
        public HeroUnlockConditions()
        {
			m_requiredPlayerLevelInfo = new RequiredPlayerLevelInfo();
            m_requiredHeroInfo = new RequiredHeroInfo();
        }

        // check RequiredPlayerLevelInfo conditions
        public static bool HasFulfill_ReqPlayerLevelInfo(HeroUnlockConditions _conditions, ref HeroUnlockConditions _progress, 
            HistoryRecord _record, GameInfo _gameInfo)
        {
            // Starts as true, so the check passes unless the level comparison below fails.
            bool result = true;
            RequiredPlayerLevelInfo reqPlayerLevelInfo = _conditions.ReqPlayerLevelInfo;
            // Any Faction value not handled by the switch leaves the level at zero, so only a
            // required level of zero or less can pass in that case.
            int playerLevel = 0;
            switch (reqPlayerLevelInfo.Faction)
            {
                case Faction.HEAVEN:
                    playerLevel = _record.HeavenLevel;
                    break;
                case Faction.HELL:
                    playerLevel = _record.HellLevel;
                    break;
                case Faction.NONE:
                    // NONE takes the better of the two faction levels. For example, with
                    // HeavenLevel 7 and HellLevel 4 the player counts as level 7, so a requirement
                    // of 5 passes and a requirement of 8 fails.
                    playerLevel = _record.HellLevel > _record.HeavenLevel ? _record.HellLevel : _record.HeavenLevel;
                    break;
            }

            // Writes the player's actual level into the progress object's ReqPlayerLevel field, so
            // callers can show current against required. A null _progress skips this recording and
            // does not affect the result.
            if (_progress != null)
                _progress.ReqPlayerLevelInfo.ReqPlayerLevel = playerLevel;

            // if faction level requirement not fulfilled
            if (playerLevel < reqPlayerLevelInfo.ReqPlayerLevel)
            {
                result = false;
            }

            return result;
        }

        // check RequiredHeroInfo conditions
        public static bool HasFulfill_ReqHeroInfo(HeroUnlockConditions _conditions, ref HeroUnlockConditions _progress, 
            GameInfo _gameInfo)
        {
            // Starts as true, so an empty HeroReqIds list always passes.
            bool result = true;
            RequiredHeroInfo requiredHeroInfo = _conditions.ReqHeroInfo;

            // The progress list is cleared first so that repeated calls rebuild it instead of
            // adding duplicates.
            if (_progress != null)
                _progress.ReqHeroInfo.HeroReqIds.Clear();

            // check that each required hero has been purchased
            for (int id = 0; id < requiredHeroInfo.HeroReqIds.Count; id++)
            {
                // Purchased heroes are looked up by the hero id's string form, so the purchase
                // dictionaries must use keys that match int.ToString().
                string key = requiredHeroInfo.HeroReqIds[id].ToString();

                switch (requiredHeroInfo.Faction)
                {
                    case Faction.HEAVEN:
                        if (!_gameInfo.HeavenHeroesPurchased.ContainsKey(key))
                        {
                            result = false;
                            // Skips the progress Add below, so ids the player has not bought are
                            // left out of _progress.
                            continue;
                        }
                        break;
                    case Faction.HELL:
                        if (!_gameInfo.HellHeroesPurchased.ContainsKey(key))
                        {
                            result = false;
                            continue;
                        }
                        break;
                    case Faction.NONE:
                        // With NONE a purchase in either faction satisfies the requirement.
                        if (!(_gameInfo.HeavenHeroesPurchased.ContainsKey(key) || _gameInfo.HellHeroesPurchased.ContainsKey(key)))
                        {
                            result = false;
                            continue;
                        }
                        break;
                }

                // Reached only for owned heroes, or for any Faction value the switch does not
                // handle, in which case the id counts as owned without any lookup. Example:
                // required ids 3 and 8 under HEAVEN, with only "3" purchased, gives a progress
                // list containing 3 and a result of false.
                if (_progress != null)
                    _progress.ReqHeroInfo.HeroReqIds.Add(requiredHeroInfo.HeroReqIds[id]);
            }

            // True only if every required id was found in the purchase lists selected by the
            // faction.
            return result;
        }
    }
    
    /// <summary>
    /// Sale data for a player portrait, following the same price and availability layout as the
    /// skin listing, with a picture name in place of the hero link.
    /// </summary>
    public class PortraitShopInfo
    {
        int m_portraitId;
        int m_gold;
        int m_gem;
        int m_giftGem;
        bool m_isLimitedEdition;
        int m_unitAvailable;
        DateTime m_availableBefore;
        string m_productPic;

        public int PortraitId
        {
            get { return m_portraitId; }
            set { m_portraitId = value; }
        }
        public int Gold
        {
            get { return m_gold; }
            set { m_gold = value; }
        }
        public int Gem
        {
            get { return m_gem; }
            set { m_gem = value; }
        }
        public int GiftGem
        {
            get { return m_giftGem; }
            set { m_giftGem = value; }
        }
        public bool isLimitedEdition
        {
            get { return m_isLimitedEdition; }
            set { m_isLimitedEdition = value; }
        }
        public int UnitAvailable
        {
            get { return m_unitAvailable; }
            set { m_unitAvailable = value; }
        }
        public DateTime AvailableBefore
        {
            get { return m_availableBefore; }
            set { m_availableBefore = value; }
        }
        public string ProductPic
        {
            get { return m_productPic; }
            set { m_productPic = value; }
        }
    }

    /// <summary>
    /// The heroes that must already be bought, and the faction whose purchases count toward that
    /// requirement.
    /// </summary>
    public class RequiredHeroInfo
    {
        Faction m_faction;
        List<int> m_heroReqIds;

        public Faction Faction
        {
            get { return m_faction; }
            set { m_faction = value; }
        }

        public List<int> HeroReqIds
        {
            get { return m_heroReqIds; }
            set { m_heroReqIds = value; }
        }

        /// <summary>
        /// The list is created here because HasFulfill_ReqHeroInfo iterates it on the conditions
        /// object and clears it on the progress object without a null check.
        /// </summary>
        public RequiredHeroInfo()
        {
            m_heroReqIds = new List<int>();
        }
    }

    /// <summary>
    /// The level a player must reach, and which faction's level is measured.
    /// HasFulfill_ReqPlayerLevelInfo also writes the player's current level into ReqPlayerLevel on
    /// the progress copy.
    /// </summary>
    public class RequiredPlayerLevelInfo
    {
        int m_reqPlayerLevel;
        Faction m_faction;

        public int ReqPlayerLevel
        {
            get { return m_reqPlayerLevel; }
            set { m_reqPlayerLevel = value; }
        }

        public Faction Faction
        {
            get { return m_faction; }
            set { m_faction = value; }
        }
    }
}
