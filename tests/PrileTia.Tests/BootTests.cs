using System;
using System.IO;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The client's boot with LOAD_FROM_BUNDLE=true: the example host's AppLoader_Bundle against the stand-in CDN of
    /// stubs/GameServer (server status, video list, bundle list, bundles and the remote game.config, DB repos from the
    /// "DB" bundle, AppLoadedEvent), then the rules of the CDN's answers that stop or redirect loading.
    /// The loading page's popups are printed as "loading popup KIND: message" (example/LoadingPopup.cs).
    /// </summary>
    public class BootTests
    {
        static ServerTestHost BundleHost(Action<Settings> configure)
        {
            ServerTestHost host = new ServerTestHost(configure);
            host.SetConfig("LOAD_FROM_BUNDLE", "true");
            return host;
        }

        static int Count(string output, string text)
        {
            return Regex.Matches(output, Regex.Escape(text)).Count;
        }

        [Fact]
        public void BundleBoot_LoadsTheDBFromTheCdn_ThenStartsAgainFromTheCache()
        {
            using (ServerTestHost host = BundleHost(delegate(Settings s) { s.Content.GameConfig = "CLIENT_VERSION=2.0."; }))
            {
                // The client's own Resources hold no DB: every repo must come from the "DB" bundle.
                Directory.Delete(Path.Combine(host.Resources, "DB"), true);
                const string Input = "ConfigManager.GetVersionLabel\nUIActionManager.GetRepoData 7 1\n";
                string output = host.Run(Input);

                Assert.Contains("loading popup video update", output);
                Assert.Equal(3, Count(output, "threads: "));
                Assert.Contains("done load DB", output);
                Assert.Contains("intro@1.ogg not available, need to download", output);
                Assert.True(File.Exists(Path.Combine(host.Data, "intro@1.ogg")));
                Assert.Contains("event 42", output);
                Assert.Contains("AppLoadedEvent", output);
                Assert.Contains("repo 7 DB/Level: 6 rows", output);
                Assert.Contains("\"path\":\"Level/Map1\"", After(output, "UIActionManager.GetRepoData"));
                // The remote game.config's CLIENT_VERSION, then the bundle list's version.
                Assert.Contains("=  v2.0.1", After(output, "ConfigManager.GetVersionLabel"));

                // A new content version with only the Map bundle changed; the config bundle keeps its version, so its
                // new text is not fetched: the cached one is read.
                host.Server.Settings.Content.GameConfig = "CLIENT_VERSION=3.0.";
                host.Server.Settings.Content.BundleVersion = 2;
                host.Server.Settings.Content.Bundles.Find(b => b.Name == "Map").Version = 2;
                output = host.Run(Input);

                Assert.DoesNotContain("loading popup video update", output);
                Assert.Contains("loading popup bundle update", output);
                // The load-on-start DB bundle (from the cache) and the new Map.
                Assert.Equal(2, Count(output, "threads: "));
                Assert.DoesNotContain("need to download", output);
                Assert.Contains("AppLoadedEvent", output);
                Assert.Contains("repo 7 DB/Level: 6 rows", output);
                Assert.Contains("=  v2.0.2", After(output, "ConfigManager.GetVersionLabel"));
            }
        }

        [Fact]
        public void BundleListBuild_NewerStopsTheClientAsOutdated_OlderRestartsOnTheUnreleasedList()
        {
            using (ServerTestHost host = BundleHost(delegate(Settings s) { s.Content.Build = 2; s.Content.UnreleasedBuild = 3; }))
            {
                int exitCode;
                string output = host.Run("", out exitCode);

                Assert.Equal(1, exitCode);
                Assert.Contains("loading popup client outdated", output);
                Assert.Contains("loading stopped before AppLoadedEvent", output);
                Assert.DoesNotContain("done load bundle", output);

                // A client built after the released list reads the unreleased list and starts loading over.
                host.SetConfig("BUILD_VERSION", "3");
                output = host.Run("");

                Assert.Contains("Unreleased client", output);
                Assert.Equal(2, Count(output, "loading popup video update"));
                Assert.Contains("done load DB", output);
                Assert.Contains("AppLoadedEvent", output);
            }
        }

        [Fact]
        public void InactiveServer_StopsLoadingWithTheServersMessage()
        {
            using (ServerTestHost host = BundleHost(delegate(Settings s) { s.Content.ServerActive = false; s.Content.Message = "Back at noon"; }))
            {
                int exitCode;
                string output = host.Run("", out exitCode);

                Assert.Equal(1, exitCode);
                Assert.Contains("loading popup error: Back at noon", output);
                Assert.DoesNotContain("loading popup video update", output);
                Assert.Contains("loading stopped before AppLoadedEvent", output);
            }
        }

        static string After(string output, string command)
        {
            return ServerTestHost.After(output, command);
        }
    }
}
