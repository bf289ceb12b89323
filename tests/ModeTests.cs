/*
 * Drives the built installer as a child process in its command-line test modes. The test then
 * checks its exit code, the report file it writes and the files it leaves on disk. Scratch gives
 * each test its own temporary folder and starts child processes under Mono. Its static constructor
 * sets the proxy variable before any child starts, so every child inherits it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GarviVan;
using Xunit;

namespace FenvaviaInstaller.Tests
{
    internal static class Scratch
    {
        // Every run of Install in these tests, in this process or in a child, goes through a closed
        // loopback port, so it ends at once on the engine's download error.
        static Scratch()
        {
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:9");
        }

        public static string Folder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets a new folder.
            // The folders are left in place after the run.
            string dir = Path.Combine(Path.GetTempPath(), "fenvavia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs the built installer with Mono, as its users start it, and returns its exit code.
        /// </summary>
        public static int Installer(params string[] args)
        {
            // The first argument is the installer assembly's own path. Each argument is wrapped in
            // double quotes, so paths with spaces stay whole.
            string line = string.Join(" ", new[] { typeof(Engine).Assembly.Location }.Concat(args).Select(a => "\"" + a + "\""));
            using (Process process = Process.Start(new ProcessStartInfo("mono", line) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    public class ModeTests
    {
        /// <summary>
        /// This sets up a Minecraft folder with empty profiles and user options, plus an empty java
        /// file. It then runs --install-test, which must exit with 1 because the download fails.
        /// </summary>
        private static string Install(string dir, string report)
        {
            string minecraft = Path.Combine(dir, "minecraft"), java = Path.Combine(dir, "java.exe"), root = Path.Combine(dir, "R");
            Directory.CreateDirectory(minecraft);
            File.WriteAllText(Path.Combine(minecraft, "launcher_profiles.json"), "{\"profiles\":{}}");
            File.WriteAllText(Path.Combine(minecraft, "options.txt"), "renderDistance:48\nfov:0.25\nlastServer:example.org\n");
            File.WriteAllText(java, "");
            Assert.Equal(1, Scratch.Installer("--install-test", "--root", root, "--minecraft-dir", minecraft, "--java", java, "--report", report));
            return root;
        }

        [Fact]
        public void InstallTestUnpacksThePackAndMergesSettingsUpToTheDownloads()
        {
            string dir = Scratch.Folder(), report = Path.Combine(dir, "report.txt");
            string game = Path.Combine(Install(dir, report), "game");
            Assert.Contains("Téléchargement interrompu", File.ReadAllText(report));
            // The game folder, unpacked before the download failed, must already pass VerifyGame.
            Engine.VerifyGame(game);
            string[] options = File.ReadAllLines(Path.Combine(game, "options.txt"));
            // The user's renderDistance of 48 ends up as 32, fov:0.25 carries over, and no
            // lastServer line is kept.
            Assert.Contains("renderDistance:32", options);
            Assert.Contains("fov:0.25", options);
            Assert.DoesNotContain(options, l => l.StartsWith("lastServer:"));

            // Giving only --root, without --minecraft-dir, makes this mode refuse to run.
            Assert.Equal(1, Scratch.Installer("--install-test", "--root", Path.Combine(dir, "R"), "--report", report));
            Assert.Contains("Deux dossiers explicites sont requis pour ce mode.", File.ReadAllText(report));
        }

        [Fact]
        public void VerifyOnlyFailsOnceAModFileIsChanged()
        {
            string dir = Scratch.Folder(), report = Path.Combine(dir, "report.txt");
            string root = Install(dir, report);
            // The files installed before the download failure verify cleanly, so the exit code is
            // 0.
            Assert.Equal(0, Scratch.Installer("--verify-only", "--root", root, "--report", report));
            // Appending bytes to one mod jar changes its hash, which turns the next verification
            // into exit code 1.
            File.AppendAllText(Path.Combine(root, "game", "mods", "fenvavia-0.5.0-beta.1.jar"), "changed");
            Assert.Equal(1, Scratch.Installer("--verify-only", "--root", root, "--report", report));
            Assert.Contains("Un fichier du pack manque ou a été modifié", File.ReadAllText(report));
        }
    }
}
