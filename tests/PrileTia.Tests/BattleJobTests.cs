/*
 * Tests the battle library end to end through its public classes, one test per job: a local match,
 * event codecs, replays, tokens and data loading. PlayKnightAgainstGrunt builds and plays one
 * fixed match. The match test and the replay test both call it, so both check the same battle. The
 * codec test is a theory: CodecNames turns each key of the static Codecs table into a separate
 * case, and each case looks up its sample and its two codec functions by that key. The data test
 * writes JSON files to a fresh temp folder, loads them, and then feeds the loaded hero condition
 * into the unlock checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Security.Token;
using PrileTia.Endgods.UserType;
using Xunit;
using static PrileTia.Tests.BattleTestData;
using CodecCase = System.Tuple<object, System.Func<object, byte[]>, System.Func<byte[], object>>;

namespace PrileTia.Tests
{
    /// <summary>
    /// One test per job of the battle library, driven through its own classes as a caller joins
    /// them.
    /// </summary>
    public class BattleJobTests
    {
        #region Local match

        /// <summary>
        /// Player 0's knight kills player 1's grunt where they meet, walks on and breaks player 1's
        /// artifact (30 health, 10 a hit), so player 0 wins.
        /// </summary>
        static Match PlayKnightAgainstGrunt(out EventLog log, Replay replay = null)
        {
            // Hero id 1 with the -40 hero damage and -10 artifact damage that the hit and artifact
            // assertions expect; the grunt below is hero id 2 with -15.
            var knight = Fighter(1, 100, -40, -10);
            var grunt = Fighter(2, 60, -15, -10);
            var match = NewMatch(new[] { knight, grunt });
            // Init is called before the log and Start, so the replay is tied to the match before
            // any of the battle events it later holds are raised.
            if (replay != null)
                replay.Init(match);
            log = new EventLog(match);
            // Artifact health 30 means three of the knight's -10 artifact hits empty it (30 → 20 →
            // 10 → 0), which matches the three artifact hit events and player 1 ending at 0
            // health.
            Start(match, new List<HeroStats> { knight }, new List<HeroStats> { grunt }, health: 30);
            // Player 0 spawns first, so spawns[0] in the test is the knight and spawns[1] is the
            // grunt, as the HeroId order {1, 2} asserts.
            match.Spawn(0, 0, 0, false, default(Vector3D));
            match.Spawn(1, 0, 0, false, default(Vector3D));
            // Gives the match 60 seconds of simulation, enough for the fight, the walk and three
            // artifact hits, so the match reaches Ended.
            Run(match, 60f);
            return match;
        }

        [Fact]
        public void LocalMatch_PlaysToAWinner()
        {
            EventLog log;
            var match = PlayKnightAgainstGrunt(out log);

            // Unique ids are read from the spawn events because the hit, state and removal events
            // name heroes by unique id, not by hero id.
            var spawns = log.Of<BattleHeroSpawnSucceedEventArgs>();
            Assert.Equal(new ushort[] { 1, 2 }, spawns.Select(e => e.HeroId));
            ushort knightId = spawns[0].UniqueId, gruntId = spawns[1].UniqueId;

            // Damage arrives as a negative number, as it was given to Fighter.
            Assert.Contains(log.Of<BattleHeroHitEventArgs>(), e => e.UniqueId == gruntId && e.AttackerUniqueId == knightId && e.Damage == -40);
            Assert.Contains(log.Of<BattleHeroHitEventArgs>(), e => e.UniqueId == knightId && e.AttackerUniqueId == gruntId && e.Damage == -15);
            var gruntStates = log.Of<BattleHeroStateChangeEventArgs>().Where(e => e.UniqueId == gruntId).Select(e => e.CurrentState).ToList();
            // Distinct keeps the first occurrence of each state in order, so this checks that the
            // grunt was seen moving, then attacking, then dead, however many events repeat each
            // state.
            Assert.Equal(new[] { HeroStatus.Move, HeroStatus.Attacking, HeroStatus.Dead }, gruntStates.Distinct());
            Assert.Contains(log.Of<BattleObjectRemovedEventArgs>(), e => e.Type == BattleObjectType.Hero && e.UniqueId == gruntId);

            var artifactHits = log.Of<BattleArtifactHitEventArgs>();
            // Exactly three hits: one more would have gone below the 30 artifact health set in the
            // helper.
            Assert.Equal(3, artifactHits.Count);
            Assert.All(artifactHits, e => Assert.True(e.PlayerIndex == 1 && e.Damage == -10));

            var ends = log.Of<BattleEndedEventArgs>();
            // One ended event per player, each with its own result.
            Assert.Equal(2, ends.Count);
            Assert.Contains(ends, e => e.PlayerIndex == 0 && e.Result == BattleResult.Win && e.WinningTeam == 0);
            Assert.Contains(ends, e => e.PlayerIndex == 1 && e.Result == BattleResult.Lose);
            // The clock is read after Run returns, so this ties each event's Duration to the time
            // the match reports once it has ended.
            Assert.All(ends, e => Assert.Equal(match.GetTimeSinceBattleStart(), e.Duration));
            Assert.Equal(MatchStatus.Ended, match.Status);
            Assert.Equal(0, match.Players[1].CurrentHealth);
            Assert.True(match.Players[0].CurrentHealth > 0);
        }

        #endregion

        #region Event codecs

        /// <summary>
        /// Maps a case name to its sample, serializer and deserializer. Each sample sets fields
        /// away from their defaults where it can, so a field the codec drops or mixes up changes
        /// the result. The list and null-date entries also cover collections and an absent
        /// AvailableBefore.
        /// </summary>
        static readonly Dictionary<string, CodecCase> Codecs = new Dictionary<string, CodecCase>
        {
            { "HeroSpawnSucceed", Codec(new BattleHeroSpawnSucceedEventArgs { UniqueId = 7, HeroId = 12, LaneIndex = 2, PlayerIndex = 1, IsCombo = true, ComboId = 3, Position = new Vector3D(1.5f, 2, -3), State = HeroStatus.Stun, SpawnedByPlayer = true },
                BattleHeroSpawnSucceedEventArgs.Serialize, BattleHeroSpawnSucceedEventArgs.Deserialize) },
            { "EffectRemoved", Codec(new BattleEffectRemovedEventArgs { Type = BattleSkillEffectType.Knockback, TargetId = 9, SpeedMultiplier = 0.75f },
                BattleEffectRemovedEventArgs.Serialize, BattleEffectRemovedEventArgs.Deserialize) },
            { "EffectApplied", Codec(new BattleEffectAppliedEventArgs { TargetId = 11, OriginHeroId = 12, OriginAttackIndex = 13, OriginEffectIndex = 14, AttackerUniqueId = 15 },
                BattleEffectAppliedEventArgs.Serialize, BattleEffectAppliedEventArgs.Deserialize) },
            { "ArtifactHit", Codec(new BattleArtifactHitEventArgs { LaneIndex = 2, PlayerIndex = 1, DamageType = 7, Damage = -30, TeamIndex = 3 },
                BattleArtifactHitEventArgs.Serialize, BattleArtifactHitEventArgs.Deserialize) },
            { "ProjectileHit", Codec(new BattleProjectileHitEventArgs { UniqueId = 70000, TypeId = 4 },
                BattleProjectileHitEventArgs.Serialize, BattleProjectileHitEventArgs.Deserialize) },
            { "ProjectileSpawned", Codec(new BattleProjectileSpawnedEventArgs { UniqueId = 21, ProjectileTypeId = 22, LaneIndex = 1, PlayerIndex = 2, IsOnLane = true, OwnerId = 23,
                    TargetIds = new List<ushort> { 5, 6, 7 }, WorldPosition = new Vector3D(1, 2, 3), TargetPosition = new Vector3D(4, 5, 6) },
                BattleProjectileSpawnedEventArgs.Serialize, BattleProjectileSpawnedEventArgs.Deserialize) },
            { "TrapSpawned", Codec(new BattleTrapSpawnedEventArgs { UniqueId = 31, TrapId = 32, LaneIndex = 2, PlayerIndex = 1, IsOnLane = true, OwnerId = 33, WorldPos = new Vector3D(-1, 0.5f, 9) },
                BattleTrapSpawnedEventArgs.Serialize, BattleTrapSpawnedEventArgs.Deserialize) },
            { "ProjectileUpdate", Codec(new BattleProjectileUpdateEventArgs { UniqueId = 41, Health = 42, Position = 0.25f, LaneIndex = 1, Position3D = new Vector3D(1, 2, 3), PlayerIndex = 2 },
                BattleProjectileUpdateEventArgs.Serialize, BattleProjectileUpdateEventArgs.Deserialize) },
            { "TrapUpdate", Codec(new BattleTrapUpdateEventArgs { UniqueId = 51, Position = 0.5f, LaneIndex = 2, Position3D = new Vector3D(3, 2, 1) },
                BattleTrapUpdateEventArgs.Serialize, BattleTrapUpdateEventArgs.Deserialize) },
            { "HeroStateChange", Codec(new BattleHeroStateChangeEventArgs { UniqueId = 61, CurrentState = HeroStatus.Attacking, AttackIndex = 2, LanePos = 0.3f, Direction = new Vector3D(0, 0, 1) },
                BattleHeroStateChangeEventArgs.Serialize, BattleHeroStateChangeEventArgs.Deserialize) },
            { "HeroUpdate", Codec(new BattleHeroUpdateEventArgs { UniqueId = 71, CurrentHealth = 900, Position = 0.6f, LaneIndex = 1, PlayerIndex = 2, AttackIndex = 3, CurrentState = HeroStatus.Stun, Direction = new Vector3D(1, 0, 0) },
                BattleHeroUpdateEventArgs.Serialize, BattleHeroUpdateEventArgs.Deserialize) },
            { "MatchUpdate", Codec(new BattleMatchUpdateEventArgs { PlayerIndex = 1, Health = 80, Mana = 7, CooldownValues = new List<float> { 0.5f, 1.25f }, ComboCooldownValues = new List<float> { 3f }, Ping = 40, TimePassed = 12.5f },
                BattleMatchUpdateEventArgs.Serialize, BattleMatchUpdateEventArgs.Deserialize) },
            { "ObjectRemoved", Codec(new BattleObjectRemovedEventArgs { Type = BattleObjectType.Trap, UniqueId = 81, PlayerIndex = 1 },
                BattleObjectRemovedEventArgs.Serialize, BattleObjectRemovedEventArgs.Deserialize) },
            { "HeroHit", Codec(new BattleHeroHitEventArgs { UniqueId = 91, Damage = -25, AttackerHeroId = 12, AttackIndex = 1, AttackerUniqueId = 92, IsImmunity = true },
                BattleHeroHitEventArgs.Serialize, BattleHeroHitEventArgs.Deserialize) },
            { "LatestPriceHero", Codec(new GetLatestPriceHeroResponse { LatestHeroPriceInfos = new List<HeroPriceInfo>
                    {
                        new HeroPriceInfo { HeroId = 1, Gold = 100, Gem = 5, BuyNowGem = 7, GiftGem = 3, isLimitedEdition = true, UnitAvailable = 9, AvailableBefore = new DateTime(2016, 3, 1, 10, 0, 0, DateTimeKind.Utc) },
                        new HeroPriceInfo { HeroId = 2, Gold = 200, Gem = 6, BuyNowGem = 8, GiftGem = 4, UnitAvailable = 1, AvailableBefore = null }
                    } },
                GetLatestPriceHeroResponse.Serialize, GetLatestPriceHeroResponse.Deserialize) },
            { "LatestPriceItem", Codec(new GetLatestPriceItemResponse { itemType = ItemType.SKIN, LatestItemPriceInfos = new List<ItemPriceInfo>
                    {
                        new ItemPriceInfo { ItemId = 4, Gold = 10, Gem = 2, GiftGem = 1, isLimitedEdition = true, UnitAvailable = 3, AvailableBefore = new DateTime(2017, 5, 6, 7, 8, 9, DateTimeKind.Utc) },
                        new ItemPriceInfo { ItemId = 5, Gold = 20, Gem = 3, GiftGem = 2, UnitAvailable = 0, AvailableBefore = new DateTime(2018, 1, 2, 0, 0, 0, DateTimeKind.Utc) }
                    } },
                GetLatestPriceItemResponse.Serialize, GetLatestPriceItemResponse.Deserialize) },
        };

        /// <summary>
        /// Packs the three parts into a tuple. Item1 is the sample, Item2 turns it into bytes, and
        /// Item3 turns the bytes back into an object.
        /// </summary>
        static CodecCase Codec(object sample, Func<object, byte[]> serialize, Func<byte[], object> deserialize)
        {
            return Tuple.Create(sample, serialize, deserialize);
        }

        /// <summary>
        /// Each yielded row holds one key, so xUnit runs and reports every codec as its own case
        /// under a readable name.
        /// </summary>
        public static IEnumerable<object[]> CodecNames()
        {
            return Codecs.Keys.Select(k => new object[] { k });
        }

        /// <summary>
        /// Every field a codec puts on the wire comes back with its value. The spawn message's
        /// CommandIndex and IsBoss are not on the wire, so the sample leaves them at default.
        /// </summary>
        [Theory]
        [MemberData(nameof(CodecNames))]
        public void EventCodec_GivesBackTheEvent(string name)
        {
            var codec = Codecs[name];
            // Round trip: the sample's bytes are fed straight back into its own deserializer.
            var back = codec.Item3(codec.Item2(codec.Item1));

            // IsType checks for the exact type, so returning a base or sibling event type fails.
            Assert.IsType(codec.Item1.GetType(), back);
            // Comparing Json.NET output covers every public member at once. A field that is not on
            // the wire would come back at its default, so the sample must leave such fields at
            // default.
            Assert.Equal(JsonConvert.SerializeObject(codec.Item1), JsonConvert.SerializeObject(back));
        }

        #endregion

        #region Replays

        [Fact]
        public void Replay_SavedAndReadBack_HasTheSameEvents()
        {
            var replay = new Replay { MapId = 1 };
            EventLog log;
            // Passing the replay makes the helper call Init before the match starts.
            var match = PlayKnightAgainstGrunt(out log, replay);
            replay.AddPlayer(match.Players[0]);
            replay.AddPlayer(match.Players[1]);
            replay.AddReplayPlayer(new Replay.ReplayPlayer { UID = 42, NickName = "Ann", PlayerIndex = 0,
                Deck = new Deck { Faction = Faction.HELL, SelectedHeroes = new List<int> { 1 } } });
            Assert.Equal(MatchStatus.Ended, match.Status);
            // Checks that the replay recorded the battle, so the comparisons after reading it back
            // are not made over an empty list.
            Assert.Contains(replay.Events, e => e is BattleArtifactHitEventArgs);

            // A Guid in "N" format (32 hex digits) makes the file name unique, so parallel test
            // runs do not share a file.
            var path = Path.Combine(Path.GetTempPath(), "priletia-replay-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                replay.SaveToTextFiles(path);
                var back = Replay.ReadTextReplay(path);

                // Sequence equality also checks the counts, so the index loop below cannot run
                // past the end of back.Events.
                Assert.Equal(replay.Events.Select(e => e.GetType()), back.Events.Select(e => e.GetType()));
                for (int i = 0; i < replay.Events.Count; i++)
                    Assert.Equal(JsonConvert.SerializeObject(replay.Events[i]), JsonConvert.SerializeObject(back.Events[i]));
                // Entry times must survive the text format as well as the events themselves.
                Assert.Equal(replay.ReplayEntries.Select(e => e.Time), back.ReplayEntries.Select(e => e.Time));
                Assert.Equal(2, back.Players.Count);
                Assert.Equal("Ann", back.ReplayPlayers[0].NickName);
                Assert.Equal(new[] { 1 }, back.ReplayPlayers[0].Deck.SelectedHeroes);
            }
            finally
            {
                // Runs even when an assertion fails, so no temp file is left behind.
                File.Delete(path);
            }
        }

        #endregion

        #region Tokens

        [Fact]
        public void Token_IsValidUntilTamperedOrExpired()
        {
            Invariant(() =>
            {
                // Create, encode and decode in one chain, so the token that is checked is the one
                // rebuilt from its encoded form.
                var token = TokenData.DecodeToken(TokenData.EncodeToken(TokenData.CreateToken(42, DateTime.UtcNow)));
                Assert.Equal(42, token.UId);
                // The pass matches a fresh CreateTokenPass for the same uid.
                Assert.Equal(TokenData.CreateTokenPass(42), token.TokenPass);
                Assert.True(TokenData.IsValid(token));

                // Changing UId after creation leaves the pass made for 42, so the re-encoded token
                // must fail IsValid.
                token.UId = 43;
                Assert.False(TokenData.IsValid(TokenData.DecodeToken(TokenData.EncodeToken(token))));

                // Created 11 hours in the past; IsValid rejects a token of that age.
                var expired = TokenData.CreateToken(42, DateTime.UtcNow.AddHours(-11));
                Assert.False(TokenData.IsValid(TokenData.DecodeToken(TokenData.EncodeToken(expired))));
            });
        }

        #endregion

        #region Data loading

        /// <summary>
        /// Returns the path so each loader call can take the written file inline.
        /// </summary>
        static string WriteTemp(string dir, string name, string json)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, json);
            return path;
        }

        [Fact]
        public void DataLoader_LoadsEachList_AndUnlockChecksReadIt()
        {
            var dir = Path.Combine(Path.GetTempPath(), "priletia-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Faction appears as the name "HELL" here and as numbers in the other files, so
                // the loaders are run on both forms.
                var conditions = DataLoader.LoadHeroConditionList(WriteTemp(dir, "cond.json",
                    """[{"HeroId":7,"ReqPlayerLevelInfo":{"ReqPlayerLevel":5,"Faction":"HELL"},"ReqHeroInfo":{"Faction":-1,"HeroReqIds":[1,2]}}]"""));
                var levels = DataLoader.LoadLevelInfoList(WriteTemp(dir, "level.json",
                    """[{"LevelId":3,"Faction":1,"Exp":10,"Gold":20,"Gem":1,"ReplayExp":5,"ReplayGold":8,"ReplayGem":0}]"""));
                var avatars = DataLoader.LoadAvatarInfoList(WriteTemp(dir, "avatar.json", """[{"Faction":0,"AvatarId":4},{"Faction":1,"AvatarId":5}]"""));
                var shop = DataLoader.LoadIAPShopList(WriteTemp(dir, "iap.json",
                    """[{"ItemId":1,"ProductId":"gems.small","Gem":50,"Hero":[3],"Price":0.99,"MaxPurchases":2}]"""));
                var rewards = DataLoader.LoadLoadFactionLevelReward(WriteTemp(dir, "reward.json", """[{"Level":2,"Faction":0,"Gold":30,"Skin":[8,9]}]"""));
                // NextOpenTime is an explicit JSON null, checked below to load as null.
                var rooms = DataLoader.LoadRoomEntry(WriteTemp(dir, "room.json",
                    """[{"RoomTypeId":2,"PlayerCount":40,"SkipHeroCheck":true,"OpenTime":"2016-03-01T10:00:00Z","OpenDuration":90,"NextOpenTime":null}]"""));
                var bosses = DataLoader.LoadBossList(WriteTemp(dir, "boss.json",
                    """[{"UId":1,"BossId":6,"Health":5000,"BeginTime":"2016-03-01T10:00:00Z","Rewards":[{"RankStart":1,"RankEnd":3}]}]"""));

                var cond = conditions.Single();
                Assert.Equal(7, cond.HeroId);
                Assert.Equal(Faction.HELL, cond.ReqPlayerLevelInfo.Faction);
                Assert.Equal(new[] { 1, 2 }, cond.ReqHeroInfo.HeroReqIds);
                Assert.Equal(8, levels.Single().ReplayGold);
                Assert.Equal(new[] { 4, 5 }, avatars.Select(a => a.AvatarId));
                // 0.99 is compared as a float, so the shop Price must load as float.
                Assert.Equal(0.99f, shop.Single().Price);
                Assert.Equal(new[] { 3 }, shop.Single().Hero);
                Assert.Equal(new[] { 8, 9 }, rewards.Single().Skin);
                // ToUniversalTime makes the check hold whatever DateTimeKind the loader gives
                // OpenTime.
                Assert.Equal(new DateTime(2016, 3, 1, 10, 0, 0, DateTimeKind.Utc), rooms.Single().OpenTime.ToUniversalTime());
                Assert.Null(rooms.Single().NextOpenTime);
                Assert.True(rooms.Single().SkipHeroCheck);
                Assert.Equal(3, bosses.Single().Rewards.Single().RankEnd);

                // Player level: HELL reads the Hell level (4 < 5), NONE the higher of the two (6).
                var record = new HistoryRecord { HellLevel = 4, HeavenLevel = 6 };
                var gameInfo = new GameInfo();
                var progress = new HeroUnlockConditions();
                Assert.False(HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(cond, ref progress, record, gameInfo));
                // Progress records the level the player has (4), not the level required (5).
                Assert.Equal(4, progress.ReqPlayerLevelInfo.ReqPlayerLevel);
                cond.ReqPlayerLevelInfo.Faction = Faction.NONE;
                // The same progress is passed by ref again; NONE reads the higher level, 6, which
                // meets the required 5.
                Assert.True(HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(cond, ref progress, record, gameInfo));

                // Heroes: NONE takes a purchase in either faction, HEAVEN only in Heaven's table.
                gameInfo.HeavenHeroesPurchased["1"] = new HeroSkins();
                // Only hero 1 has been bought, in Heaven's table and under a string key, so the
                // check fails and progress lists just 1.
                Assert.False(HeroUnlockConditions.HasFulfill_ReqHeroInfo(cond, ref progress, gameInfo));
                Assert.Equal(new[] { 1 }, progress.ReqHeroInfo.HeroReqIds);
                gameInfo.HellHeroesPurchased["2"] = new HeroSkins();
                // Hero 2 bought in Hell completes the list, and progress now holds both ids.
                Assert.True(HeroUnlockConditions.HasFulfill_ReqHeroInfo(cond, ref progress, gameInfo));
                Assert.Equal(new[] { 1, 2 }, progress.ReqHeroInfo.HeroReqIds);
                cond.ReqHeroInfo.Faction = Faction.HEAVEN;
                // With HEAVEN only Heaven's table counts, and hero 2 is only in Hell's, so the
                // check fails again.
                Assert.False(HeroUnlockConditions.HasFulfill_ReqHeroInfo(cond, ref progress, gameInfo));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        #endregion
    }
}
