/*
 * Converts XML text into a REPO. Each child of the root that has attributes starts or reuses a
 * DATASET keyed by the integer value of its first attribute. Every attributed element below it
 * adds a DATATABLE row of its attributes to a list under its element name, and top-level rows go
 * under "root". Example: <R><Item id="5" name="a"><Skill lv="2"/></Item></R> gives r[5]["root"] =
 * [{id, name}] and r[5]["Skill"] = [{lv}].
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public static class XmlLoader
{
    public static REPO Load(object data)
    {
        REPO r = new REPO();

        if (data == null)
            return r;

        XmlReader reader = XmlReader.Create(new StringReader((string)data));
        if (reader == null)
            return r;

        // Positions the reader on the root element. The first Read then moves past it, so the
        // root's own attributes are never read.
        reader.MoveToContent();
        int depth = 0;
        int key = 0;
        string name = string.Empty;
        string nodeName = string.Empty;
        string nodeValue = string.Empty;
        DATATABLE dict = new DATATABLE();

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    depth = reader.Depth;
                    nodeName = reader.Name;

                    // Elements without attributes add nothing.
                    if (reader.HasAttributes)
                    {
                        dict = new DATATABLE();
                        // Depth 1 means a direct child of the root. An empty first attribute keeps
                        // the previous key; a non-integer one throws FormatException.
                        if (depth <= 1)
                        {
                            reader.MoveToNextAttribute();
                            name = reader.Name;
                            nodeValue = reader.Value;
                            if (!string.IsNullOrEmpty(nodeValue))
                            {
                                key = Convert.ToInt32(nodeValue);
                            }
                            if (!r.ContainsKey(key))
                            {
                                r.Add(key, new DATASET());
                            }

                            nodeName = "root";
                            dict.Add(name, nodeValue);
                        }
                        if (!r[key].ContainsKey(nodeName))
                        {
                            r[key].Add(nodeName, new List<DATATABLE>());
                        }
                        // At depth 1 this continues after the first attribute; for deeper elements
                        // it starts from the element. Either way, each attribute is read once.
                        while (reader.MoveToNextAttribute())
                        {
                            name = reader.Name;
                            nodeValue = reader.Value;
                            dict.Add(name, nodeValue);
                        }
                        ((List<DATATABLE>)r[key][nodeName]).Add(dict);
                        reader.MoveToElement();
                    }

                    break;
            }
        }
        reader.Close();

        return r;
    }
}
