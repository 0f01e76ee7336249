/*
 * Records a battle's events with their times, stores them as JSON and plays them back on a clock.
 * Init subscribes one handler per match event, and each handler stamps the event args with the
 * match's time since battle start and appends them through AddEntry. AddEntry keeps ReplayEntries
 * and Events as parallel lists. SaveToTextFiles writes the whole object with type names so the
 * untyped Events list can be rebuilt, and ReadTextReplay checks every type name against an allowed
 * set before deserialising. Advance, IsFinished and Rewind then walk the recorded events by time
 * with a private cursor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrileTia.Endgods.BattleLogic
{
    /// <summary>
    /// This class purpose is to store what happened in a battle to replay it later.
    /// </summary>
    public class Replay
    {
        public bool IsSinglePlayer;
        public int SinglePlayerGameType;
        public int MapId;
        /// <summary>
        /// Holds one timestamp per recorded event: entry i belongs to Events[i], and both lists
        /// grow together in AddEntry.
        /// </summary>
        public List<Entry> ReplayEntries; 
        //housekeeping
        public List<object> Events;
        public List<Player> Players;
        public List<ReplayPlayer> ReplayPlayers;
        public int MyIndex;
        /// <summary>
        /// Set by Init. Every handler reads its clock to stamp events.
        /// </summary>
        IMatch _match;
        /// <summary>
        /// Playback cursor: the clock and the index of the next unplayed event. As private fields
        /// they are not written under default Json.NET settings, so a loaded replay starts at time
        /// zero.
        /// </summary>
        float _curTime;
        int _nextEventIndex;

        public Replay()
        {
            ReplayEntries = new List<Entry>();
            Events = new List<object>();
            Players = new List<Player>();
            ReplayPlayers = new List<ReplayPlayer>();
        }

        public struct Entry
        {
            public float Time;
        }

        /// <summary>
        /// Because this is a struct, AddReplayPlayer copies it into the list, so later edits to the
        /// caller's copy are not seen here.
        /// </summary>
        public struct ReplayPlayer
        {
            public long UID;
            public string NickName;
            public string BattleTag;
            public string AvatarSprite;
            public int AvatarId;
            public int PlayerIndex;
            public Deck Deck;
            public Dictionary<string, object> Extra;
        }
        
        /// <summary>
        /// Subscribes every recorder to the match's events. Calling this twice would subscribe them
        /// again and record each event twice.
        /// </summary>
        public void Init(IMatch match)
        {
            _match = match;
            _match.BattleHeroSpawnSucceed += OnBattleHeroSpawnSucceed;
            _match.BattleHeroSpawnFailed += OnBattleHeroSpawnFailed;
            _match.BattleHeroUpdated += OnBattleHeroUpdated;
            _match.BattleReady += OnBattleReady;
            _match.BattleStarted += OnBattleStarted;
            _match.BattlePaused += OnBattlePaused;
            _match.BattleEnded += OnBattleEnded;
            _match.BattleReset += OnBattleReset;
            _match.BattleUpdated += OnBattleUpdated;
            _match.BattleObjectRemoved += OnBattleObjectRemoved;
            _match.BattleProjectileSpawned += OnBattleProjectileSpawned;
            _match.BattleProjectileUpdated += OnBattleProjectileUpdated;
            _match.BattleTrapUpdated += OnBattleTrapUpdated;
            _match.BattleProjectileHit += OnBattleProjectileHit;
            _match.BattleEffectApplied += OnBattleEffectApplied;
            _match.BattleEffectRemoved += OnBattleEffectRemoved;
            _match.BattleHeroStateChanged += OnBattleHeroStateChanged;
            _match.BattleTrapSpawned += OnBattleTrapSpawned;
            _match.BattleArtifactHit += OnBattleArtifactHit;
            _match.BattleHeroHit += OnBattleHeroHit;
        }
        
        /// <summary>
        /// Each handler below does the same thing: it stamps the event args with the match's time
        /// since battle start and appends them.
        /// </summary>
        void OnBattleHeroUpdated(object sender, BattleHeroUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleReady(object sender, BattleReadyEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleStarted(object sender, BattleStartedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattlePaused(object sender, BattlePausedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleEnded(object sender, BattleEndedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleReset(object sender, BattleResetEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }
        
        void OnBattleUpdated(object sender, BattleMatchUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }
        
        void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleProjectileSpawned(object sender, BattleProjectileSpawnedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleProjectileUpdated(object sender, BattleProjectileUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleTrapUpdated(object sender, BattleTrapUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleProjectileHit(object sender, BattleProjectileHitEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleEffectApplied(object sender, BattleEffectAppliedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleEffectRemoved(object sender, BattleEffectRemovedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleHeroStateChanged(object sender, BattleHeroStateChangeEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleTrapSpawned(object sender, BattleTrapSpawnedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleHeroHit(object sender, BattleHeroHitEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleHeroSpawnFailed(object sender, BattleHeroSpawnFailedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        void OnBattleHeroSpawnSucceed(object sender, BattleHeroSpawnSucceedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        /// <summary>
        /// Appending to both lists in one step keeps their indices aligned, which Advance depends
        /// on. Entries keep arrival order, so playback is in time order only if the match clock
        /// never goes back.
        /// </summary>
        void AddEntry(float time, Type type, EventArgs args)
        {
            var entry = new Entry
            {
                Time = time,
            };
            ReplayEntries.Add(entry);
            Events.Add(args);
        }

        public void SaveToTextFiles(string path)
        {
            // Auto type-name handling writes a $type marker where the runtime type differs from
            // the declared one, so each object in Events can be rebuilt as its concrete event args
            // type. DefaultValueHandling.Ignore leaves out zero, false and null values, which read
            // back as the same defaults.
            File.WriteAllText(path,JsonConvert.SerializeObject(this,Formatting.Indented,
                new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }));
        }

        public static Replay ReadTextReplay(string path)
        {
            var text = File.ReadAllText(path);
            // Every $type in the text is checked before deserialising, so a disallowed type name
            // throws JsonSerializationException before any object is built from it.
            CheckTypeNames(JToken.Parse(text));
            var objects = JsonConvert.DeserializeObject<Replay>(text, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
            return objects;
        }

        /// <summary>
        /// Walks every property at any depth. A $type whose value is not a string, cannot be
        /// resolved by Type.GetType, or fails IsReplayType rejects the whole file. A non-container
        /// token such as a bare number has no properties and passes.
        /// </summary>
        static void CheckTypeNames(JToken token)
        {
            var container = token as JContainer;
            if (container == null) return;
            foreach (var property in container.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type") continue;
                var name = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                var type = name == null ? null : Type.GetType(name, false);
                if (type == null || !IsReplayType(type))
                    throw new JsonSerializationException("Type specified in JSON '" + name + "' is not allowed in a replay.");
            }
        }

        /// <summary>
        /// Allows arrays of allowed types, plus generic types whose arguments are all allowed and
        /// whose definition shares List&lt;&gt;'s namespace and assembly. Also allowed are
        /// primitives, enums, string, decimal, DateTime, Guid and any type from the assemblies of
        /// Replay, Player, Deck or the battle event args. For example,
        /// List&lt;BattleHeroHitEventArgs&gt; passes because its argument comes from the event args
        /// assembly and List&lt;&gt; is accepted.
        /// </summary>
        static bool IsReplayType(Type type)
        {
            if (type.IsArray)
                return IsReplayType(type.GetElementType());
            if (type.IsGenericType)
            {
                foreach (var argument in type.GetGenericArguments())
                {
                    if (!IsReplayType(argument))
                        return false;
                }
                // A generic definition outside List<>'s namespace falls through to the checks
                // below, so it passes only if it comes from one of the listed assemblies.
                type = type.GetGenericTypeDefinition();
                if (type.Namespace == typeof(List<>).Namespace && type.Assembly == typeof(List<>).Assembly)
                    return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid))
                return true;
            var assembly = type.Assembly;
            return assembly == typeof(Replay).Assembly || assembly == typeof(Player).Assembly
                || assembly == typeof(Deck).Assembly || assembly == typeof(BattleReadyEventArgs).Assembly;
        }

        public void AddPlayer(Player player)
        {
            Players.Add(player);
        }

        public void AddReplayPlayer(ReplayPlayer replayPlayer)
        {
            ReplayPlayers.Add(replayPlayer);
        }

        /// <summary>
        /// Moves the playback clock on by deltaTime and returns the events recorded up to the new
        /// time, in the order they happened.
        /// </summary>
        public List<object> Advance(float deltaTime)
        {
            // An event is due when its time is at or before the new clock. With times 0.5, 1.0 and
            // 1.25, Advance(1.0) from the start returns the first two, and Advance(0.25) then
            // returns the third. A negative deltaTime moves the clock back but never re-emits
            // events, since the index only grows.
            _curTime += deltaTime;
            var due = new List<object>();
            // The loop stops at the first later entry, so it relies on times being stored in
            // non-decreasing order and on both lists having the same length.
            while (_nextEventIndex < Events.Count && ReplayEntries[_nextEventIndex].Time <= _curTime)
            {
                due.Add(Events[_nextEventIndex]);
                _nextEventIndex++;
            }
            return due;
        }

        /// <summary>
        /// True once every recorded event has been played back.
        /// </summary>
        public bool IsFinished()
        {
            return _nextEventIndex >= Events.Count;
        }

        public float GetCurrentTime()
        {
            return _curTime;
        }

        /// <summary>
        /// Puts the playback back at the start.
        /// </summary>
        public void Rewind()
        {
            // Only the cursor is reset. The recorded events stay, so the replay can be played
            // again.
            _curTime = 0;
            _nextEventIndex = 0;
        }
    }
}
