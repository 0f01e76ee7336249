/*
 * Turns a numeric hero stat into a text category. Each HeroStatsMap, keyed by id, holds ranges
 * with one description per language. GetCategory returns the description of the first range that
 * contains the value, or an empty string.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class StatsRangeInfo
{
    public List<float> range = new List<float>();
    public List<string> desc = new List<string>();

    public float Min
    {
        get
        {
            // An empty range list means 0..0; a single value makes Max equal to Min, a one-point
            // range.
            return range.Count > 0 ? range[0] : 0;
        }
    }
    public float Max
    {
        get
        {
            return range.Count > 1 ? range[1] : Min;
        }
    }
    public string Description
    {
        get
        {
            // GAME_LANGUAGE is an index into desc; a language past the end of the list gives an
            // empty string.
            if (desc.Count > ConfigManager.GAME_LANGUAGE)
                return desc[ConfigManager.GAME_LANGUAGE];
            return string.Empty;
        }
    }

    public bool InRange(float val)
    {
        return val >= Min && val <= Max;
    }
}

public class HeroStatsMap
{
    public int id;
    public List<StatsRangeInfo> Ranges = new List<StatsRangeInfo>();

    public string GetCategory(int value)
    {
        return GetCategory((float)value);
    }
    public string GetCategory(float value)
    {
        return _getCategory(value);
    }

    private string _getCategory(float val)
    {
        // The first match wins, so with ranges [0,10] Low and [10,20] High, a value of 10 gives
        // Low.
        for (int i = 0; i < Ranges.Count; i++)
        {
            if (Ranges[i].InRange(val))
            {
                return Ranges[i].Description;
            }
        }
        return string.Empty;
    }
}
public static class HeroStatsMapRepo
{
    public static Dictionary<int, HeroStatsMap> Repo_HeroStatsMap
        = new Dictionary<int, HeroStatsMap>();

    public static void Init(int repoID, string path)
    {
        RepoManager.AddCallback(repoID, path, Load, null, null, null);
    }

    public static void Load(int repoID, object data)
    {
        if (data != null)
        {
            // Replaces the whole dictionary; ToDictionary throws if two entries share an id.
            Repo_HeroStatsMap = JsonConvert.DeserializeObject<List<HeroStatsMap>>((string)data)
                .Distinct()
                .ToDictionary(x => x.id, x => x);
        }
        // Called even when data is null.
        AppLoader.DBLoaded();
    }

    public static string GetCategory(int type, float val)
    {
        if (Repo_HeroStatsMap.ContainsKey(type))
        {
            return Repo_HeroStatsMap[type].GetCategory(val);
        }
        return string.Empty;
    }
}
