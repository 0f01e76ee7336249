/*
 * Drives the example host's login through its own network layer against locally started servers,
 * then checks both the host's printed output and the server's account records. Each test gets a
 * fresh ServerTestHost from the constructor, and Dispose shuts it down. Each Run call starts a new
 * host process on the same data folder, so a later run finds what an earlier run saved. After cuts
 * out the output of one command line, and OnlyAccount fails unless the server holds exactly one
 * account.
 */
using System;
using System.Linq;
using GameServer;
using PrileTia.Endgods.UserType;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The client's login chains through its own network layer (WebClientJson, PhotonClient, the chat client), as the
    /// example host runs them in its own process, against the stand-in servers of stubs/GameServer started here on free
    /// ports (ServerTestHost).
    /// </summary>
    public class ServerLoginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own servers on fresh
        /// ports and an empty account store.
        /// </summary>
        readonly ServerTestHost _host = new ServerTestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        string Run(string input)
        {
            return _host.Run(input);
        }

        static string After(string output, string command)
        {
            return ServerTestHost.After(output, command);
        }

        Account OnlyAccount()
        {
            return _host.OnlyAccount();
        }

        [Fact]
        public void GuestRegister_LogsInToLobbyAndChatAndGetsPlayerData_ThenAutoLoginBringsItBack()
        {
            // The "wait 4" line keeps the host running so the login chain can finish before Run
            // closes its input and reads the output.
            string output = Run("APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\nwait 4\n");

            Assert.Contains("JoinLobbyOperation::RegisterResult", output);
            Assert.Contains("GetPlayerInfo Okay", output);
            Assert.Contains("GetGameInfo Okay", output);
            Assert.Contains("GetHistoryRecord Okay", output);
            Assert.Contains("GetAccountInfoResult::SUCCESS", output);
            Assert.Contains("DONE LOGIN", output);
            Account account = OnlyAccount();
            Assert.Equal(AccountType.GuestAccount, account.Type);
            Assert.Equal("Tester", account.Profile.Nickname);

            // This second process reads the data folder the first one saved to, so AutoLogin finds
            // the guest from above and logs in with it instead of registering again.
            output = Run("APIManager.AutoLogin _\nwait 4\n");

            Assert.Contains("LoginGuestOperation::Request", output);
            Assert.Contains("callback APIManager.AutoLogin {\"comparebool\":true", output);
            Assert.Contains("GetPlayerInfo Okay", output);
            // Assert.Same shows that auto-login reused the one Account object rather than creating
            // a second account.
            Assert.Same(account, OnlyAccount());
        }

        [Fact]
        public void GuestUpgrade_ThenUsernameLogin_RefusesAWrongPassword()
        {
            string output = Run(
                "APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\nwait 4\n" +
                "APIManager.Register {\"username\":\"tester1\",\"password\":\"secret1\",\"email\":\"t1@example.org\"}\nwait 3\n" +
                "APIManager.Logout {}\nwait 1\n" +
                "APIManager.Login {\"username\":\"tester1\",\"password\":\"wrong12\"}\nwait 3\n" +
                "APIManager.Login {\"username\":\"tester1\",\"password\":\"secret1\"}\nwait 4\n");

            // "APIManager.Register {" doesn't match the earlier "RegisterAsGuest {" line, so this
            // checks only the upgrade step, and OnlyAccount shows the guest was upgraded in place.
            Assert.Contains("UpgradeGuestOperation::Request", After(output, "APIManager.Register {"));
            Account account = OnlyAccount();
            Assert.Equal(AccountType.ActualAccount, account.Type);
            Assert.Equal("tester1", account.Username);
            Assert.Equal("t1@example.org", account.Email);
            // Each Login line differs only in its password, so After picks out the refused attempt
            // and the accepted one separately.
            Assert.DoesNotContain("DONE LOGIN", After(output, "APIManager.Login {\"username\":\"tester1\",\"password\":\"wrong12\"}"));
            string login = After(output, "APIManager.Login {\"username\":\"tester1\",\"password\":\"secret1\"}");
            Assert.Contains("JoinLobbyOperation::RegisterResult", login);
            Assert.Contains("GetPlayerInfo Okay", login);
            Assert.Contains("DONE LOGIN", login);
        }
    }
}
