/*
 * Keeps one REPO per repository id; each REPO maps a record key to the DATASET parsed from a JSON
 * array. Init creates the REPO and registers load, get, get-all and update callbacks with
 * RepoManager. Later calls look records up by that repository id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class DataRepo
{
    public static Dictionary<int, REPO> RepoDict
        = new Dictionary<int, REPO>();

    public static void Init(int repoID, string path)
    {
        // A repeated Init for the same id does nothing, so the callbacks are registered only once.
        if (!RepoDict.ContainsKey(repoID))
        {
            RepoDict.Add(repoID, new REPO());
            RepoManager.AddCallback(repoID, path, Load, Get, GetAll, Update);
        }
    }

    public static void Load(int repoID, object data)
    {
        if (RepoDict.ContainsKey(repoID) && data != null)
        {
            List<DATASET> datasetList = LoadToDatasetList(data);
            for (int i = 0; i < datasetList.Count; i++)
            {
                // Records are keyed by DATASET.Key, which is the id field or -1. Two records with
                // the same key, including two without an id, make Add throw.
                RepoDict[repoID].Add(datasetList[i].Key, datasetList[i]);
            }
            // Signals the loader only when the repository exists and data is present.
            AppLoader.DBLoaded();
        }
    }

    // 返回转换成DATASET类型的LIST
    public static List<DATASET> LoadToDatasetList(object data)
    {
        List<DATASET> source = new List<DATASET>();
        if (data != null)
        {
            source = JsonConvert.DeserializeObject<List<DATASET>>((string)data);
        }
        return source;
    }

    public static List<DATASET> Get(int repoID, object parm)
    {
        List<DATASET> r = new List<DATASET>();
        if (RepoDict.ContainsKey(repoID))
        {
            // parm may be any value Convert.ToInt32 accepts, such as a number or a numeric string.
            // The returned list holds zero or one entry.
            int id = Convert.ToInt32(parm);
            if (RepoDict[repoID].ContainsKey(id))
            {
                r.Add(RepoDict[repoID][id]);
                return r;
            }
        }
        return r;
    }

    public static List<DATASET> GetAll(int repoID)
    {
        List<DATASET> r = new List<DATASET>();
        if (RepoDict.ContainsKey(repoID))
        {
            foreach (KeyValuePair<int, DATASET> v in RepoDict[repoID])
            {
                r.Add(v.Value);
            }
            return r;
        }
        return r;
    }

    public static void Update(int repoID, object data)
    {
        if (RepoDict.ContainsKey(repoID) && data != null)
        {
            // The repository is cleared before parsing, so if the JSON fails to parse it is left
            // empty. Unlike Load, no DBLoaded signal is sent.
            RepoDict[repoID].Clear();
            List<DATASET> source = JsonConvert.DeserializeObject<List<DATASET>>((string)data);

            for (int i = 0; i < source.Count; i++)
            {
                RepoDict[repoID].Add(source[i].Key, source[i]);
            }
        }
    }
}
