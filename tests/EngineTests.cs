/*
 * Checks the engine's file-level operations against fresh scratch folders, one operation per test.
 * The Pack helper builds a mods folder together with a SHA-256 manifest. Listing snapshots a whole
 * tree, so a test can prove that a refused call left every file untouched. Inputs are written as
 * literal files and JSON strings, and the results are read straight back from disk. The last test
 * runs the full Install, which the Scratch proxy setting keeps offline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarviVan;
using Xunit;

namespace FenvaviaInstaller.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Writes each mod under mods/ with the given text, and the manifest that lists them.
        /// </summary>
        private static string Pack(string dir, params string[] mods)
        {
            Directory.CreateDirectory(Path.Combine(dir, "mods"));
            List<string> lines = new List<string>();
            // The mods arguments alternate between name and content, so the count must be even.
            // For example, ("a.jar","x","b.jar","y") writes two files.
            for (int i = 0; i < mods.Length; i += 2)
            {
                string path = Path.Combine(dir, "mods", mods[i]);
                File.WriteAllText(path, mods[i + 1]);
                // Each manifest line reads "<Engine.Hash>  mods/<name>", with two spaces and a
                // forward slash, so every entry matches the file just written.
                lines.Add(Engine.Hash(path) + "  mods/" + mods[i]);
            }
            File.WriteAllLines(Path.Combine(dir, "fenvavia-files.sha256"), lines);
            return dir;
        }

        private static string Listing(string dir)
        {
            // Paths are sorted and contents appended, so two listings compare equal only if no
            // file was added, removed or changed.
            return string.Join("\n", Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => f + " " + File.ReadAllText(f)));
        }

        [Fact]
        public void UpgradeReplacesFenvaviaModsOnly()
        {
            string root = Scratch.Folder();
            string game = Pack(Path.Combine(root, "game"), "fenvavia-0.5.0-beta.1.jar", "old", "other.jar", "other");
            string before = Listing(game);
            // This stage changes other.jar, which is not a Fenvavia module, so the upgrade must
            // refuse it and leave the game tree exactly as it was.
            string foreign = Pack(Path.Combine(root, "foreign"), "fenvavia-0.6.0.jar", "new", "other.jar", "changed");
            IOException refused = Assert.Throws<IOException>(() => Engine.UpgradePackFiles(root, game, foreign));
            Assert.StartsWith("Cette mise à jour ne peut remplacer que les modules Fenvavia", refused.Message);
            Assert.Equal(before, Listing(game));

            // Here only the Fenvavia jar differs. The upgrade is accepted, the old jar is removed,
            // and the one pack-* backup keeps the old jar and the old manifest.
            string stage = Pack(Path.Combine(root, "stage"), "fenvavia-0.6.0.jar", "new", "other.jar", "other");
            Engine.UpgradePackFiles(root, game, stage);
            Assert.Equal("new", File.ReadAllText(Path.Combine(game, "mods", "fenvavia-0.6.0.jar")));
            Assert.False(File.Exists(Path.Combine(game, "mods", "fenvavia-0.5.0-beta.1.jar")));
            string backup = Directory.GetDirectories(Path.Combine(root, "backups"), "pack-*").Single();
            Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "mods", "fenvavia-0.5.0-beta.1.jar")));
            Assert.Contains("fenvavia-0.5.0-beta.1.jar", File.ReadAllText(Path.Combine(backup, "fenvavia-files.sha256")));
        }

        [Fact]
        public void RegisterProfilesSelectsFenvaviaAndRefusesAnotherInstall()
        {
            string minecraft = Scratch.Folder(), game = Path.Combine(minecraft, "game"), icon = Path.Combine(minecraft, "fenvavia.png");
            string[] files = { Path.Combine(minecraft, "launcher_profiles.json"), Path.Combine(minecraft, "launcher_profiles_microsoft_store.json") };
            // The standard and the Microsoft Store profile files are both seeded with one vanilla
            // profile, and both must be rewritten.
            foreach (string file in files) File.WriteAllText(file, "{\"profiles\":{\"vanilla\":{\"name\":\"Vanilla\"}},\"selectedProfile\":\"vanilla\"}");
            // The assertions below expect these four bytes to come back base64-encoded inside the
            // icon's data URI.
            File.WriteAllBytes(icon, new byte[] { 137, 80, 78, 71 });
            Engine.RegisterProfiles(minecraft, game, Path.Combine(minecraft, "java.exe"), icon);
            foreach (string file in files)
            {
                Dictionary<string, object> data = Engine.Json(File.ReadAllText(file));
                Assert.Equal("fenvavia-official", data["selectedProfile"]);
                Dictionary<string, object> profile = (Dictionary<string, object>)((Dictionary<string, object>)data["profiles"])["fenvavia-official"];
                Assert.Equal("neoforge-21.1.267", profile["lastVersionId"]);
                Assert.Equal(game, profile["gameDir"]);
                Assert.Equal("data:image/png;base64,iVBORw==", profile["icon"]);
                // Each file gets a single "<name>.fenvavia-*.bak" copy that still holds the
                // vanilla profile.
                Assert.Contains("vanilla", File.ReadAllText(Directory.GetFiles(minecraft, Path.GetFileName(file) + ".fenvavia-*.bak").Single()));
            }

            string registered = File.ReadAllText(files[0]);
            // The same profile id pointing at another game folder counts as another installation.
            // It is refused, and the profile file must stay byte for byte as registered.
            IOException refused = Assert.Throws<IOException>(() => Engine.RegisterProfiles(minecraft, Path.Combine(minecraft, "elsewhere"), Path.Combine(minecraft, "java.exe"), icon));
            Assert.StartsWith("Une autre installation utilise cet identifiant", refused.Message);
            Assert.Equal(registered, File.ReadAllText(files[0]));
        }

        [Fact]
        public void MergeTreeCopiesNewReplacesChangedAndBacksItUp()
        {
            // The merge covers three cases: a new file in a subfolder, an identical file and a
            // changed file. Single() below proves that only the changed file is backed up.
            string dir = Scratch.Folder(), source = Path.Combine(dir, "source"), target = Path.Combine(dir, "target"), backups = Path.Combine(dir, "backups");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "sub", "new.txt"), "new");
            File.WriteAllText(Path.Combine(source, "same.txt"), "same");
            File.WriteAllText(Path.Combine(target, "same.txt"), "same");
            File.WriteAllText(Path.Combine(source, "changed.txt"), "changed");
            File.WriteAllText(Path.Combine(target, "changed.txt"), "old");
            Engine.MergeTree(source, target, backups);
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "sub", "new.txt")));
            Assert.Equal("same", File.ReadAllText(Path.Combine(target, "same.txt")));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(target, "changed.txt")));
            string backup = Directory.GetFiles(backups, "*", SearchOption.AllDirectories).Single();
            // The backup keeps the original file name followed by a dot and a suffix, and it holds
            // the overwritten content.
            Assert.StartsWith("changed.txt.", Path.GetFileName(backup));
            Assert.Equal("old", File.ReadAllText(backup));
        }

        [Fact]
        public void ExtractRefusesEntriesThatClimbOutOrLink()
        {
            string dir = Scratch.Folder();
            string climbing = Path.Combine(dir, "climbing.zip"), link = Path.Combine(dir, "link.zip");
            // This entry's name climbs out of the target with "../".
            using (ZipArchive zip = ZipFile.Open(climbing, ZipArchiveMode.Create)) zip.CreateEntry("../outside.txt");
            // The external attributes set here mark the entry that Extract must refuse as a link.
            using (ZipArchive zip = ZipFile.Open(link, ZipArchiveMode.Create)) zip.CreateEntry("link").ExternalAttributes = 0xA1FF << 16;
            Assert.Equal("Chemin en dehors du dossier prévu.", Assert.Throws<IOException>(() => Engine.Extract(climbing, Path.Combine(dir, "out"))).Message);
            Assert.Equal("Lien non autorisé dans l’archive.", Assert.Throws<IOException>(() => Engine.Extract(link, Path.Combine(dir, "out"))).Message);
            Assert.False(File.Exists(Path.Combine(dir, "outside.txt")));
            // The folder must exist here, because GetFileSystemEntries would throw otherwise. It
            // must also hold no entry from either archive.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dir, "out")));
        }

        [Fact]
        public async Task DownloadKeepsAValidFileAndRefusesPlainHttp()
        {
            string dir = Scratch.Folder(), path = Path.Combine(dir, "present.jar");
            File.WriteAllText(path, "present");
            long reported = -1;
            // The file already matches its hash, so nothing is fetched from the closed port. The
            // callback then sees n equal to t, and "present" is 7 bytes. Any mismatched call would
            // leave -2.
            await Engine.Download("https://localhost:9/present.jar", path, Engine.Hash(path), true, (n, t) => reported = n == t ? t : -2, CancellationToken.None);
            Assert.Equal(7, reported);
            // The plain-http address is refused with this message.
            IOException refused = await Assert.ThrowsAsync<IOException>(() => Engine.Download("http://localhost:9/missing.jar", Path.Combine(dir, "missing.jar"), "00", true, null, CancellationToken.None));
            Assert.Equal("Source de téléchargement non sécurisée.", refused.Message);
        }

        [Fact]
        public void ImportOptionsTakesTheMostRecentlyUsedOtherProfile()
        {
            string minecraft = Scratch.Folder(), destination = Path.Combine(minecraft, "destination.txt");
            foreach (string name in new[] { "older", "newer", "official" })
            {
                Directory.CreateDirectory(Path.Combine(minecraft, name));
                File.WriteAllText(Path.Combine(minecraft, name, "options.txt"), "fov:" + name + "\n");
            }
            File.WriteAllText(Path.Combine(minecraft, "options.txt"), "fov:default\n");
            File.WriteAllText(destination, "fov:pack\nversion:3955\n");
            // This local function builds one profile entry as JSON, with its gameDir and its
            // lastUsed time.
            string Profile(string name, string used) => "\"" + name + "\":{\"gameDir\":\"" + Path.Combine(minecraft, name) + "\",\"lastUsed\":\"" + used + "\"}";
            // The fenvavia-official profile has the latest lastUsed but must be skipped. Of the
            // other two, 2026 beats 2025, and the root options.txt is not chosen either.
            File.WriteAllText(Path.Combine(minecraft, "launcher_profiles.json"), "{\"profiles\":{" + Profile("older", "2025-01-01T00:00:00.000Z") + ","
                + Profile("newer", "2026-01-01T00:00:00.000Z") + "," + Profile("official", "2027-01-01T00:00:00.000Z").Replace("\"official\"", "\"fenvavia-official\"") + "}}");
            Assert.Equal(Path.Combine(minecraft, "newer", "options.txt"), Engine.ImportOptions(minecraft, destination));
            // The destination keeps its version line and loses fov:pack, which fov:newer replaces.
            Assert.Equal(new[] { "version:3955", "fov:newer" }, File.ReadAllLines(destination));
        }

        [Fact]
        public void InstallRefusesARootFolderItDoesNotOwn()
        {
            string dir = Scratch.Folder(), root = Path.Combine(dir, "root"), minecraft = Path.Combine(dir, "minecraft");
            Directory.CreateDirectory(root);
            Directory.CreateDirectory(minecraft);
            File.WriteAllText(Path.Combine(root, "saves.txt"), "mine");
            File.WriteAllText(Path.Combine(minecraft, "launcher_profiles.json"), "{\"profiles\":{}}");
            InstallOptions options = new InstallOptions { Root = root, Minecraft = minecraft, Test = true };
            // GetAwaiter().GetResult() rethrows the IOException itself rather than wrapping it in
            // an AggregateException.
            IOException refused = Assert.Throws<IOException>(() => Engine.Install(options, p => { }, CancellationToken.None).GetAwaiter().GetResult());
            Assert.StartsWith("Ce dossier contient déjà autre chose", refused.Message);
            // The refusal must leave the user's file as the only entry in the root.
            Assert.Equal(new[] { Path.Combine(root, "saves.txt") }, Directory.GetFileSystemEntries(root));
        }
    }
}
