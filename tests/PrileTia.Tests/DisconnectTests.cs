using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GameServer;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.UserType;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The lobby connection's loss and the lobby's pushes, through the client's own classes as the example host runs
    /// them (PhotonClient, ServerManager, PhotonDataManager, APIManager's disconnect handling, the popups), against
    /// the stand-in servers of stubs/GameServer started here on free ports and stopped or restarted mid-session.
    /// </summary>
    public class DisconnectTests : IDisposable
    {
        readonly DisconnectEnv _env = new DisconnectEnv();

        public void Dispose()
        {
            _env.Dispose();
        }

        [Fact]
        public void ServerStoppedMidSession_ClientShowsTheRetryAndLogsInAgainOnceItIsBack_EachTime()
        {
            ServerTestHost.Host host = _env.StartHost();
            host.LogIn("APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\n");
            // Taken right after the guest registers, so the lobby session can be looked up by this
            // uid once the client is back.
            long uid = _env.OnlyAccount().UId;

            _env.Server.Stop();
            // Only text printed after this mark is checked, so the login's own output cannot
            // satisfy the assertions below.
            int mark = host.Output.Length;
            // Two ticks with the server down let the client notice the loss and open the reconnect
            // popup before the server returns.
            host.Run("wait 2\n");
            _env.Server.Start();
            // Thirteen ticks leave the retry time to reconnect. CheckLoginState then prints its
            // value as a "= " line.
            host.Run("wait 13\nUIActionManager.CheckLoginState true\n");

            string after = host.Output.Substring(mark);
            Assert.Contains("popup 38 {\"message\":\"The server 127.0.0.1:" + _env.Server.Settings.Ports.Lobby + " closed the connection\\nReconnecting...\"}", after);
            // Slicing from the first retry makes the login checks apply only to what followed it.
            // If no retry was printed, IndexOf gives -1 and Substring throws, failing the test
            // here.
            string retry = after.Substring(after.IndexOf("RetryConnectCoroutine 1"));
            Assert.Contains("JoinLobbyOperation::RegisterResult:Completed", retry);
            Assert.Contains("ChatClient::HandleOnLogin", retry);
            Assert.Contains("LoginChatOperation::GetRankResult: Completed", retry);
            // Popup 1 is the give-up notice; its absence shows the client never stopped retrying.
            Assert.DoesNotContain("popup 1 ", after);
            Assert.Contains("= {\"comparebool\":true}", retry);
            // The lobby session is read under Server.Sync, the lock these tests hold for every
            // read or change of server state.
            lock (_env.Server.Sync)
                Assert.NotNull(_env.Server.Photon.LobbySession(uid));

            // Back online, the player closes the popup; the next loss is met the same way.
            host.Run("UIPopup.CloseAllPopup\n");
            // A second stop after the popup is closed shows the reconnect popup opens again rather
            // than only once per run.
            _env.Server.Stop();
            mark = host.Output.Length;
            host.Run("wait 2\n");
            Assert.Contains("popup 38 {", host.Output.Substring(mark));
        }

        [Fact]
        public void SecondLoginOfTheAccount_KicksTheFirstDevice_WhichLogsOutAndForgetsTheLogin()
        {
            // The account is made before either host starts, so both can log in with the same
            // username and password.
            lock (_env.Server.Sync)
            {
                Account account = _env.Server.NewAccount(AccountType.ActualAccount, "Tester");
                account.Username = "tester1";
                account.Password = "secret1";
            }
            const string login = "APIManager.Login {\"username\":\"tester1\",\"password\":\"secret1\"}\n";
            ServerTestHost.Host first = _env.StartHost();
            ServerTestHost.Host second = _env.StartHost();
            first.LogIn(login);
            second.LogIn(login);

            int mark = first.Output.Length;
            // The first host's script is started with Send so it runs while the second host logs
            // in again; Join later waits for it to finish. Two ticks allow the kick notice, then
            // the popup is closed, then ten ticks pass before the login info is checked.
            first.Send("wait 2\nUIPopup.CloseAllPopup\nwait 10\nUIActionManager.HasLoginInfo\n");
            second.Run("wait 13\n");
            first.Join();

            string kicked = first.Output.Substring(mark);
            Assert.Contains("popup 1 {\"message\":\"Account was used on another device\"}", kicked);
            // If no logout was printed, IndexOf gives -1 and this check fails, as it does when
            // logout comes before the notice closes.
            Assert.True(kicked.IndexOf("\nlogout\n") > kicked.IndexOf("popup 1 closed"), "no logout once the notice is closed");
            // false here means the kicked device dropped its saved login.
            Assert.Equal("= {\"comparebool\":false}", DisconnectEnv.LastValue(kicked));
            Assert.DoesNotContain("popup 38", kicked);
            Assert.DoesNotContain("popup 1 ", second.Output);
            Assert.DoesNotContain("popup 38", second.Output);
        }

        [Fact]
        public void DataChangedOnTheServer_ClientReReadsOnlyThatPart()
        {
            ServerTestHost.Host host = _env.StartHost();
            host.LogIn("APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\n");

            int mark = host.Output.Length;
            host.Run("UIActionManager.SetAvatar 1\nUIActionManager.ConfirmAvatar\nwait 3\nGameClientMgr.GetMyProfileInfo\n");

            string after = host.Output.Substring(mark);
            Assert.Contains("InvalidateData calledPrileTia.Endgods.Net.Operation.GetProfileInfoOperation", after);
            // Exactly one Get...Operation::Request line proves only the profile part was re-read
            // after the server's change.
            Assert.Equal(new[] { "GetProfileInfoOperation::Request" }, after.Split('\n').Where(l => l.StartsWith("Get") && l.EndsWith("Operation::Request")).ToArray());
            Assert.Contains("GetProfileInfo Okay\nevent 17", after);
            // LastIndexOf picks the output of the final profile request, which must carry the new
            // avatar.
            Assert.Contains("\"AvatarId\":1", after.Substring(after.LastIndexOf("> GameClientMgr.GetMyProfileInfo")));
        }
    }

    /// <summary>
    /// The client's disconnect rules: outside a battle the reconnect popup opens once and three retries are made
    /// before the player is sent back keeping the saved login; with the battle scene up the player is told at once
    /// and no retry is made; a relogin push only raises its UI event.
    /// </summary>
    public class DisconnectRuleTests : IDisposable
    {
        readonly DisconnectEnv _env = new DisconnectEnv();

        public void Dispose()
        {
            _env.Dispose();
        }

        [Fact]
        public void ServerGoneForGood_ThreeRetriesOutsideBattle_NoneInBattle_ReloginPushOnlyRaisesItsEvent()
        {
            const string register = "APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\n";
            ServerTestHost.Host lobby = _env.StartHost();
            ServerTestHost.Host battle = _env.StartHost();
            lobby.LogIn(register);
            long uid = _env.OnlyAccount().UId;
            battle.LogIn(register);
            // This host has the battle scene up, so its loss follows the in-battle rule: an
            // immediate notice and no retry.
            battle.Run("UIActionManager.LoadSceneAsync InGame 4\nwait 1\n");

            lock (_env.Server.Sync)
                _env.Server.Photon.Push(_env.Server.Photon.LobbySession(uid), ClientEventCode.ReLoginNewLobby, new ReLoginEvent());
            int mark = lobby.Output.Length;
            lobby.Run("wait 1\n");
            string relogin = lobby.Output.Substring(mark);
            Assert.Contains("event 104", relogin);
            Assert.DoesNotContain("popup", relogin);

            _env.Server.Stop();
            mark = lobby.Output.Length;
            int battleMark = battle.Output.Length;
            // Thirty-eight ticks cover all three retries and the final notice before it is closed
            // and the saved login is checked.
            lobby.Send("wait 38\nUIPopup.CloseAllPopup\nwait 1\nUIActionManager.HasLoginInfo\n");
            battle.Run("wait 14\n");
            lobby.Join();

            string outside = lobby.Output.Substring(mark);
            // Single fails on zero or on several matching lines, so the reconnect popup must open
            // exactly once.
            Assert.Single(outside.Split('\n').Where(l => l.StartsWith("popup 38 {")));
            Assert.Contains("RetryConnectCoroutine 3", outside);
            Assert.DoesNotContain("RetryConnectCoroutine 4", outside);
            Assert.Contains("popup 1 {\"message\":\"Could not reconnect to the server.\"}", outside);
            Assert.True(outside.IndexOf("\nlogout\n") > outside.IndexOf("popup 1 closed"), "no logout once the notice is closed");
            // true here, unlike after a kick: giving up on reconnecting keeps the saved login.
            Assert.Equal("= {\"comparebool\":true}", DisconnectEnv.LastValue(outside));

            string inBattle = battle.Output.Substring(battleMark);
            Assert.Contains("popup 1 {\"message\":\"The server 127.0.0.1:" + _env.Server.Settings.Ports.Lobby + " closed the connection\"}", inBattle);
            Assert.DoesNotContain("popup 38", inBattle);
            Assert.DoesNotContain("RetryConnectCoroutine", inBattle);
        }
    }

    /// <summary>
    /// The stand-in servers (ServerTestHost) and example hosts run against them.
    /// </summary>
    sealed class DisconnectEnv : IDisposable
    {
        readonly ServerTestHost _servers = new ServerTestHost();

        public Server Server
        {
            get { return _servers.Server; }
        }

        public ServerTestHost.Host StartHost()
        {
            return _servers.StartHost();
        }

        public Account OnlyAccount()
        {
            return _servers.OnlyAccount();
        }

        /// <summary>The last value a handler returned in that output.</summary>
        public static string LastValue(string output)
        {
            // Returns null when no "= " line exists, and the Assert.Equal that compares it then
            // fails.
            return output.Split('\n').LastOrDefault(l => l.StartsWith("= "));
        }

        public void Dispose()
        {
            _servers.Dispose();
        }
    }
}
