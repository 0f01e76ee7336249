using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The tutorial and the settings as the UI presses them in the example host (its own process), against the
    /// stand-in servers of stubs/GameServer started here on free ports.
    /// </summary>
    public class TutorialSettingsTests : IDisposable
    {
        readonly ServerTestHost _host = new ServerTestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// The tutorial's flags (cleared at logout and at login), its gift, the shop entry of its forced buy, its
        /// progress saved on the server; then a campaign level in tutorial mode: the switch-side step once the
        /// player's throne is hit, the player's taps playing the opponent's deck after SwitchSide and the own deck
        /// again after RestoreSide (each a hero only that deck has), the AI taking the other side each time.
        /// </summary>
        [Fact]
        public void Tutorial_FlagsGiftForcedBuyProgress_SwitchSideStepInACampaignLevel()
        {
            ServerTestHost.Host host = _host.Guest("Tester");
            host.Run(
                "UIActionTutorialCommands.SetTutorialFlag 3\n" +
                "UIActionManager.LogoutWithoutClearing _\n" +
                "UIActionTutorialCommands.GetTutorialFlag 3\n" +
                "UIActionTutorialCommands.SetTutorialFlag 5\n" +
                "UIActionManager.AutoLogin _\nwait 3\n" +
                "UIActionTutorialCommands.GetTutorialFlag 5\n" +
                "APIManager.ViewGift {\"index\":0,\"UID\":0,\"istutorial\":true} _\n" +
                "UIListItem_Hero.Init {\"id\":101}\nUIListItem_Hero.Locked\n" +
                "UIActionTutorialCommands.SetTutorialFlag 4\nUIActionTutorialCommands.GetTutorialFlag 4\n" +
                "UIListItem_Hero.Refresh\nUIListItem_Hero.Locked\n" +
                "APIManager.SaveTutorialProgress 3\n" +
                "UIActionManager.SetFactionAsHeaven\n" +
                "UIActionManager.SetSelectedDeck [{\"id\":101},{\"id\":102},{\"id\":201},{\"id\":202}]\n" +
                "GameManager.SetTutorialMode true\n" +
                "UIActionManager.SetGameAsLocal\n" +
                "UIActionManager.SetSelectedStage {\"id\":1}\n" +
                "UIActionManager.JoinGame _\n" +
                "UIActionManager.LoadSceneAsync InGame 4\nwait 2\n" +
                "InGameManager.LocalPlayerReady\n" +
                "UIActionManager.ActivateAI\n");
            for (int i = 0; i < 60 && !host.Output.Contains("\nevent 50\n"); i++)
                host.Run("wait 1\n");
            host.Run("InGameManager.SwitchSide\nInGameManager.SwitchedSide\nAIManager.GetAIPlayerIndex\n");
            Tap(host, 203);
            host.Run("InGameManager.RestoreSide\nInGameManager.SwitchedSide\nAIManager.GetAIPlayerIndex\n");
            Tap(host, 101);
            string output = host.Output;

            Assert.Contains("= False", ServerTestHost.After(output, "UIActionTutorialCommands.GetTutorialFlag 3"));
            Assert.Contains("= False", ServerTestHost.After(output, "UIActionTutorialCommands.GetTutorialFlag 5"));
            Assert.Contains("= True", ServerTestHost.After(output, "UIActionTutorialCommands.GetTutorialFlag 4"));
            Assert.Contains("callback APIManager.ViewGift {\"index\":0,\"UID\":0,\"amount\":100,\"comparetype\":1,\"message\":\"A gift to start with.\"",
                ServerTestHost.After(output, "APIManager.ViewGift"));
            Assert.Contains("= True", ServerTestHost.After(output, "UIListItem_Hero.Locked"));
            Assert.Contains("= False", ServerTestHost.After(Since(output, "UIListItem_Hero.Refresh"), "UIListItem_Hero.Locked"));
            Assert.Contains("PhotonClient::Response CompleteTutorialResponse Completed", output);

            Assert.Contains("\nevent 50\n", ServerTestHost.After(output, "UIActionManager.ActivateAI"));
            string switched = Since(output, "InGameManager.SwitchSide");
            string restored = Since(output, "InGameManager.RestoreSide");
            switched = switched.Substring(0, switched.Length - restored.Length);
            Assert.Contains("= True", ServerTestHost.After(switched, "InGameManager.SwitchedSide"));
            Assert.Contains("= 0", ServerTestHost.After(switched, "AIManager.GetAIPlayerIndex"));
            Assert.Contains("event 30 uid 203", switched);
            Assert.Contains("= False", ServerTestHost.After(restored, "InGameManager.SwitchedSide"));
            Assert.Contains("= 1", ServerTestHost.After(restored, "AIManager.GetAIPlayerIndex"));
            Assert.Contains("event 30 uid 101", restored);
            Assert.DoesNotContain("Exception", output);

            lock (_host.Server.Sync)
                Assert.Equal(3, _host.Server.Accounts.Values.Single().CompletedTutorial);
        }

        /// <summary>
        /// The settings page: sound and effects, the resolution and full screen kept in PlayerPrefs and read back at the
        /// next start (same data folder, two runs), the language list and a switch of language, the links opening their
        /// configured addresses, the screenshot shared, the close button ending the program.
        /// </summary>
        [Fact]
        public void Settings_SoundGraphicsAcrossARestart_Language_Links_Share_Close()
        {
            _host.SetConfig("ANDROID_RATE_US_URL", "http://rate.example/app");
            _host.SetConfig("SURVEY_URL", "http://survey.example/form");
            _host.SetConfig("SUPPORT_URL", "http://support.example/help");
            string first = _host.Run(
                "ConfigManager.SetGlobalVol 0.5\nConfigManager.SetMusicVol 0.25\nConfigManager.SetSFXVol 0\n" +
                "ConfigManager.EnableFX false\nConfigManager.EnableAnnouncerVoice false\n" +
                "ConfigManager.GLOBAL_VOL\nConfigManager.MUSIC_VOL\nConfigManager.SFX_VOL\nConfigManager.ENABLE_FX\nConfigManager.ENABLE_ANNOUNCER_VOICE\n" +
                "GraphicManager.GetResolutionList\n" +
                "GraphicManager.ChangeResolution {\"resolution\":\"800x600\"}\nGraphicManager.SetFullScreen true\nGraphicManager.ApplySettings\n" +
                "LanguageManager.GetLanguageList\n" +
                "LanguageManager.SetLanguage lang {\"lang\":1}\nLanguageManager.GetString 363\n" +
                "ConfigManager.SetLanguage 0\nConfigManager.GAME_LANGUAGE\n" +
                "UIActionManager.OpenRateUsLink\nUIActionManager.OpenSurveylink\nUIActionManager.OpenSupportWebsite\nUIActionManager.OpenUpdateLink\n" +
                "UIActionTakeScreenshot.ScheduleScreenshot\n" +
                "UIActionManager.CloseApp\nLanguageManager.GetLanguageList\n");
            string second = _host.Run("UISetFlag.CheckFlag 12\nGraphicManager.SetFullScreen false\nGraphicManager.ApplySettings\n");

            string[] values = { "GLOBAL_VOL", "MUSIC_VOL", "SFX_VOL", "ENABLE_FX", "ENABLE_ANNOUNCER_VOICE" };
            string[] expected = { "0.5", "0.25", "0", "False", "False" };
            for (int i = 0; i < values.Length; i++)
                Assert.EndsWith("\n= " + expected[i], ServerTestHost.After(first, "ConfigManager." + values[i]));
            Assert.Contains("= [{\"resolution\":\"800x600\"},{\"resolution\":\"1280x720\"},{\"resolution\":\"1920x1080\"}]", first);
            Assert.Contains("= [{\"id\":\"0\",\"name\":\"English\"},{\"id\":\"1\",\"name\":\"Deutsch\"}]", first);
            Assert.Contains("= Erfolg!", ServerTestHost.After(first, "LanguageManager.GetString 363"));
            Assert.Contains("= 0", ServerTestHost.After(first, "ConfigManager.GAME_LANGUAGE"));
            Assert.Contains("url http://rate.example/app", ServerTestHost.After(first, "UIActionManager.OpenRateUsLink"));
            Assert.Contains("url http://survey.example/form", ServerTestHost.After(first, "UIActionManager.OpenSurveylink"));
            Assert.Contains("url http://support.example/help", ServerTestHost.After(first, "UIActionManager.OpenSupportWebsite"));
            Assert.Contains("url " + ConfigManager.UPDATE_URL, ServerTestHost.After(first, "UIActionManager.OpenUpdateLink"));
            Assert.Contains("sdk AN_SocialSharingProxy.StartShareIntent(a, b, , image:32, )", ServerTestHost.After(first, "UIActionTakeScreenshot.ScheduleScreenshot"));
            Assert.Equal(1, first.Split("> LanguageManager.GetLanguageList").Length - 1);

            // The second start read the choice back (GraphicManager.Init): the full-screen flag, and the resolution
            // that ApplySettings writes again.
            Assert.Contains("= True", ServerTestHost.After(second, "UISetFlag.CheckFlag 12"));
            string prefs = File.ReadAllText(Path.Combine(_host.Data, "PlayerPrefs.txt"));
            Assert.Contains("i\tScreenmanager Resolution Width\t800\n", prefs);
            Assert.Contains("i\tScreenmanager Resolution Height\t600\n", prefs);
            Assert.Contains("i\tScreenmanager Is Fullscreen mode\t0\n", prefs);
        }

        /// <summary>The output from the first run of that command line on.</summary>
        static string Since(string output, string command)
        {
            int start = output.IndexOf("> " + command);
            Assert.True(start >= 0, "no output for " + command);
            return output.Substring(start);
        }

        /// <summary>The battle page's taps of a hero on the middle lane, once a second until it has spawned.</summary>
        static void Tap(ServerTestHost.Host host, int hero)
        {
            string tap = "UIActionManager.InGameSelectHero {\"id\":" + hero + "}\nUIActionManager.InGameSelectLane {\"id\":1}\nwait 1\n";
            int from = host.Output.Length;
            for (int i = 0; i < 20 && !host.Output.Substring(from).Contains("event 30 uid " + hero); i++)
                host.Run(tap);
        }
    }
}
