using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain.HeroInfo;
using UnityEngine;
using Xunit;
using static PrileTia.Tests.BattleTestData;

namespace PrileTia.Tests
{
    /// <summary>
    /// The client AI's behaviour trees, run by the UnityEngine stand-in's frame loop: the
    /// sequence and selector result rules, waits against pause, and a tree read by AIRepo that
    /// spawns through the battle manager as the real nodes do.
    /// </summary>
    [Collection("UnityEngine frame loop")]
    public class ClientAITests
    {
        /// <summary>
        /// A step that takes one frame and reports the result named by its "result" parameter,
        /// counting its runs.
        /// </summary>
        public class ResultNode : AINodes
        {
            public AINODE_RESULT Result;
            public int Runs;

            public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
            {
                base.Init(owner, parm);
                Result = (AINODE_RESULT)System.Enum.Parse(typeof(AINODE_RESULT), parm["result"]);
            }

            public override IEnumerator Execute()
            {
                Runs++;
                yield return null;
                _raiseNodeComplete(Result);
            }
        }

        class Tree
        {
            public GameObject Root;
            public AIBehaviorTree Behavior;
            public AINodes RootNode;
            public List<ResultNode> Steps;
            public List<AINODE_RESULT> RootResults = new List<AINODE_RESULT>();

            public int[] Runs
            {
                get { return Steps.Select(n => n.Runs).ToArray(); }
            }
        }

