/*
 * Filters a list of datasets by string comparisons on their fields. It outputs a new list holding
 * only the items that pass every filter. The list is taken either directly from the input or from
 * a dataset entry under ListKey.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UIDataFlterSerialize
{
    public string Key;
    public string Value;
    public COMPARE_TYPE CompareType = COMPARE_TYPE.EQUAL;
    
    public UIDataFlterSerialize()
    {
    }
    
    public bool isEmpty()
    {
        return string.IsNullOrEmpty (Key) || string.IsNullOrEmpty(Value);
    }
}

public class UIDataFilter : UINode 
{    
    public string ListKey;

    public List<UIDataFlterSerialize> Filters = new List<UIDataFlterSerialize>();

    protected override bool _onInit(object parm)
    {
        List<DATASET> outputData = new List<DATASET>();
        
        if (parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(ListKey))
            {
                // Without the ListKey entry the dataset itself stays in parm and fails the list
                // check, so the output is an empty list.
                parm = inputData[ListKey];
            }
        }

        if (parm is List<DATASET>)
        {
            List<DATASET> data = (List<DATASET>)parm;
            bool valid = true;
            for (int i = 0; i < data.Count; i++)
            {
                valid = true;
                for (int j=0; j < Filters.Count; j++)
                {
                    // An item lacking a filter's key passes that filter, and values are compared
                    // as their ToString text. Example: a filter of type EQUAL 2 keeps {type:2} and
                    // items with no type, and drops {type:3}.
                    if (data[i].ContainsKey(Filters[j].Key))
                    {
                        switch (Filters[j].CompareType)
                        {
                            case COMPARE_TYPE.EQUAL:
                                if (Filters[j].Value != data[i][Filters[j].Key].ToString())
                                {
                                    valid = false;
                                }
                                break;
                            case COMPARE_TYPE.NOT_EQUAL:
                                if (Filters[j].Value == data[i][Filters[j].Key].ToString())
                                {
                                    valid = false;
                                }
                                break;
                            // Compare types other than EQUAL and NOT_EQUAL place no restriction.
                            default:
                                break;
                        }
                    }
                }
                if (valid)
                {
                    outputData.Add(data[i]);
                }
            }
        }
        
        OutputParameter = outputData;
        
        return true;
    }
}
