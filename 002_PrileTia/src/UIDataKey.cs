using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UIDataSetKeySerialize
{
    public string Key;
    public int Id;

    public UIDataSetKeySerialize ()
    {
    }

    public bool isEmpty ()
    {
        return string.IsNullOrEmpty (Key);
    }
}

/// <summary>
/// This class store a list of localized strings and it's corresponding key which can be retrieved from the language manager.
/// The data can be passed to a child when Init is called from this node.
/// Multiple data can be added by appending child data.
/// </summary>
public class UIDataSetKey : UINode 
{    
    public bool InitOnStart = true;
	public bool InitOnce = false;

    public List<UIDataSetKeySerialize> Data = new List<UIDataSetKeySerialize>();

    private bool _doneInit = false;
    
    protected override void _onStart ()
    {
        if (InitOnStart)
        {
            Init(null);
        }
    }
    
    /// <summary>
    /// Duplicate keys keep the first entry. With InitOnce, later Inits return false and leave the
    /// output unchanged.
    /// </summary>
    protected override bool _onInit(object parm)
    {
        if (InitOnce && _doneInit)
            return false;

        DATASET outputData = new DATASET();
        
        for (int i=0; i<Data.Count; i++)
        {
            if (! Data[i].isEmpty() && ! outputData.ContainsKey(Data[i].Key))
            {
                outputData.Add(Data[i].Key, LanguageManager.GetString(Data[i].Id, null));
            }
        }
        
        OutputParameter = outputData;

        _doneInit = true;
        
        return true;
    }

    public void SetEmpty()
    {
        Data.Clear();
        OutputParameter = null;
    }
}