        /// <summary>
        /// A node as AIRepo reads it; parm is "key=value" pairs split by ';'.
        /// </summary>
        static AINodeInfo Node(string className, string parm, params AINodeInfo[] children)
        {
            var info = new AINodeInfo { ClassName = className };
            foreach (string pair in parm.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                info.Parm[pair.Split('=')[0]] = pair.Split('=')[1];
            info.NodeList.AddRange(children);
            return info;
        }

        static AINodeInfo Result(string result)
        {
            return Node("ResultNode", "result=" + result);
        }

        /// <summary>
        /// Builds a tree as AIManager does: components added by class name, the root beside the
        /// AIBehaviorTree, each child on its own GameObject under its parent.
        /// </summary>
        static Tree Build(AINodeInfo root)
        {
            var tree = new Tree();
            tree.Root = new GameObject("AI_test");
            tree.Behavior = tree.Root.AddComponent<AIBehaviorTree>();
            tree.RootNode = tree.Root.AddComponent(root.ClassName) as AINodes;
            tree.RootNode.Init(tree.Behavior, root.Parm);
            tree.Behavior.Init(tree.RootNode, true, false);
            AddChildren(tree.RootNode, root.NodeList);
            tree.Steps = tree.Root.GetComponentsInChildren<ResultNode>().ToList();
            tree.RootNode.AINodeCompleted += (sender, result) => tree.RootResults.Add(result);
            return tree;
        }

        static void AddChildren(AINodes parent, List<AINodeInfo> nodes)
        {
            foreach (AINodeInfo info in nodes)
            {
                var go = new GameObject(info.ClassName);
                go.transform.parent = parent.transform;
                var node = go.AddComponent(info.ClassName) as AINodes;
                node.Init(parent.GetBehavior(), info.Parm);
                AddChildren(node, info.NodeList);
                parent.AddChildNode(node);
            }
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Engine.Step(0.1f);
        }

        /// <summary>
        /// Nodes started between frames read the last frame's Time.deltaTime, so one frame of this
        /// test's length goes first.
        /// </summary>
        static void Activate(Tree tree)
        {
            Frames(1);
            tree.Behavior.Activate();
        }

        static void Run(Tree tree, int frames)
        {
            try
            {
                Activate(tree);
                Frames(frames);
            }
            finally
            {
                tree.Behavior.Deactivate();
                Object.Destroy(tree.Root);
                Frames(1);
            }
        }

        [Fact]
        public void Sequence_StopsAtTheFirstFailure_AndReportsFailed()
        {
            var tree = Build(Node("AISequence", "retrydelay=0", Result("SUCESS"), Result("FAIL"), Result("SUCESS")));
            Run(tree, 20);

            Assert.Equal(new[] { 1, 1, 0 }, tree.Runs);
            Assert.Equal(new[] { AINODE_RESULT.FAILED }, tree.RootResults);
        }

        [Fact]
        public void Sequence_WithLoops_RunsEveryChildEachPass_AndSucceeds()
        {
            var tree = Build(Node("AISequence", "loop=3;minvarincrement=0;maxvarincrement=0", Result("SUCESS"), Result("SUCESS")));
            Run(tree, 40);

            Assert.Equal(new[] { 3, 3 }, tree.Runs);
            Assert.Equal(new[] { AINODE_RESULT.SUCESS }, tree.RootResults);
        }

        [Fact]
        public void Selector_TriesChildrenInTurn_UntilOneSucceeds()
        {
            var tree = Build(Node("AISelector", "retrydelay=0", Result("FAIL"), Result("SUCESS"), Result("SUCESS")));
            Run(tree, 20);

            Assert.Equal(new[] { 1, 1, 0 }, tree.Runs);
            Assert.Equal(new[] { AINODE_RESULT.SUCESS }, tree.RootResults);
        }

        [Fact]
        public void Selector_WhereEveryChildFails_ReportsTheLastResult()
        {
            var tree = Build(Node("AISelector", "retrydelay=0", Result("FAIL"), Result("FAILED")));
            Run(tree, 20);

            Assert.Equal(new[] { 1, 1 }, tree.Runs);
            Assert.Equal(new[] { AINODE_RESULT.FAILED }, tree.RootResults);
        }

        [Fact]
        public void Wait_CountsOnlyTheTimeTheTreeRunsUnpaused()
        {
            // Frames are 0.1 s; the wait needs 1 s of unpaused time before the result node runs.
            var tree = Build(Node("AISequence", "retrydelay=0", Node("AINodeWait", "value=1;min=0;max=5"), Result("SUCESS")));
            try
            {
                Activate(tree);
                Frames(3);
                tree.Behavior.Pause(true);
                Frames(20);
                Assert.Equal(new[] { 0 }, tree.Runs);

                tree.Behavior.Pause(false);
                Frames(12);
                Assert.Equal(new[] { 1 }, tree.Runs);
                Assert.Equal(new[] { AINODE_RESULT.SUCESS }, tree.RootResults);
            }
            finally
            {
                tree.Behavior.Deactivate();
                Object.Destroy(tree.Root);
                Frames(1);
            }
        }

        /// <summary>
        /// AIRepo reads the tree from its XML form, AIManager builds it and activates it; the wait
        /// runs over frames, then the spawn node asks AIManager, which spawns the AI's first hero
        /// through ClientBattleManager into the local match, and the sequence reports success.
        /// </summary>
        [Fact]
        public void TreeReadByAIRepo_WaitsThenSpawnsThroughTheBattleManager()
        {
            const string xml =
                "<AIList><AI id=\"901\"><Behavior name=\"spawn\" enabled=\"true\" autorestart=\"false\">" +
                "<Node className=\"AISequence\" retrydelay=\"0\">" +
                "<Node className=\"AINodeWait\" value=\"1\" min=\"0\" max=\"5\"/>" +
                "<Node className=\"AINodeSpawn\" index=\"0\" spawnType=\"ON_MOST_ALLIES\"/>" +
                "</Node></Behavior></AI></AIList>";

            var knight = Fighter(1, 100, -40, -10);
            var grunt = Fighter(2, 60, -15, -10);
            var match = NewMatch(new[] { knight, grunt }, lanes: 2, singleplayer: true);
            Start(match, new List<HeroStats> { knight }, new List<HeroStats> { grunt });
            var spawns = new List<BattleHeroSpawnSucceedEventArgs>();
            match.BattleHeroSpawnSucceed += (sender, e) => spawns.Add(e);

            GameManager.SetGameType(GAMETYPE.LOCAL);
            AIRepo.InitText(xml);
            var battle = new GameObject("ClientBattleManager").AddComponent<ClientBattleManager>();
            // The battle manager's match is set by its map loading; the test hands it the match.
            typeof(ClientBattleManager).GetField("_match", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(battle, match);
            var ai = new GameObject("AIManager").AddComponent<AIManager>();
            var results = new List<AINODE_RESULT>();
            try
            {
                ai.Init(901, match, null);
                Assert.Single(AIManager.Behaviors);
                AIManager.Behaviors[0].GetComponent<AISequence>().AINodeCompleted += (sender, result) => results.Add(result);
                Frames(1);
                ai.Activate();

                Frames(5);
                Assert.Empty(spawns);

                // The spawn also waits out MinContinuousSpawnTime since the game's start.
                Frames(30);
                var spawn = Assert.Single(spawns);
                Assert.Equal(1, spawn.PlayerIndex);
                Assert.Equal(2, spawn.HeroId);
                Assert.Equal(0, spawn.LaneIndex);
                Assert.Equal(new[] { AINODE_RESULT.SUCESS }, results);
            }
            finally
            {
                ai.CleanUp();
                Object.Destroy(ai.gameObject);
                Object.Destroy(battle.gameObject);
                Frames(1);
                AIRepo.AIRepository.Remove(901);
                GameManager.SetGameType(GAMETYPE.NONE);
            }
        }
    }
}
