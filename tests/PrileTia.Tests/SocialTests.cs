/*
 * Drives the social features through scripted command lines sent to one or two guest hosts, then
 * checks the text each host printed. Each test class creates its own ServerTestHost and disposes
 * of it, so the servers and accounts belong to one test. Tests often record a host's output length
 * before a step and later cut the output at that mark, so each assertion sees only what that step
 * produced. Direct reads and changes of the server's accounts and teams are made inside its Sync
 * lock. The first class covers friends, chat, announcements, leaderboards and teams; the second
 * covers the search length check, the announcement queue and the team leader's rights.
 */
using System;
using System.Linq;
using GameServer;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.UserType;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The social jobs as the UI presses them in example hosts (each its own process, one a player) against the
    /// stand-in servers of stubs/GameServer started here on free ports: friends, chat, announcements, leaderboards, teams.
    /// A host runs frames only while it runs lines, so the player who is told something waits for it.
    /// </summary>
    public class SocialTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so every test gets fresh
        /// servers, and Dispose shuts them down.
        /// </summary>
        readonly ServerTestHost _servers = new ServerTestHost();

        public void Dispose()
        {
            _servers.Dispose();
        }

        /// <summary>A and B become friends: A sends the request, B accepts it.</summary>
        void MakeFriends(ServerTestHost.Host a, long aId, ServerTestHost.Host b, long bId)
        {
            // The request goes out from a, and a waits one frame so the request is sent before b
            // acts.
            a.Run("UIActionManager.AddFriend {\"UID\":" + bId + "} _\nwait 1\n");
            // b waits a frame before accepting so the request has arrived, then waits again so the
            // acceptance goes out.
            b.Run("wait 1\nAPIManager.FriendReqAccept {\"UID\":" + aId + "}\nwait 1\n");
            // a runs one more frame so the acceptance popup reaches it before the caller marks a's
            // output.
            a.Run("wait 1\n");
        }

        [Fact]
        public void Friends_SearchAddAccept_FriendOnlineWithProfile_Remove()
        {
            ServerTestHost.Host alice = _servers.Guest("Alice");
            ServerTestHost.Host bobby = _servers.Guest("Bobby");
            // The ids come from the server's accounts and are spliced into the JSON arguments and
            // expected strings below.
            long a = _servers.Account("Alice").UId, b = _servers.Account("Bobby").UId;
            string bob = "{\"UID\":" + b + "}";

            alice.Run("UIActionManager.SearchForUser {\"input\":\"Bobby\"} _\nwait 1\n");
            MakeFriends(alice, a, bobby, b);
            // Everything before this mark comes from the search and the friend handshake,
            // including the acceptance popup. Everything after it holds the answers to the friend
            // queries.
            int mark = alice.Output.Length;
            alice.Run("UIActionManager.GetFriends\nUIActionManager.UserIsFriend " + bob + "\nUIActionManager.CheckFriendOnline " + bob + "\n" +
                "UIActionManager.GetPlayerProfileInfo " + bob + " _\nwait 1\nUIActionManager.DeleteFriend " + bob + " _\nwait 1\n");
            // This mark falls after DeleteFriend, so the next UserIsFriend answer is checked on
            // its own.
            int removed = alice.Output.Length;
            alice.Run("UIActionManager.UserIsFriend " + bob + "\n");
            // Bobby waits a frame so the removal reaches his side before he reads his own list.
            bobby.Run("wait 1\nUIActionManager.GetFriends\n");

            // In the search list the UID is quoted, while the friend list below carries it bare,
            // and each expected string follows its own form.
            Assert.Contains("callback UIActionManager.SearchForUser {\"comparebool\":true,\"list\":[{\"UID\":\"" + b + "\",\"nickname\":\"Bobby\"", alice.Output);
            Assert.Contains("popup 23 {\"UID\":" + a + ",", bobby.Output);
            // This check is limited to the output before the mark, so it proves the popup came
            // during the handshake and not from the later queries.
            Assert.Contains("popup 5 {\"comparebool\":true,\"message\":\"Bobby accepted your friend request.\"}", alice.Output.Substring(0, mark));
            string friends = alice.Output.Substring(mark);
            Assert.Contains("= [{\"UID\":" + b + ",", ServerTestHost.After(friends, "UIActionManager.GetFriends"));
            Assert.Contains("\"online\":true", ServerTestHost.After(friends, "UIActionManager.GetFriends"));
            Assert.Contains("= {\"comparebool\":true}", ServerTestHost.After(friends, "UIActionManager.UserIsFriend"));
            Assert.Contains("= {\"comparebool\":true}", ServerTestHost.After(friends, "UIActionManager.CheckFriendOnline"));
            Assert.Contains("\"battletag\":\"Bobby#" + b + "\"", ServerTestHost.After(friends, "UIActionManager.GetPlayerProfileInfo"));
            Assert.Contains("callback UIActionManager.DeleteFriend {\"comparebool\":true", friends);
            Assert.Contains("= {\"comparebool\":false}", alice.Output.Substring(removed));
            Assert.Contains("= []", ServerTestHost.After(bobby.Output, "UIActionManager.GetFriends"));
        }

        /// <summary>An empty message is answered at once and not sent: the friend's log holds the one message.</summary>
        [Fact]
        public void Chat_MessageToAFriend_InBothLogs_EmptyOneNotSent()
        {
            ServerTestHost.Host alice = _servers.Guest("Alice");
            ServerTestHost.Host bobby = _servers.Guest("Bobby");
            long a = _servers.Account("Alice").UId, b = _servers.Account("Bobby").UId;
            MakeFriends(alice, a, bobby, b);

            // The second message has an empty input. It still gets a callback, but without a
            // message field.
            alice.Run("UIActionManager.SendChatMessage {\"UID\":" + b + ",\"input\":[\"Hello Bobby\"]} _\n" +
                "UIActionManager.SendChatMessage {\"UID\":" + b + ",\"input\":[\"\"]} _\nwait 1\nUIActionManager.GetChatLog {\"UID\":" + b + "}\n");
            // Bobby's output is marked here so that only his notification and his log after
            // Alice's sends are checked.
            int mark = bobby.Output.Length;
            bobby.Run("wait 1\nUIActionManager.GetChatLog {\"UID\":" + a + "}\n");

            Assert.Contains("callback UIActionManager.SendChatMessage {\"comparebool\":true,\"message\":", alice.Output);
            // The closing brace followed by a newline matches only the empty message's bare reply.
            // The sent message's reply carries a message field.
            Assert.Contains("callback UIActionManager.SendChatMessage {\"comparebool\":true}\n", alice.Output);
            string mine = ServerTestHost.After(alice.Output, "UIActionManager.GetChatLog");
            // In her own log the sender's nickname is shown as "Me", and the entry is flagged as
            // her own.
            Assert.Contains("\"senderid\":\"" + a + "\",\"nickname\":\"Me\",\"chatmsg\":\"Hello Bobby\"", mine);
            Assert.Contains("\"ismyself\":true", mine);
            string received = bobby.Output.Substring(mark);
            Assert.Contains("event 15 uid " + a, received);
            string log = ServerTestHost.After(received, "UIActionManager.GetChatLog");
            // The log must open with "= [" here and close with "}]" in the next check, so it holds
            // exactly one entry, and the empty message was never delivered.
            Assert.Contains("= [{\"sprite\":\"portrait_0\",\"UID\":" + a + ",\"senderid\":\"" + a + "\",\"nickname\":\"Alice\",\"chatmsg\":\"Hello Bobby\"", log);
            Assert.Contains("\"ismyself\":false}]", log);
        }

        [Fact]
        public void Announcements_CodedRoomMessageReachesAnotherPlayer_AsText()
        {
            ServerTestHost.Host alice = _servers.Guest("Alice");
            ServerTestHost.Host bobby = _servers.Guest("Bobby");

            // The room message is a JSON object with a coded id and parameters, sent to the lobby
            // room.
            bobby.Run("GameClientMgr.SendRoomMessage lobby {\"id\":\"HERO_BOUGHT\",\"params\":{\"nickname\":\"Bobby\",\"heroId\":104}} _ _\nwait 1\n");
            // Alice's output is marked so that the event and the announcement are looked for only
            // after Bobby's send.
            int mark = alice.Output.Length;
            alice.Run("wait 1\nUIActionManager.GetAnnouncementMsg {}\n");

            Assert.Contains("callback GameClientMgr.SendRoomMessage Completed", bobby.Output);
            string heard = alice.Output.Substring(mark);
            Assert.Contains("event 79", heard);
            // The coded id comes back as the context, and the parameters are filled into readable
            // text. Here timerlength is the string "10", while the plain announcements in
            // SocialRuleTests give it as the number 10.
            Assert.Contains("= {\"comparebool\":true,\"context\":\"HERO_BOUGHT\",\"timerlength\":\"10\",\"chatmsg\":\"Bobby has summoned Paladin!\"}", heard);
        }

        /// <summary>
        /// Carol (made on the server) has 5 wins from before this month and 2 in it, Alice a win and a loss in her team:
        /// the all-time and monthly boards rank both, the friends' board only Alice (no friends), the team board her team.
        /// </summary>
        [Fact]
        public void Leaderboards_AllTimeMonthFriendsTeamsAndTeamRank()
        {
            ServerTestHost.Host alice = _servers.Guest("Alice");
            alice.Run("APIManager.CreateTeam {\"teamname\":\"Knights\",\"teammode\":0} _\nwait 1\n");
            long a = _servers.Account("Alice").UId, c;
            int team;
            // The accounts are made and changed directly on the server, inside its Sync lock.
            lock (_servers.Server.Sync)
            {
                Account carol = _servers.Server.NewAccount(AccountType.ActualAccount, "Carol");
                // Wins set directly counts toward the all-time total but not toward the month.
                // After the two CountBattle wins Carol shows 7 all-time and 2 this month.
                carol.Wins = 5;
                _servers.Server.CountBattle(carol, true);
                _servers.Server.CountBattle(carol, true);
                Account account = _servers.Server.Find(a);
                // One win and one loss give Alice 1/1 with a net of 0, and her team shows the same
                // 1/1.
                _servers.Server.CountBattle(account, true);
                _servers.Server.CountBattle(account, false);
                c = carol.UId;
                // Alice's team is the only one on the server, so Single yields its id.
                team = _servers.Server.Teams.Keys.Single();
            }

            // The output before the queries is kept so that only their answers are searched after
            // the cut below.
            string output = alice.Output;
            // The monthly board is asked for the current UTC month and year, which holds the
            // battles counted just above.
            alice.Run("UIActionManager.GetPVPLeaderboard 3 1 _ _\nwait 1\n" +
                "UIActionManager.GetPVPLeaderboard_Month 1 {\"month\":" + DateTime.UtcNow.Month + ",\"year\":" + DateTime.UtcNow.Year + "} _\nwait 1\n" +
                "UIActionManager.GetPVPLeaderboard_Friend _\nwait 1\nUIActionManager.GetTeamLeaderboard 10 _ _\nwait 1\n" +
                "APIManager.GetTeamRank {\"teamid\":" + team + "} _\nwait 1\n");
            output = alice.Output.Substring(output.Length);

            // Alice's row is the same on the all-time board and the monthly board, so it is
            // written once.
            string alicesRow = "\"UID\":\"" + a + "\",\"nickname\":\"Alice\",\"win\":1,\"loss\":1,\"netwin\":0";
            string world = ServerTestHost.After(output, "UIActionManager.GetPVPLeaderboard 3");
            // Ranking goes by net wins: Carol's 7 (and 2 this month) beats Alice's 0, so Carol is
            // first and Alice second on both boards.
            Assert.Contains("\"index\":1,\"rank\":1,\"UID\":\"" + c + "\",\"nickname\":\"Carol\",\"win\":7,\"loss\":0,\"netwin\":7", world);
            Assert.Contains("\"index\":2,\"rank\":2," + alicesRow, world);
            string month = ServerTestHost.After(output, "UIActionManager.GetPVPLeaderboard_Month");
            Assert.Contains("\"rank\":1,\"UID\":\"" + c + "\",\"nickname\":\"Carol\",\"win\":2,\"loss\":0,\"netwin\":2", month);
            Assert.Contains("\"rank\":2," + alicesRow, month);
            string friends = ServerTestHost.After(output, "UIActionManager.GetPVPLeaderboard_Friend");
            // The friends' board shows nicknames with "#" and the UID. With no friends, Alice is
            // its only row.
            Assert.Contains("callback UIActionManager.GetPVPLeaderboard_Friend {\"comparebool\":true,\"list\":[{\"index\":1,\"rank\":1,\"UID\":\"" + a + "\",\"nickname\":\"Alice#" + a + "\",\"win\":1,\"loss\":1,", friends);
            Assert.DoesNotContain("\"UID\":\"" + c + "\"", friends);
            Assert.Contains("\"list\":[{\"index\":1,\"rank\":1,\"teamid\":\"" + team + "\",\"name\":\"Knights\",\"win\":1,\"loss\":1,\"netwin\":0,\"membercount\":1",
                ServerTestHost.After(output, "UIActionManager.GetTeamLeaderboard"));
            Assert.Contains("callback APIManager.GetTeamRank {\"rank\":1,\"comparebool\":true", output);
        }

        /// <summary>A public team: Bobby finds it and is in at once; when Alice disbands it, Bobby is told.</summary>
        [Fact]
        public void Teams_CreateSearchJoinInfo_DisbandTellsTheMember()
        {
            ServerTestHost.Host alice = _servers.Guest("Alice");
            ServerTestHost.Host bobby = _servers.Guest("Bobby");
            long a = _servers.Account("Alice").UId, b = _servers.Account("Bobby").UId;

            // The team is created with teammode 0, the mode in which a join takes effect at once.
            alice.Run("APIManager.CreateTeam {\"teamname\":\"Knights\",\"teammode\":0} _\nwait 1\n");
            int team;
            lock (_servers.Server.Sync)
                team = _servers.Server.Teams.Keys.Single();
            // The keyword "nigh" is only part of "Knights" and still finds the team. The join
            // follows in the same run.
            bobby.Run("APIManager.TeamSearch {\"keyword\":\"nigh\"} _\nwait 1\nAPIManager.JoinTeam {\"teamid\":" + team + "} _\nwait 1\n");
            alice.Run("APIManager.GetTeamInfo {\"teamid\":" + team + "} _\nwait 1\nAPIManager.DisbandTeam _\nwait 1\n");
            // Bobby's output is marked after the disband, so the popup must come from his next
            // frame.
            int mark = bobby.Output.Length;
            bobby.Run("wait 1\n");

            Assert.Contains("callback APIManager.CreateTeam {\"message\":\"Completed\",\"comparebool\":true}", alice.Output);
            Assert.Contains("\"list\":[{\"teamid\":" + team + ",\"name\":\"Knights\",\"membercount\":1,", ServerTestHost.After(bobby.Output, "APIManager.TeamSearch"));
            Assert.Contains("callback APIManager.JoinTeam {\"message\":\"Completed\",\"comparebool\":true}", bobby.Output);
            string info = ServerTestHost.After(alice.Output, "APIManager.GetTeamInfo");
            // The member count is 2 here, against 1 in Bobby's earlier search, which shows the
            // join took effect.
            Assert.Contains("{\"teamid\":" + team + ",\"name\":\"Knights\",\"membercount\":2,", info);
            Assert.Contains("\"UID\":" + a + ",\"battletag\":\"Alice#" + a + "\",\"memberstatus\":1,\"memberrole\":0", info);
            Assert.Contains("\"UID\":" + b + ",\"battletag\":\"Bobby#" + b + "\",\"memberstatus\":1,\"memberrole\":1", info);
            Assert.Contains("callback APIManager.DisbandTeam {\"message\":\"Completed\",\"comparebool\":true}", alice.Output);
            Assert.Contains("popup 1 {\"event\":138,\"message\":\"The team was disbanded.\"}", bobby.Output.Substring(mark));
            // After the disband the server holds no teams, and the former member no longer has a
            // team membership.
            lock (_servers.Server.Sync)
            {
                Assert.Empty(_servers.Server.Teams);
                Assert.Null(_servers.Server.Find(b).TeamMember);
            }
        }
    }

    /// <summary>
    /// The rules the social jobs rest on: the search's length check (the configured length, before the server is asked),
    /// one announcement taken per call, and the team leader's rights to approve, kick and promote.
    /// </summary>
    public class SocialRuleTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own servers, in the same way as SocialTests.
        /// </summary>
        readonly ServerTestHost _servers = new ServerTestHost();

        public void Dispose()
        {
            _servers.Dispose();
        }

        [Fact]
        public void SearchForUser_EmptyOrShorterThanTheConfiguredLength_RefusedWithoutAsking()
        {
            // The minimum length is set to 4 before the host starts. "Bob" (3 characters) is
            // refused, while "Bobb" (4) is searched.
            _servers.SetConfig("MinUsernameLength", "4");
            // This run uses a single host: it registers a guest and waits three frames before
            // searching.
            string output = _servers.Run("APIManager.RegisterAsGuest {\"nickname\":\"Bobby\"}\nwait 3\n" +
                "UIActionManager.SearchForUser {\"input\":\"\"} _\nUIActionManager.SearchForUser {\"input\":\"Bob\"} _\n" +
                "UIActionManager.SearchForUser {\"input\":\"Bobb\"} _\nwait 1\n");

            string empty = ServerTestHost.After(output, "UIActionManager.SearchForUser {\"input\":\"\"}");
            Assert.Contains("callback UIActionManager.SearchForUser {\"comparebool\":false,\"message\":\"Please enter a name to search for.\"}", empty);
            string shorter = ServerTestHost.After(output, "UIActionManager.SearchForUser {\"input\":\"Bob\"}");
            Assert.Contains("callback UIActionManager.SearchForUser {\"comparebool\":false,\"message\":\"Search needs at least 4 characters.\"}", shorter);
            // No server request appears in the two refused slices, so the length check runs before
            // the server is asked.
            Assert.DoesNotContain("SearchUserOperation::Request", empty + shorter);
            Assert.Contains("callback UIActionManager.SearchForUser {\"comparebool\":true,\"list\":[{\"UID\":\"" + _servers.Account("Bobby").UId + "\"",
                ServerTestHost.After(output, "UIActionManager.SearchForUser {\"input\":\"Bobb\"}"));
        }

        /// <summary>Two plain announcements: each call takes the oldest left (plain text under GENERAL), then none is left.</summary>
        [Fact]
        public void GetAnnouncementMsg_TakesOneAnnouncementPerCall_OldestFirst()
        {
            string output = _servers.Run("APIManager.RegisterAsGuest {\"nickname\":\"Alice\"}\nwait 3\n" +
                "GameClientMgr.SendRoomMessage lobby first _ _\nGameClientMgr.SendRoomMessage lobby second _ _\nwait 1\n" +
                "UIActionManager.GetAnnouncementMsg {}\nUIActionManager.GetAnnouncementMsg {}\nUIActionManager.GetAnnouncementMsg {}\n");

            // Only the lines of returned values are kept. The last three answer the three
            // GetAnnouncementMsg calls.
            string[] values = output.Split('\n').Where(l => l.StartsWith("= ")).ToArray();
            // Plain messages come back under GENERAL with a numeric timerlength and in the order
            // they were sent. The third call finds nothing left.
            Assert.Equal(new[] {
                "= {\"comparebool\":true,\"context\":\"GENERAL\",\"chatmsg\":\"first\",\"timerlength\":10}",
                "= {\"comparebool\":true,\"context\":\"GENERAL\",\"chatmsg\":\"second\",\"timerlength\":10}",
                "= {\"comparebool\":false}" }, values.Skip(values.Length - 3));
        }

        /// <summary>
        /// A protected team: Bobby's request waits for the leader (his own approval of it is refused); as a member he can
        /// neither kick nor promote; once Alice promotes him she can no longer kick, and he kicks her. Each player the
        /// leader acts on is told.
        /// </summary>
        [Fact]
        public void TeamLeader_AloneApprovesKicksAndPromotes_TheMemberActedOnIsTold()
        {
            ServerTestHost.Host alice = _servers.Guest("Alice");
            ServerTestHost.Host bobby = _servers.Guest("Bobby");
            long a = _servers.Account("Alice").UId, b = _servers.Account("Bobby").UId;
            string aliceId = "{\"UID\":" + a + "}", bobbyId = "{\"UID\":" + b + "}";
            // This is the reply to a member's kick. The promote reply orders its fields
            // differently, so it is spelled out in full below.
            const string refused = "{\"comparebool\":false,\"message\":\"Only the leader can do that.\"}";

            // Teammode 2 makes joins wait for the leader's approval.
            alice.Run("APIManager.CreateTeam {\"teamname\":\"Knights\",\"teammode\":2} _\nwait 1\n");
            int team;
            lock (_servers.Server.Sync)
                team = _servers.Server.Teams.Keys.Single();
            // Bobby joins and then tries to approve his own request in the same run.
            bobby.Run("APIManager.JoinTeam {\"teamid\":" + team + "} _\nwait 1\nAPIManager.TeamAcceptJoinRequest " + bobbyId + " _\nwait 1\n");
            // His status is still RequestPending, so his self-approval had no effect.
            lock (_servers.Server.Sync)
                Assert.Equal(TeamMemberStatus.RequestPending, _servers.Server.Find(b).TeamMember.Status);
            alice.Run("APIManager.TeamAcceptJoinRequest " + bobbyId + " _\nwait 1\n");
            // These four marks split the outputs into windows: Bobby's run as a member, Alice's
            // run as leader, Bobby's run as the new leader, and Alice's last frame.
            int member = bobby.Output.Length;
            bobby.Run("wait 1\nAPIManager.TeamKick " + aliceId + " _\nwait 1\nAPIManager.TeamPromoteLeader " + bobbyId + " _\nwait 1\n");
            int leader = alice.Output.Length;
            alice.Run("APIManager.TeamPromoteLeader " + bobbyId + " _\nwait 1\nAPIManager.TeamKick " + bobbyId + " _\nwait 1\n");
            int promoted = bobby.Output.Length;
            bobby.Run("wait 1\nAPIManager.TeamKick " + aliceId + " _\nwait 1\n");
            int kicked = alice.Output.Length;
            alice.Run("wait 1\n");

            // The refused self-approval must appear before Bobby's output as a member begins.
            Assert.Contains("callback APIManager.TeamAcceptJoinRequest {\"comparebool\":false,", bobby.Output.Substring(0, member));
            Assert.Contains("callback APIManager.TeamAcceptJoinRequest {\"comparebool\":true,", alice.Output.Substring(0, leader));
            // This window covers Bobby's output from his membership up to his promotion. It holds
            // the popup from Alice's approval and his two refused actions.
            string asMember = bobby.Output.Substring(member, promoted - member);
            Assert.Contains("popup 1 {\"event\":135,", asMember);
            Assert.Contains("callback APIManager.TeamKick " + refused, asMember);
            Assert.Contains("callback APIManager.TeamPromoteLeader {\"message\":\"Only the leader can do that.\",\"comparebool\":false}", asMember);
            string asLeader = alice.Output.Substring(leader, kicked - leader);
            Assert.Contains("callback APIManager.TeamPromoteLeader {\"message\":\"Completed\",\"comparebool\":true}", asLeader);
            // Once Alice has promoted Bobby, her kick is refused, because she is no longer the
            // leader.
            Assert.Contains("callback APIManager.TeamKick " + refused, asLeader);
            string asNewLeader = bobby.Output.Substring(promoted);
            Assert.Contains("popup 1 {\"event\":139,", asNewLeader);
            Assert.Contains("callback APIManager.TeamKick {\"comparebool\":true,", asNewLeader);
            Assert.Contains("popup 1 {\"event\":137,", alice.Output.Substring(kicked));
            lock (_servers.Server.Sync)
            {
                Team knights = _servers.Server.Teams[team];
                // In the end Bobby leads the team and is its only member, after kicking Alice.
                Assert.Equal(b, knights.Info.LeaderID);
                Assert.Equal(new[] { b }, knights.Members.Keys.ToArray());
            }
        }
    }
}
