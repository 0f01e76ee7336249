/*
 * Builds AIRepository, a table of AI definitions keyed by id, where each definition holds behavior
 * trees whose nodes can nest to any depth. Init registers Load and Update with RepoManager. Both
 * parse XML text through InitText; Load then signals AppLoader.DBLoaded, and Update clears the
 * table first so reloaded ids do not collide. InitBin is a second entry point that reads
 * length-prefixed binary records and maps them through ConvertFrom and ConvertNodes into the same
 * local types. Every path fills the table with Dictionary.Add, so a repeated id throws
 * ArgumentException.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using EndGodsDataModels;
using EndgodsSerializer;

public static class AIRepo
{
    /// <summary>
    /// Shared by every loader below. Load adds entries without clearing, so only Update empties the
    /// table before refilling it.
    /// </summary>
    public static Dictionary<int, AIInfo> AIRepository = new Dictionary<int, AIInfo>();

    public static void Init(int repoID, string path)
    {
        // Only the load and update callbacks are given; the get and get-all slots stay null.
        RepoManager.AddCallback(repoID, path, Load, null, null, Update);
    }

    public static void Load(int repoID, object data)
    {
        InitText(data);
        AppLoader.DBLoaded();
    }

    public static void Update(int repoID, object data)
    {
        AIRepository.Clear();
        InitText(data);
    }

    /// <summary>
    /// Maps one deserialized record to the local AIInfo. A null behavior tree list or node list
    /// becomes an empty list, so readers can iterate without null checks.
    /// </summary>
    private static AIInfo ConvertFrom(EndGodsDataModels.AIInfo info)
    {
        AIInfo aiInfo;
        aiInfo = new AIInfo();
        aiInfo.id = info.id;
        aiInfo.behaviorTree = new List<AIBehaviorTreeInfo>();
        if (info.behaviorTree != null)
            foreach (EndGodsDataModels.AIBehaviorTreeInfo btInfo in info.behaviorTree)
            {
                AIBehaviorTreeInfo newBTInfo = new AIBehaviorTreeInfo();
                newBTInfo.Enabled = btInfo.Enabled;
                newBTInfo.Name = btInfo.Name;
                if (btInfo.Node != null)
                {
                    newBTInfo.Node = ConvertNodes(btInfo.Node);
                }
                else
                {
                    newBTInfo.Node = new List<AINodeInfo>();
                }
                aiInfo.behaviorTree.Add(newBTInfo);
            }
        return aiInfo;
    }

    public static List<AINodeInfo> ConvertNodes(List<EndGodsDataModels.AINodeInfo> nodesList)
    {

        // Recursive: each child NodeList is converted the same way, so the nested shape is kept.
        // nodesList must not be null; ConvertFrom checks this before calling.
        List<AINodeInfo> Result = new List<AINodeInfo>(nodesList.Count);
        foreach (EndGodsDataModels.AINodeInfo item in nodesList)
        {
            AINodeInfo newItem = new AINodeInfo();
            newItem.Parm = item.Parm;
            newItem.ClassName = item.ClassName;
            if (item.NodeList != null)
            {
                newItem.NodeList = ConvertNodes(item.NodeList);
            }
            else
            {
                newItem.NodeList = new List<AINodeInfo>();
            }

            Result.Add(newItem);
        }
        return Result;
    }

    public static void InitBin(bool loaded, object data)
    {
        EndgodsSerializer.EndgodsSerializer deserializer = new EndgodsSerializer.EndgodsSerializer();
        MemoryStream stream = new MemoryStream((byte[])data);
        List<EndGodsDataModels.AIInfo> ListLoad = new List<EndGodsDataModels.AIInfo>();
        EndGodsDataModels.AIInfo info;
        // Reads records with a Base128 length prefix and field number 1. The loop ends when the
        // deserializer returns null at the end of the stream.
        while((info = (EndGodsDataModels.AIInfo)deserializer.DeserializeWithLengthPrefix(stream, null, typeof(EndGodsDataModels.AIInfo), ProtoBuf.PrefixStyle.Base128, 1)) != null)
        {
            ListLoad.Add(info);
        }
        // Every record is read before any is added, so a parse failure partway through leaves
        // AIRepository unchanged.
        foreach(EndGodsDataModels.AIInfo info2 in ListLoad)
        {
            AIInfo newInfo = ConvertFrom(info2);
            AIRepository.Add(newInfo.id, newInfo);
        }
    }

    public static void InitText(object text)
    {

        // Expects the whole XML document as a string; any other type makes the cast throw
        // InvalidCastException.
        XmlReader reader = XmlReader.Create(new StringReader((string)text));
        if (reader == null)
            return;
        //read node that tagName="AI"
        if (reader.ReadToDescendant("AI"))
        {
            //process all tag
            do
            {
                AIInfo info;
                info = new AIInfo();
                info.behaviorTree = new List<AIBehaviorTreeInfo>();
                if (reader.HasAttributes)
                {
                    if (reader.MoveToAttribute("id"))
                    {
                        // A missing id attribute leaves id at 0; a non-integer value makes
                        // Convert.ToInt32 throw FormatException.
                        info.id = Convert.ToInt32(reader.Value);
                    }
                    // Moves from the attribute back to the element, so the ReadToDescendant below
                    // searches this element's children.
                    reader.MoveToElement();
                }
                if (reader.ReadToDescendant("Behavior"))
                {
                    do
                    {
                        AIBehaviorTreeInfo btInfo = new AIBehaviorTreeInfo();
                        if (reader.HasAttributes)
                        {
                            if (reader.MoveToAttribute("name"))
                                btInfo.Name = reader.Value;
                            if (reader.MoveToAttribute("enabled"))
                                btInfo.Enabled = Convert.ToBoolean(reader.Value);
                            if (reader.MoveToAttribute("autorestart"))
                                btInfo.AutoRestart = Convert.ToBoolean(reader.Value);
                            reader.MoveToElement();
                        }
                        // Fills the behavior's node list from the Node children of this Behavior
                        // element and consumes them, so ReadToNextSibling then reaches the next
                        // Behavior.
                        _readBehaviorNode(reader, ref btInfo.Node);
                        info.behaviorTree.Add(btInfo);
                    } while (reader.ReadToNextSibling("Behavior"));
                }
                // A second AI element with the same id throws here.
                AIRepository.Add(info.id, info);
            } while (reader.ReadToFollowing("AI"));
        }

        reader.Close();
    }

    private static void _printNode(AINodeInfo aiNode)
    {
        for (int i = 0; i < aiNode.NodeList.Count; i++)
        {
            _printNode(aiNode.NodeList[i]);
        }
    }

    /// <summary>
    /// Recursive descent over the Node elements under the reader's current element. Example:
    /// &lt;Node className="Seq" wait="1"&gt;&lt;Node className="Hit"/&gt;&lt;/Node&gt; yields
    /// ClassName "Seq" and Parm wait = "1", with a NodeList holding one node whose ClassName is
    /// "Hit".
    /// </summary>
    private static void _readBehaviorNode(XmlReader reader, ref List<AINodeInfo> nodeList)
    {
        if (reader.ReadToDescendant("Node"))
        {
            do
            {
                AINodeInfo info = new AINodeInfo();
                if (reader.HasAttributes)
                {
                    // Read All Attribute
                    if (reader.MoveToAttribute("className"))
                    {
                        info.ClassName = reader.Value;
                        reader.MoveToElement();
                    }
                    // Iteration starts from the element, so every attribute other than className
                    // reaches Parm.
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name != "className")
                            info.Parm[reader.Name] = reader.Value;
                    }
                    reader.MoveToElement();
                }
                // Children are handled before the sibling step, so ReadToNextSibling resumes at
                // this Node's level.
                _readBehaviorNode(reader, ref info.NodeList);
                nodeList.Add(info);
            } while (reader.ReadToNextSibling("Node"));
        }
    }
}
