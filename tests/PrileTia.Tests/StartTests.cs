/*
 * Runs the example program as a child dotnet process and feeds it a command script on standard
 * input. It returns the program's standard output and exit code. Every run gets a new data folder,
 * and it can be pointed at another resources folder. One test checks a full load. The other copies
 * the resources, removes one repo file, and expects loading to stop with exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The program's start as the README runs it: the example host builds the Main scene and loads through
    /// the game's own AppLoader_Static, RepoManager and repos, in its own process.
    /// </summary>
    public class StartTests
    {
        public static string RunExample(string input, string resources, out int exitCode)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "PrileTia.Example.dll");
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\"");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.UseShellExecute = false;
            // A new temporary data folder for every run keeps state from earlier runs out.
            info.Environment["PRILETIA_DATA"] = Path.Combine(Path.GetTempPath(), "priletia-start-" + Guid.NewGuid().ToString("N"));
            if (resources != null)
                info.Environment["PRILETIA_RESOURCES"] = resources;
            using (Process process = Process.Start(info))
            {
                // Standard error is read asynchronously and thrown away, so a full error pipe
                // cannot stall the child while standard output is read to the end.
                process.ErrorDataReceived += delegate { };
                process.BeginErrorReadLine();
                process.StandardInput.Write(input);
                // Closing standard input marks the end of the script for the child.
                process.StandardInput.Close();
                // Standard output is read to the end before WaitForExit, so the child is never
                // blocked writing into a full pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        static string ResourcesFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            // The search climbs from the test binaries' folder through its parents until it finds
            // the game's Resources folder.
            while (!Directory.Exists(Path.Combine(dir.FullName, "002_PrileTia", "Resources")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "002_PrileTia", "Resources");
        }

        /// <summary>
        /// Copies files and subfolders recursively. File.Copy throws if a target file already
        /// exists, so the target must be new.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        [Fact]
        public void Start_LoadsEveryRepoAndRaisesAppLoaded()
        {
            int exitCode;
            // The script asks for repo 7 after start-up. Its row count and a map path show that
            // the level data was loaded.
            string output = RunExample("UIActionManager.GetRepoData 7 1\n", null, out exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("event 42", output);
            Assert.Contains("AppLoadedEvent", output);
            Assert.Contains("repo 7 DB/Level: 6 rows", output);
            Assert.Contains("\"path\":\"Level/Map1\"", output);
        }

        [Fact]
        public void Start_StopsWhereARepoFileIsMissing()
        {
            string resources = Path.Combine(Path.GetTempPath(), "priletia-res-" + Guid.NewGuid().ToString("N"));
            Copy(ResourcesFolder(), resources);
            // Removing the level repo's file makes the load stop at that repo.
            File.Delete(Path.Combine(resources, "DB", "Level.json"));
            try
            {
                int exitCode;
                string output = RunExample("", resources, out exitCode);

                Assert.Equal(1, exitCode);
                Assert.Contains("loading stopped before AppLoadedEvent", output);
                Assert.DoesNotContain("event 42", output);
            }
            finally
            {
                // The copied resources are deleted even when an assertion fails.
                Directory.Delete(resources, true);
            }
        }
    }
}
