/*
 * Each test gets a fresh ServerTestHost, feeds it a script of lines through Run and receives the
 * host's whole output as one string. ServerTestHost.Each cuts that output into one piece per
 * occurrence of a command, and the asserts check those pieces for protocol markers and callback
 * results. The server's Account records are then read back under its Sync lock, so the checks
 * cover both what the client printed and what the server stored. Expected message texts come from
 * the shipped ResultString.json rather than literals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The account jobs as the UI presses them in the example host (its own process), against the stand-in servers of
    /// stubs/GameServer started here on free ports: Facebook and GToken sign-in with binding, the account settings,
    /// and the rules they rest on (result codes turned into messages, the order AutoLogin tries stored credentials).
    /// </summary>
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every fact, so each test gets its own host
        /// and accounts from one test never reach the next.
        /// </summary>
        readonly ServerTestHost _host = new ServerTestHost();

        public AccountTests()
        {
            // The scripts reuse these values: localplayer/localpass appear as GToken credentials
            // in the first and last tests, and the Facebook user id is asserted in the stored
            // account info. Changing one here means changing the scripts too.
            _host.Environment["PRILETIA_FB_USER"] = "100000000000001";
            _host.Environment["PRILETIA_FB_TOKEN"] = "local-facebook-token";
            _host.Environment["PRILETIA_GOPLAY_USER"] = "localplayer";
            _host.Environment["PRILETIA_GOPLAY_PASSWORD"] = "localpass";
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>Runs the example host with these lines, the sign-in stand-ins set to their local accounts.</summary>
        string Run(string input)
        {
            return _host.Run(input);
        }

        /// <summary>A message of the result-string repo (31), as the shipped data has it.</summary>
        string ResultString(int id)
        {
            // The file is read and parsed on every call. The row whose id string equals the number
            // is chosen, and its first language entry is returned. An id with no row makes First
            // throw, failing the test.
            JArray rows = JArray.Parse(File.ReadAllText(Path.Combine(_host.Resources, "DB", "ResultString.json")));
            return (string)rows.First(row => (string)row["id"] == id.ToString())["language"][0]["value"];
        }

        Account Find(Func<Account, bool> which)
        {
            // Single throws when no account or more than one account matches, so every lookup also
            // asserts that exactly one such account exists.
            lock (_host.Server.Sync)
                return _host.Server.Accounts.Values.Single(which);
        }

        [Fact]
        public void GTokenRegisterAndLogin_BindGTokenAndFacebook_FacebookLogin_Unbind()
        {
            // The second LoginGToken runs while tester1 is signed in, so it binds the GToken
            // account (BindGTokenOperation) rather than making a new one. Setting FacebookLogin
            // after each Logout, which clears stored login info, leaves Facebook as the kind
            // AutoLogin tries. The first AutoLogin finds tester1 through the bound Facebook id;
            // after UnbindExternal the second gets USER_IS_NOT_REGISTERED.
            string output = Run(
                "APIManager.RegisterGTokenAccount {\"username\":\"newgp\",\"password\":\"newpass1\",\"email\":\"n@example.org\",\"nickname\":\"Newbie\"}\nwait 3\n" +
                "UIActionManager.Logout _\n" +
                "APIManager.LoginGToken {\"username\":\"newgp\",\"password\":\"newpass1\"} _\nwait 3\n" +
                "UIActionManager.Logout _\n" +
                "APIManager.Register {\"username\":\"tester1\",\"password\":\"secret1\",\"email\":\"t1@example.org\"}\nwait 3\n" +
                "APIManager.LoginGToken {\"username\":\"localplayer\",\"password\":\"localpass\"} _\nwait 2\n" +
                "GameClientMgr.BindExternal FacebookProvider _ _\nwait 2\n" +
                "UIActionManager.Logout _\nPreferences.Set FacebookLogin \"\"\n" +
                "UIActionManager.AutoLogin _\nwait 3\n" +
                "GameClientMgr.UnbindExternal tester1 secret1 FacebookProvider _ _\nwait 2\n" +
                "UIActionManager.Logout _\nPreferences.Set FacebookLogin \"\"\n" +
                "UIActionManager.AutoLogin _\nwait 2\n");

            Account gtoken = Find(a => a.Email == "n@example.org");
            Account tester = Find(a => a.Username == "tester1");
            // Index 0 is the newgp login and index 1 the localplayer login made while tester1 was
            // signed in, following the order of the commands in the script.
            string[] gtokenLogins = ServerTestHost.Each(output, "APIManager.LoginGToken");
            Assert.Contains("GTOKEN REGISTER SUCCESS : newgp", output);
            Assert.Contains("callback APIManager.LoginGToken {\"comparebool\":true", gtokenLogins[0]);
            Assert.Contains("GetAccountInfoResult::SUCCESS " + gtoken.UId, gtokenLogins[0]);
            Assert.Contains("BindGTokenOperation::Request", gtokenLogins[1]);
            Assert.Contains("callback APIManager.LoginGToken {\"comparebool\":true", gtokenLogins[1]);
            Assert.Contains("callback GameClientMgr.BindExternal Completed", ServerTestHost.Each(output, "GameClientMgr.BindExternal")[0]);

            string[] facebookLogins = ServerTestHost.Each(output, "UIActionManager.AutoLogin");
            Assert.Contains("LoginExternalOperation::Request", facebookLogins[0]);
            Assert.Contains("GetAccountInfoResult::SUCCESS " + tester.UId, facebookLogins[0]);
            // FbUserId is the PRILETIA_FB_USER value set in the constructor, and GTokenId "1" is
            // the binding made by the second LoginGToken.
            Assert.Contains("\"FbUserId\":\"100000000000001\",\"GTokenId\":\"1\"", facebookLogins[0]);
            Assert.Contains("callback UIActionManager.AutoLogin {\"comparebool\":true", facebookLogins[0]);
            Assert.Contains("callback GameClientMgr.UnbindExternal Completed", ServerTestHost.Each(output, "GameClientMgr.UnbindExternal")[0]);
            Assert.Contains("LoginAccountResult:USER_IS_NOT_REGISTERED", facebookLogins[1]);
            Assert.Contains("callback UIActionManager.AutoLogin {\"comparebool\":false", facebookLogins[1]);

            // Unbinding Facebook leaves the GToken binding in place. Only newgp and tester1 exist,
            // since the bind attached localplayer to tester1 instead of creating a third account.
            Assert.Equal("1", tester.GTokenId);
            Assert.Null(tester.FbUserId);
            lock (_host.Server.Sync)
                Assert.Equal(2, _host.Server.Accounts.Count);
        }

        [Fact]
        public void Settings_NicknameEmailPassword_ResetAndVerifyMails_LogoutKeepsOrClearsLoginInfo()
        {
            // The first ChangePassword gives the old password as the new one and must fail; the
            // second changes it to secret2. LogoutWithoutClearing keeps the stored login info, so
            // the first HasLoginInfo prints True, while Logout clears it and the second prints
            // False.
            string output = Run(
                "APIManager.Register {\"username\":\"tester1\",\"password\":\"secret1\",\"email\":\"t1@example.org\"}\nwait 3\n" +
                "APIManager.ChangeNickName {\"newname\":\"NewNick\"} _\nwait 1\n" +
                "UIActionManager.ChangeEmail {\"input\":[\"secret1\",\"t2@example.org\"]} _\nwait 1\n" +
                "UIActionManager.VerifyEmail _ _\nwait 1\n" +
                "UIActionManager.ChangePassword {\"input\":[\"secret1\",\"secret1\",\"secret1\"]} _\nwait 1\n" +
                "UIActionManager.ChangePassword {\"input\":[\"secret1\",\"secret2\",\"secret2\"]} _\nwait 1\n" +
                "APIManager.ResetPassword {\"username\":\"tester1\"} _\nwait 1\n" +
                "UIActionManager.LogoutWithoutClearing _\nAPIManager.HasLoginInfo\n" +
                "UIActionManager.Logout _\nAPIManager.HasLoginInfo\n");

            Assert.Contains("callback APIManager.ChangeNickName {\"comparebool\":true", output);
            Assert.Contains("callback UIActionManager.ChangeEmail {\"comparebool\":true", output);
            Assert.Contains("callback UIActionManager.VerifyEmail {\"comparebool\":true", output);
            string[] passwords = ServerTestHost.Each(output, "UIActionManager.ChangePassword");
            // Id 28 is the message that the next test expects for INVALID_PASSWORD_SAME_OLD in
            // context 10, so this checks that the same-password refusal reaches the UI translated.
            Assert.Contains("callback UIActionManager.ChangePassword {\"comparebool\":false,\"message\":\"" + ResultString(28) + "\"}", passwords[0]);
            Assert.Contains("callback UIActionManager.ChangePassword {\"comparebool\":true", passwords[1]);
            Assert.Contains("callback APIManager.ResetPassword {\"comparebool\":true", output);
            string[] loginInfo = ServerTestHost.Each(output, "APIManager.HasLoginInfo");
            Assert.Contains("= True", loginInfo[0]);
            Assert.Contains("= False", loginInfo[1]);

            Account account = Find(a => a.Username == "tester1");
            Assert.Equal("NewNick", account.Profile.Nickname);
            Assert.Equal("t2@example.org", account.Email);
            Assert.Equal("secret2", account.Password);
            Assert.Contains(account.Mails, m => m.StartsWith("verify:"));
            Assert.Contains(account.Mails, m => m.StartsWith("reset:"));
        }

        /// <summary>
        /// The context's own table first, then the General table (context 1), then the enum name: the same code has a
        /// message in the e-mail context (9) and only its name in the nickname context (2).
        /// </summary>
        [Fact]
        public void ResultCodes_ContextTableThenGeneralThenEnumName()
        {
            // Each line passes a context number and an enum name. Expected texts are looked up by
            // id in the shipped data, so edits to the message wording don't break this test, but a
            // changed id mapping does.
            string output = Run(
                "APIManager.TranslateResultCodeToString 10 INVALID_PASSWORD_SAME_OLD\n" +
                "APIManager.TranslateResultCodeToString 10 INVALID_TOKEN\n" +
                "APIManager.TranslateResultCodeToString 9 DUPLICATE_EMAIL\n" +
                "APIManager.TranslateResultCodeToString 2 DUPLICATE_EMAIL\n");

            string[] answers = ServerTestHost.Each(output, "APIManager.TranslateResultCodeToString");
            Assert.Contains("= " + ResultString(28), answers[0]);
            Assert.Contains("= " + ResultString(29), answers[1]);
            Assert.Contains("= " + ResultString(4), answers[2]);
            Assert.Contains("= DUPLICATE_EMAIL", answers[3]);
        }

        /// <summary>
        /// With every kind stored, AutoLogin takes GToken; each time the kind it took is removed, the next one runs. The
        /// guest's are stored again before each try, as a login that is not a guest's clears them.
        /// </summary>
        [Fact]
        public void AutoLogin_TriesGTokenThenActualThenFacebookThenGuest()
        {
            // This is prepended before every AutoLogin, because a login that is not a guest's
            // clears the guest credentials.
            string guest = "Preferences.Set GuestUserId 100999\nPreferences.Set GuestPassword guestpass\n";
            // Try one takes GToken with everything stored. Deleting GTokenUsername leaves Actual
            // (nobody1) for try two. Deleting ActualUsername leaves Facebook for try three.
            // Deleting FacebookLogin leaves only the guest for try four. LogoutWithoutClearing
            // keeps the remaining kinds stored between tries.
            string output = Run(
                "Preferences.Set FacebookLogin \"\"\nPreferences.Set ActualUsername nobody1\nPreferences.Set ActualPassword nopass1\n" +
                "Preferences.Set GTokenUsername localplayer\nPreferences.Set GTokenPassword localpass\n" + guest +
                "UIActionManager.AutoLogin _\nwait 3\n" +
                "UIActionManager.LogoutWithoutClearing _\nPreferences.Delete GTokenUsername\n" + guest +
                "UIActionManager.AutoLogin _\nwait 1\n" +
                "Preferences.Delete ActualUsername\n" + guest +
                "UIActionManager.AutoLogin _\nwait 3\n" +
                "UIActionManager.LogoutWithoutClearing _\nPreferences.Delete FacebookLogin\n" + guest +
                "UIActionManager.AutoLogin _\nwait 1\n");

            string[] logins = ServerTestHost.Each(output, "UIActionManager.AutoLogin");
            // Every try must show its own mark and none of the other three, making sixteen checks.
            // For example, i=1 requires LoginActualOperation::Request in logins[1] and forbids
            // "LOGIN TO GTOKEN" there. The failure message names the try and the mark.
            string[] marks = { "LOGIN TO GTOKEN", "LoginActualOperation::Request", "LoginExternalOperation::Request", "LoginGuestOperation::Request" };
            for (int i = 0; i < marks.Length; i++)
                for (int j = 0; j < marks.Length; j++)
                    Assert.True(logins[i].Contains(marks[j]) == (i == j), "AutoLogin " + (i + 1) + ": " + marks[j]);
        }
    }
}
