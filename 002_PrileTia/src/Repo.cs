/*
 * Holds the generic record types used by the repositories. REPO maps integer keys to DATASETs, a
 * DATASET maps field names to values of any type, and a DATATABLE is a flat string-to-string row.
 * DATASET's table getters turn stored values into DATATABLE rows, whether the value is a JArray
 * from JSON parsing or a List<DATATABLE> built by XmlLoader. A debugger proxy shows a DATASET as
 * plain key and value rows.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class REPO : Dictionary<int, DATASET>
{
}

[System.Diagnostics.DebuggerTypeProxy(typeof(DatasetDebugView))]
public class DATASET : Dictionary<string, object>
{
    /// <summary>
    /// Compared against exact GetType results, so subclasses of these types do not match.
    /// </summary>
    Type jArrayType = typeof(JArray);
    Type dataTableType = typeof(DATATABLE);
    Type dataTableListType = typeof(List<DATATABLE>);
    Type stringType = typeof(string);

    public int Key
    {
        // Convert.ToInt32 accepts both the long values that JSON integers parse to and numeric
        // strings. A record without an id gets -1.
        get { return ContainsKey("id") ? Convert.ToInt32(this["id"]) : -1; }
    }

    public List<DATATABLE> RootTableList
    {
        get { return GetTableList(string.Empty); }
    }

    public DATATABLE RootTable
    {
        get { return GetTable(string.Empty); }
    }

    /// <summary>
    /// An empty key collects only the string-valued fields into one row. Example: {id: "3", name:
    /// "x", lvl: 5} gives the single table {id: "3", name: "x"}; lvl is skipped because it is not a
    /// string.
    /// </summary>
    public List<DATATABLE> GetTableList(string key = "")
    {
        if (string.IsNullOrEmpty(key))
        {
            try
            {
                List<DATATABLE> tables = new List<DATATABLE>();

                DATATABLE t = new DATATABLE();
                foreach (var pair in this)
                {
                    // A null value makes GetType throw; the catch then logs the error and returns
                    // null.
                    if (pair.Value.GetType() == stringType)
                        t.Add(pair.Key, (string)pair.Value);
                }
                tables.Add(t);
                return tables;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return null;
            }
        }

        if (ContainsKey(key))
        {
            Type type = this[key].GetType();

            // A JArray is converted to new rows on each call, while the DATASET still holds the
            // JArray.
            if (type == jArrayType)
            {
                JArray arr = (JArray)this[key];
                List<DATATABLE> table = arr.ToObject<List<DATATABLE>>();
                return table;
            }
            else if (type == dataTableListType)
            {
                return (List<DATATABLE>)this[key];
            }
        }
        // A missing key, or a value of any other type, gives null.
        return null;
    }

    /// <summary>
    /// Same lookup as GetTableList, but returns a single row. It returns the first element of a
    /// list or array, a stored DATATABLE as it is, and null for an empty list or an unknown type.
    /// </summary>
    public DATATABLE GetTable(string key = "")
    {
        if (string.IsNullOrEmpty(key))
        {
            try
            {
                DATATABLE t = new DATATABLE();
                foreach (var pair in this)
                {
                    if (pair.Value.GetType() == stringType)
                        t.Add(pair.Key, (string)pair.Value);
                }
                return t;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return null;
            }
        }

        if (ContainsKey(key))
        {
            Type type = this[key].GetType();

            if (type == jArrayType)
            {
                JArray arr = (JArray)this[key];
                List<DATATABLE> table = arr.ToObject<List<DATATABLE>>();
                if (table != null && table.Count >= 1)
                    return table[0];
            }
            else if (type == dataTableType)
            {
                return (DATATABLE)this[key];
            }
            else if (type == dataTableListType)
            {
                List<DATATABLE> list = (List<DATATABLE>)this[key];
                if (list.Count >= 1)
                    return list[0];
            }
        }
        return null;
    }

    #region DEBUG
    /// <summary>
    /// Debugger proxy: the RootHidden array shows each entry directly, named by its key and
    /// displaying its value.
    /// </summary>
    class DatasetDebugView
    {
        private DATASET _dataset;

        public DatasetDebugView(DATASET dataset)
        {
            _dataset = dataset;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
        public DatasetDebugViewKeyValuePair[] Keys
        {
            get
            {
                DatasetDebugViewKeyValuePair[] pairs = new DatasetDebugViewKeyValuePair[_dataset.Count];
                int groupIndex = 0;
                foreach (var key in _dataset)
                {
                    pairs[groupIndex] = new DatasetDebugViewKeyValuePair
                    {
                        key = key.Key,
                        value = key.Value
                    };
                    groupIndex++;
                }
                return pairs;
            }
        }

        [System.Diagnostics.DebuggerDisplay("{value}", Name = "{key}")]
        public class DatasetDebugViewKeyValuePair
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string key { get; set; }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public object value { get; set; }

            public DatasetDebugViewKeyValuePair()
            {
            }
        }
    }
    #endregion
}

public class DATATABLE : Dictionary<string, string>
{
    public string Key
    {
        // A row without an id gives an empty string instead of throwing.
        get { return ContainsKey("id") ? this["id"] : string.Empty; }
    }

    public string GetValue(string key)
    {
        if (ContainsKey(key))
            return this[key];
        return string.Empty;
    }

    /// <summary>
    /// Each string value is added to a new DATASET, so the result's RootTable rebuilds the same
    /// row.
    /// </summary>
    public DATASET ConvertToDataset()
    {
        DATASET dataset = new DATASET();
        foreach (KeyValuePair<string, string> pair in this)
        {
            dataset.Add(pair.Key, pair.Value);
        }

        return dataset;
    }
}
