/*
 * Loads game data tables from JSON files into typed lists with Json.NET. Every method opens the
 * named file, reads it whole, deserializes it into a List of the matching type and disposes the
 * reader before returning. Only LoadBossList uses the shared static logger, and only LoadRoomEntry
 * rewrites the text before parsing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.Domain
{
    public class DataLoader
    {
        /// <summary>
        /// Obtained once at type initialisation and shared by every call.
        /// </summary>
        private static readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public static List<HeroUnlockConditions> LoadHeroConditionList(string fileName)
        {
            List<HeroUnlockConditions> heroList;

            // A missing or unreadable file throws out of the method; nothing here catches it.
            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                // A JSON null literal yields a null list, which is returned as is.
                heroList = JsonConvert.DeserializeObject<List<HeroUnlockConditions>>(jsonString);
            }

            return heroList;
        }

        public static List<LevelInfo> LoadLevelInfoList(string fileName)
        {
            List<LevelInfo> levelList;

            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                levelList = JsonConvert.DeserializeObject<List<LevelInfo>>(jsonString);
            }

            return levelList;
        }

        public static List<AvatarInfo> LoadAvatarInfoList(string fileName)
        {
            List<AvatarInfo> avatarList;

            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                avatarList = JsonConvert.DeserializeObject<List<AvatarInfo>>(jsonString);
            }

            return avatarList;
        }

        public static List<IAPShopInfo> LoadIAPShopList(string fileName)
        {
            List<IAPShopInfo> IAPShopList;

            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                IAPShopList = JsonConvert.DeserializeObject<List<IAPShopInfo>>(jsonString);
            }

            return IAPShopList;
        }

        public static List<FactionLevelReward> LoadLoadFactionLevelReward(string fileName)
        {
            List<FactionLevelReward> lst;

            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                lst = JsonConvert.DeserializeObject<List<FactionLevelReward>>(jsonString);
            }

            return lst;
        }

        public static List<RoomEntry> LoadRoomEntry(string fileName)
        {
            // Matches a quoted string holding only a bracketed list of digits, commas and spaces,
            // and captures the inside of the brackets.
            var pattern = @"""\[([0-9, ]*)\]""";
            var regex = new Regex(pattern);
            
            List<RoomEntry> lstRoomEntry;
            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                // Unquotes those lists so they parse as JSON arrays: the string "[1, 2]" becomes
                // the array [1, 2], and "[]" becomes []. A string holding any other character,
                // such as a minus sign or a dot, is left unchanged.
                var replaced = regex.Replace(jsonString, "[$1]");
                lstRoomEntry = JsonConvert.DeserializeObject<List<RoomEntry>>(replaced);
            }

            return lstRoomEntry;
        }

        public static List<BossInfo> LoadBossList(string fileName)
        {
            List<BossInfo> bossInfoList;

            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                bossInfoList = JsonConvert.DeserializeObject<List<BossInfo>>(jsonString);
            }
            
            // Logs the item count, or that the result was null, then returns it unchanged.
            if (bossInfoList != null)
                Logger.DebugFormat("LoadBossList return {0} item(s)", bossInfoList.Count);
            else
                Logger.DebugFormat("LoadBossList return NULL");
            
            return bossInfoList;
        }
    }
}
