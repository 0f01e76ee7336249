/*
 * Builds a key/value dataset from inspector entries plus data pushed in at runtime, and publishes
 * it as OutputParameter on each Init. Set, SetByKey and SetByListIndex replace the runtime
 * dataset. Append and AppendByKey merge into it, and SetEmpty clears everything. Runtime entries
 * are written over the inspector ones at Init, so they win on shared keys.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UIDataSetSerialize
{
    public string Key;
    public string Value;
    public bool IsProperty = false;
    public bool IsLanguageKey = false;
    
    public UIDataSetSerialize()
    {
    }
    
    public bool isEmpty()
    {
        return string.IsNullOrEmpty (Key) || string.IsNullOrEmpty(Value);
    }
}

/// <summary>
/// This class store a list of data.
/// The data can be passed to a child when Init is called from this node.
/// Multiple data can be added by appending child data.
/// </summary>
public class UIDataSet : UINode 
{    
    public bool InitOnStart = true;
	/// <summary>
	/// With InitOnce set, every Init after the first returns false and leaves OutputParameter as it
	/// was built.
	/// </summary>
	public bool InitOnce = false;
    /// <summary>
    /// Used only by Append: decides whether incoming keys replace ones already in the runtime
    /// dataset.
    /// </summary>
    public bool OverwriteValue = false;
	
    public List<UIDataSetSerialize> Data = new List<UIDataSetSerialize>();
	public string SetDataKey = "key";
    public int SetDataListIndex = 0;

    private DATASET _additionalData = null;

    private bool _doneInit = false;

    protected override void _onStart ()
    {
        if (InitOnStart)
        {
            Init(null);
        }
    }

    protected override bool _onInit(object parm)
    {
        if (InitOnce && _doneInit)
            return false;

        DATASET outputData = new DATASET();
        
        for (int i=0; i<Data.Count; i++)
        {
            // When keys repeat, the first non-empty entry wins and later duplicates are ignored.
            if (! Data[i].isEmpty() && ! outputData.ContainsKey(Data[i].Key))
            {
                outputData.Add(Data[i].Key, Data[i].Value);

                // For language entries the Value text is a numeric id that is looked up in
                // LanguageManager.
                if(Data[i].IsLanguageKey)
                    outputData[Data[i].Key] = _convertToLanguageString(Data[i].Value);
            }
        }

        //add additional data to output
        if (_additionalData != null)
        {
            foreach (KeyValuePair<string, object> i in _additionalData)
            {
                outputData[i.Key] = i.Value;
            }
        }
        
        OutputParameter = outputData;

        _doneInit = true;
        
        return true;
    }

    public void Set(object data)
    {
        if (data != null && data is DATASET)
        {
            _additionalData = (DATASET)data;
        }
    }
    
    public void SetByKey(object data)
    {
        if (data != null && data is DATASET)
        {
            DATASET inputData = (DATASET)data;
            if (inputData.ContainsKey(SetDataKey))
            {
                Set(inputData[SetDataKey]);
            }
        }
    }
    
    public void SetByListIndex (object data)
    {
        if (data is DATASET)
        {
            if (! ((DATASET)data).ContainsKey (SetDataKey))
            {
                Debug.LogError ("dataset does not contain key " + SetDataKey);
            }

            // The entry under SetDataKey must be a List<DATASET>. Otherwise, or if the index is
            // out of range, nothing changes.
            List<DATASET> dataSetList = ((DATASET)data) [SetDataKey] as List<DATASET>;

            if(dataSetList != null && SetDataListIndex >= 0 && SetDataListIndex < dataSetList.Count)
                Set (dataSetList [SetDataListIndex]);
        }

        if (data is List<DATASET>)
        {
            List<DATASET> dataSetList = ((List<DATASET>)data);

            if(SetDataListIndex >= 0 && SetDataListIndex < dataSetList.Count)
                Set (dataSetList [SetDataListIndex]);
        }
    }

    public void SetEmpty()
    {
        _additionalData = null;
        // The inspector entries are cleared too, so a later Init outputs an empty dataset until
        // new data arrives.
        Data.Clear();
        OutputParameter = null;
    }
    
    public void Append(object data)
    {
        if (data != null && data is DATASET)
        {
            // With no runtime data yet, or an empty one, Append acts like Set and takes the
            // incoming dataset as a whole.
            if (_additionalData != null && _additionalData.Count > 0)
            {
                DATASET additionalData = (DATASET)data;
                foreach (KeyValuePair<string, object> i in additionalData)
                {
                    // Example: runtime {a:1} plus incoming {a:2, b:3} gives {a:1, b:3}, or {a:2,
                    // b:3} with OverwriteValue set.
                    if (OverwriteValue || ! _additionalData.ContainsKey(i.Key))
                    {
                        _additionalData[i.Key] = i.Value;
                    }
                }
            }
            else
            {
                Set(data);
            }
        }
    }
    
    public void AppendByKey(object data)
    {
        if (data != null && data is DATASET)
        {
            DATASET inputData = (DATASET)data;
            if (inputData.ContainsKey(SetDataKey))
            {
                Append(inputData[SetDataKey]);
            }
        }
    }

    protected string _convertToLanguageString(string val)
    {
        int languageKey = 0;
        // An id that does not parse falls back to 0 before the lookup.
        int.TryParse(val, out languageKey);
        return LanguageManager.GetString(languageKey, null);
    }
}
