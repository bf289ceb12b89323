/*
 * Installs a NeoForge-based modpack for the Minecraft Launcher on 64-bit x86 Windows. It unpacks a
 * hash-checked pack archive embedded in the executable into a managed root folder. Over HTTPS,
 * with a hash check on every file, it fetches a Java runtime, the vanilla client, the NeoForge
 * installer, libraries and assets. It runs the loader installer in a private work folder, merges
 * that output into the Minecraft folder, and then registers a launcher profile and shortcuts.
 * Install drives the whole sequence, Download is the single fetch routine that Many reuses for
 * parallel batches, and SafePath and LongPath check every path built from archive, manifest or
 * JSON data. All state lives on disk: marker files in the root let reruns skip finished steps,
 * replaced files are kept under root\backups, and both pack upgrades and profile edits roll back
 * what they changed when a step fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace GarviVan {
    internal static class Engine {
        /// <summary>
        /// Own compares the marker file against this exact text, so changing it makes every
        /// existing root look foreign and be refused.
        /// </summary>
        const string Owner = "Fenvavia official installer v2";
        /// <summary>
        /// Key of the installer's entry in the launcher's profiles map; ImportOptions skips it and
        /// RegisterProfiles refuses to reuse it when it points at another game folder.
        /// </summary>
        const string ProfileId = "fenvavia-official";
        /// <summary>
        /// Written files get no byte-order mark, so the launcher JSON and options.txt keep plain
        /// UTF-8 content.
        /// </summary>
        static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
        static readonly HttpClient Client = MakeClient();
        /// <summary>
        /// Sets process-wide ServicePointManager values before the first request: TLS 1.2, and 12
        /// connections per host, which covers the eight parallel workers in Many. The 15-minute
        /// client timeout is only an outer bound, because Download adds its own 10-minute limit per
        /// attempt.
        /// </summary>
        static HttpClient MakeClient() {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.DefaultConnectionLimit = 12;
            var c=new HttpClient();
            c.Timeout=TimeSpan.FromMinutes(15);
            c.DefaultRequestHeaders.UserAgent.ParseAdd("FenvaviaInstaller/2.0");
            return c;
        }
        /// <summary>
        /// A new serializer is built for each call; the 32 MiB (33554432 = 32 × 1024 × 1024) limit
        /// lets large asset indexes and profile files with embedded base64 icons deserialize.
        /// </summary>
        static JavaScriptSerializer Serializer(){ return new JavaScriptSerializer{MaxJsonLength=33554432,RecursionLimit=100};}
        /// <summary>
        /// The root must be a JSON object; an array or scalar root makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static Dictionary<string, object> Json(string text){return (Dictionary<string, object>)Serializer().DeserializeObject(text);}
        static Dictionary<string, object> Obj(object value){return (Dictionary<string, object>)value;}
        /// <summary>
        /// A missing key and a JSON null both yield "", because Convert.ToString returns an empty
        /// string for null.
        /// </summary>
        static string Str(Dictionary<string, object> d, string key){return d.ContainsKey(key)?Convert.ToString(d[key]):"";}
        /// <summary>
        /// Paths already prefixed or shorter than 240 characters come back unchanged. A longer path
        /// is made absolute and prefixed, so C:\a\… becomes \\?\C:\a\… and \\srv\share\… becomes
        /// \\?\UNC\srv\share\….
        /// </summary>
        static string LongPath(string path){if(path.StartsWith(@"\\?\",StringComparison.Ordinal) || path.Length<240)return path;string full=Path.GetFullPath(path); return full.StartsWith(@"\\",StringComparison.Ordinal)?@"\\?\UNC\"+full.Substring(2):@"\\?\"+full;}
        /// <summary>
        /// Produces lowercase hex without dashes, and callers compare it with plain ==, so expected
        /// digests must be lowercase too; sha256 false selects SHA-1 for the digests that version
        /// JSON supplies.
        /// </summary>
        public static string Hash(string path,bool sha256=true){using(var s=File.OpenRead(LongPath(path))){using(HashAlgorithm h=sha256?(HashAlgorithm)SHA256.Create():SHA1.Create()){return BitConverter.ToString(h.ComputeHash(s)).Replace("-","").ToLowerInvariant();}}}
        /// <summary>
        /// False when the file is missing, and also for an empty expected value, since a computed
        /// digest is never empty.
        /// </summary>
        static bool Valid(string path, string expected, bool sha256){return File.Exists(LongPath(path)) && Hash(path, sha256)==expected;}
        /// <summary>
        /// Rejects rooted paths and any colon, which rules out drive-relative names and stream
        /// suffixes, then requires the resolved target to start with the root plus a trailing
        /// separator. With root C:\r, "../x" resolves to C:\x and throws; a sibling such as C:\r2
        /// also fails the prefix test, and an empty relative resolves to C:\r itself and is
        /// rejected.
        /// </summary>
        public static string SafePath(string root,string relative){if(Path.IsPathRooted(relative) || relative.Contains(":"))throw new IOException("Chemin d’archive invalide.");string fullRoot=Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar)+Path.DirectorySeparatorChar;string target=Path.GetFullPath(Path.Combine(root,relative.Replace('/',Path.DirectorySeparatorChar)));if(!target.StartsWith(fullRoot,StringComparison.OrdinalIgnoreCase))throw new IOException("Chemin en dehors du dossier prévu.");return LongPath(target);}
        /// <summary>
        /// The upper 16 bits of ExternalAttributes hold the Unix mode, and a file type of 0xA000
        /// marks a symbolic link. Entries with an empty Name are directory entries. ExtractToFile
        /// runs without overwrite, so a duplicate entry throws, which is why callers extract into a
        /// fresh stage folder.
        /// </summary>
        public static void Extract(string archive,string destination){Directory.CreateDirectory(destination);using(var zip=ZipFile.OpenRead(archive)){foreach(var entry in zip.Entries){if(((entry.ExternalAttributes>>16)&0xF000)==0xA000)throw new IOException("Lien non autorisé dans l’archive.");string target=SafePath(destination,entry.FullName);if(string.IsNullOrEmpty(entry.Name))Directory.CreateDirectory(target);else{Directory.CreateDirectory(Path.GetDirectoryName(target));entry.ExtractToFile(target,false);}}}}
        /// <summary>
        /// An existing root is accepted only if its marker holds exactly Owner; a missing root is
        /// created and stamped, and the marker is rewritten on every run.
        /// </summary>
        static void Own(string root){string f=Path.Combine(root,"fenvavia-managed.txt");if(Directory.Exists(root)&&(!File.Exists(f)||File.ReadAllText(f)!=Owner))throw new IOException("Ce dossier contient déjà autre chose. Aucun fichier n’a été modifié.");Directory.CreateDirectory(root);File.WriteAllText(f,Owner,Utf8);}
        /// <summary>
        /// Matches by process name only; Install calls this before touching any files and again
        /// just before it edits the profile files.
        /// </summary>
        static void CheckLauncherClosed(){if(Process.GetProcessesByName("MinecraftLauncher").Length>0)throw new IOException("Ferme Minecraft Launcher, puis clique sur Réessayer. Ton compte restera connecté.");}
        /// <summary>
        /// Returns only the profile files that exist, in a fixed order; an empty result means the
        /// launcher has not yet created its settings.
        /// </summary>
        static string[] ProfileFiles(string minecraft){return new[]{"launcher_profiles.json","launcher_profiles_microsoft_store.json"}.Select(n=>Path.Combine(minecraft,n)).Where(File.Exists).ToArray();}
        /// <summary>
        /// Runs every step in order and reports progress as stage plus percent: Java 1–15, client
        /// jar 15–25, NeoForge installer 25–30, libraries 40–52, assets 52–95, launcher
        /// configuration 97, and finally 100. A percent of -1 marks a step with no measurable
        /// progress. o.Root and o.Minecraft are rewritten in place as full paths, so the caller
        /// sees normalized values afterwards.
        /// </summary>
        public static async Task Install(InstallOptions o,Action<InstallProgress> progress,CancellationToken ct){
            o.Root=Path.GetFullPath(o.Root);o.Minecraft=Path.GetFullPath(o.Minecraft);
            // A 32-bit process on 64-bit Windows sees its own emulated value in
            // PROCESSOR_ARCHITECTURE, while PROCESSOR_ARCHITEW6432 holds the real one, so that
            // variable is read first.
            string arch=Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")??Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE")??"";
            // The Java archive fetched later is the x64 Windows build, so 32-bit systems and any
            // ARM architecture are stopped here before anything is written.
            if(!Environment.Is64BitOperatingSystem || arch.IndexOf("ARM",StringComparison.OrdinalIgnoreCase)>=0)throw new Exception("Cette édition est prévue pour Windows sur PC Intel ou AMD 64 bits.");
            if(!o.Test)CheckLauncherClosed();
            if(ProfileFiles(o.Minecraft).Length==0)throw new IOException("Ouvre Minecraft Launcher une première fois, puis ferme-le et réessaie. Si ton dossier Minecraft est ailleurs, utilise « Dossier Minecraft ».");
            // Each profile file is parsed and its "profiles" value cast, so a malformed launcher
            // file throws here, before the root folder is claimed.
            foreach(string profileFile in ProfileFiles(o.Minecraft)){Dictionary<string,object> p=Json(File.ReadAllText(profileFile));if(p.ContainsKey("profiles"))Obj(p["profiles"]);}
            // Ownership is checked before the first write into the root, so a foreign folder is
            // left as it was.
            Own(o.Root);Directory.CreateDirectory(Path.Combine(o.Root,"cache"));
            // Both the root drive and the Minecraft drive need 3 GiB (3 × 1024³ = 3221225472
            // bytes) free, since downloads land on both.
            if(new DriveInfo(Path.GetPathRoot(o.Root)).AvailableFreeSpace<3L*1024*1024*1024 || new DriveInfo(Path.GetPathRoot(o.Minecraft)).AvailableFreeSpace<3L*1024*1024*1024)throw new IOException("Il faut au moins 3 Go libres pour préparer le jeu.");
            // The log is appended to, so earlier attempts stay readable after a retry.
            string log=Path.Combine(o.Root,"installation.log");File.AppendAllText(log,"\nInstallation "+DateTime.UtcNow.ToString("o")+"\n",Utf8);
            progress(new InstallProgress(0,0,"Initialisation…"));
            string game=Path.Combine(o.Root,"game");
            // Whether the game folder exists decides between a fresh unpack and an upgrade of an
            // existing one.
            if(!Directory.Exists(game)){
                string archive=Path.Combine(o.Root,"cache","pack.zip");
                using(var payload=Assembly.GetExecutingAssembly().GetManifestResourceStream("PookiePayload"))using(var output=File.Create(archive)){if(payload==null)throw new Exception("Le pack est absent du fichier d’installation.");payload.CopyTo(output);}
                // The copied archive must match this fixed SHA-256 digest before anything is
                // extracted from it.
                if(!Valid(archive,"469e4b1ee8de4ff3dd161330c10c9674ea5a62c85cb535c6ee03f27202f5d4e7",true))throw new Exception("Ce fichier d’installation est incomplet. Télécharge-le à nouveau.");
                // The pack is extracted into a uniquely named stage folder and verified against
                // its own manifest there, so a failed or partial unpack never shows up as the game
                // folder.
                string stage=Path.Combine(o.Root,"cache","pack-"+Guid.NewGuid().ToString("N"));Extract(archive,stage);VerifyGame(stage);
                // ImportOptions rewrites the staged options.txt, so the pack must ship that file
                // whenever import is requested, or the read of the destination throws.
                if(o.ImportSettings)ImportOptions(o.Minecraft,Path.Combine(stage,"options.txt"));
                // This is the last chance to cancel before the move; once game exists, later runs
                // take the upgrade branch. Stage and game are both under the root, so the move
                // stays on one volume.
                ct.ThrowIfCancellationRequested();Directory.Move(stage,game);
            }else{VerifyGame(game);UpgradePack(o.Root,game);}
            // The returned path is the java.exe that both the NeoForge installer and the launcher
            // profile use.
            string java=await PrepareJava(o,progress,ct).ConfigureAwait(false);
            // The vanilla version folder lives in the user's Minecraft folder and is shared with
            // the launcher itself.
            string vfolder=Path.Combine(o.Minecraft,"versions","1.21.1"); Directory.CreateDirectory(vfolder);string vjson=Path.Combine(vfolder,"1.21.1.json");
            // The expected SHA-1 is also the path segment of the metadata URL, and an already
            // valid file skips the download entirely.
            await Download("https://piston-meta.mojang.com/v1/packages/ff7ef54488da4a711f3c8a781a9f79105bbe801a/1.21.1.json",vjson,"ff7ef54488da4a711f3c8a781a9f79105bbe801a",false,null,ct).ConfigureAwait(false);
            // The client jar's URL and SHA-1 come from the version JSON just fetched, under
            // downloads.client.
            Dictionary<string,object> version=Json(File.ReadAllText(vjson));Dictionary<string,object> downloads=Obj(Obj(version["downloads"])["client"]);
            await Download(Str(downloads,"url"),Path.Combine(vfolder,"1.21.1.jar"),Str(downloads,"sha1"),false,(n,t)=>progress(new InstallProgress(1,Percent(15,10,n,t),"Minecraft · "+Megabytes(n,t))),ct).ConfigureAwait(false);
            string installer=Path.Combine(o.Root,"cache","neoforge-installer.jar");
            await Download("https://maven.neoforged.net/releases/net/neoforged/neoforge/21.1.267/neoforge-21.1.267-installer.jar",installer,"25bbe66e82205abeccdfd23bdac61e6a8e9ff1333885f3c9f31d392a5ec97e60",true,(n,t)=>progress(new InstallProgress(1,Percent(25,5,n,t),"NeoForge · "+Megabytes(n,t))),ct).ConfigureAwait(false);
            // The marker makes reruns skip the NeoForge installer once its output has been
            // checked.
            string workdir=Path.Combine(o.Root,"cache","loader");Directory.CreateDirectory(workdir);string marker=Path.Combine(workdir,"fenvavia-loader-ready.txt");
            if(!File.Exists(marker)){
                // The NeoForge installer gets a minimal launcher_profiles.json and its own copy of
                // the vanilla JSON and jar, so --installClient works only inside the private work
                // folder and never touches the user's Minecraft folder.
                File.WriteAllText(Path.Combine(workdir,"launcher_profiles.json"),"{\"profiles\":{}}",Utf8);
                string loaderVersion=Path.Combine(workdir,"versions","1.21.1");Directory.CreateDirectory(loaderVersion);
                File.Copy(vjson,Path.Combine(loaderVersion,"1.21.1.json"),true);File.Copy(Path.Combine(vfolder,"1.21.1.jar"),Path.Combine(loaderVersion,"1.21.1.jar"),true);
                progress(new InstallProgress(1,-1,"Installation de NeoForge…"));
                // Quote strips embedded quotes, so each path stays one argument; headless mode
                // keeps the installer from opening a window.
                await RunJava(java,"-Djava.awt.headless=true -jar "+Quote(installer)+" --installClient "+Quote(workdir),workdir,log,ct).ConfigureAwait(false);
                // Success is judged by the generated version JSON existing, in addition to
                // RunJava's exit-code check.
                if(!File.Exists(Path.Combine(workdir,"versions","neoforge-21.1.267","neoforge-21.1.267.json")))throw new Exception("La préparation de NeoForge a échoué. Réessaie.");
                // The marker is written only after that check, so a failed or interrupted install
                // runs the installer again next time.
                File.WriteAllText(marker,"neoforge-21.1.267",Utf8);
            }
            // The loader's libraries and version folder are merged into the Minecraft folder;
            // changed files are replaced only after their old contents are backed up under
            // root\backups.
            ct.ThrowIfCancellationRequested();MergeTree(Path.Combine(workdir,"libraries"),Path.Combine(o.Minecraft,"libraries"),Path.Combine(o.Root,"backups","libraries"));MergeTree(Path.Combine(workdir,"versions","neoforge-21.1.267"),Path.Combine(o.Minecraft,"versions","neoforge-21.1.267"),Path.Combine(o.Root,"backups","neoforge"));
            progress(new InstallProgress(2,40,"Vérification des ressources…"));
            // Libraries come from both the vanilla and the NeoForge version JSON; Many drops
            // entries that share a path, so overlapping libraries download once.
            List<DownloadItem> libs=new List<DownloadItem>();AddLibraries(version,libs,o.Minecraft);AddLibraries(Json(File.ReadAllText(Path.Combine(o.Minecraft,"versions","neoforge-21.1.267","neoforge-21.1.267.json"))),libs,o.Minecraft);await Many(libs,40,12,"Bibliothèques",progress,ct).ConfigureAwait(false);
            Dictionary<string,object> assets=Obj(version["assetIndex"]);string indexPath=Path.Combine(o.Minecraft,"assets","indexes",Str(assets,"id")+".json");
            await Download(Str(assets,"url"),indexPath,Str(assets,"sha1"),false,null,ct).ConfigureAwait(false);
            // Asset objects are addressed by content hash, and several asset names can share one
            // hash, so the set keeps one download per hash.
            List<DownloadItem> objects=new List<DownloadItem>();HashSet<string> already=new HashSet<string>();Dictionary<string,object> ai=Obj(Json(File.ReadAllText(indexPath))["objects"]);
            // The first two hex characters pick the subfolder, so hash ab12… goes to
            // objects\ab\ab12… and is fetched from …/ab/ab12…; size only weights progress.
            foreach(object raw in ai.Values){Dictionary<string,object> item=Obj(raw);string hash=Str(item,"hash");if(already.Add(hash))objects.Add(new DownloadItem{Url="https://resources.download.minecraft.net/"+hash.Substring(0,2)+"/"+hash,Path=Path.Combine(o.Minecraft,"assets","objects",hash.Substring(0,2),hash),Hash=hash,Size=Convert.ToInt64(item["size"])});}
            await Many(objects,52,43,"Ressources Minecraft",progress,ct).ConfigureAwait(false);
            // The logging configuration is optional; its id comes from JSON, so SafePath keeps the
            // file inside log_configs.
            if(version.ContainsKey("logging")){Dictionary<string,object> logging=Obj(Obj(version["logging"])["client"]);Dictionary<string,object> file=Obj(logging["file"]);await Download(Str(file,"url"),SafePath(Path.Combine(o.Minecraft,"assets","log_configs"),Str(file,"id")),Str(file,"sha1"),false,null,ct).ConfigureAwait(false);}
            ct.ThrowIfCancellationRequested();
            // Rechecked just before the launcher's JSON files are edited, since the launcher may
            // have been reopened during the long downloads.
            if(!o.Test)CheckLauncherClosed();
            progress(new InstallProgress(3,97,"Configuration du launcher…"));
            RegisterProfiles(o.Minecraft,game,java,Path.Combine(game,"fenvavia.png"));
            // Passing null folders makes CreateShortcuts use the desktop and the Start menu
            // Programs folder.
            if(!o.Test)CreateShortcuts(o.Root,game,null);
            // Written last, so its presence means every earlier step finished.
            File.WriteAllText(Path.Combine(o.Root,"installation-complete.txt"),"FenvaviaOfficial/2.3.1 Pack/0.5.0-beta.1",Utf8);
            File.AppendAllText(log,"OK "+DateTime.UtcNow.ToString("o")+"\n",Utf8);
            progress(new InstallProgress(3,100,"Installation terminée."));
        }
        /// <summary>
        /// Reuses the same embedded archive as a fresh install, staging and verifying it in a
        /// unique folder before UpgradePackFiles compares manifests; Install has already verified
        /// the current game folder.
        /// </summary>
        static void UpgradePack(string root,string game){
            string staged=Path.Combine(root,"cache","upgrade.zip");
            using(var payload=Assembly.GetExecutingAssembly().GetManifestResourceStream("PookiePayload"))using(var output=File.Create(staged))payload.CopyTo(output);
            if(!Valid(staged,"469e4b1ee8de4ff3dd161330c10c9674ea5a62c85cb535c6ee03f27202f5d4e7",true))throw new IOException("Le fichier de mise à jour est incomplet.");
            string stage=Path.Combine(root,"cache","upgrade-"+Guid.NewGuid().ToString("N"));Extract(staged,stage);VerifyGame(stage);UpgradePackFiles(root,game,stage);
        }
        /// <summary>
        /// Each line must be a 64-character SHA-256 hex digest, two spaces and a path, for example
        /// "&lt;64 hex&gt;  mods/x.jar". Only jars directly in mods are accepted, with no
        /// duplicates under case-insensitive comparison, and an empty manifest is rejected.
        /// </summary>
        static Dictionary<string,string> Manifest(string game){
            var values=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            foreach(string line in File.ReadAllLines(Path.Combine(game,"fenvavia-files.sha256"))){
                // IndexOf finds the first double space, so any other digest length or a
                // single-space separator fails the split == 64 test.
                if(string.IsNullOrWhiteSpace(line))continue;int split=line.IndexOf("  ",StringComparison.Ordinal);
                if(split!=64)throw new IOException("Manifeste du pack invalide.");
                string relative=line.Substring(split+2).Replace('\\','/');
                if(!relative.StartsWith("mods/",StringComparison.Ordinal)||relative.Substring(5).Contains("/")||!relative.EndsWith(".jar",StringComparison.Ordinal)||values.ContainsKey(relative))throw new IOException("Entrée du pack invalide.");
                // SafePath is called only for its exception, so an entry that escapes the game
                // folder rejects the whole manifest.
                SafePath(game,relative);values.Add(relative,line.Substring(0,split));
            }
            if(values.Count==0)throw new IOException("Manifeste du pack vide.");return values;
        }
        /// <summary>
        /// Matches only jars directly in mods whose name, after the fixed prefix and an optional
        /// "connect-", starts with a digit; a name with letters straight after the prefix does not
        /// match.
        /// </summary>
        static bool OwnedMod(string path){return Regex.IsMatch(path,"^mods/fenvavia-(connect-)?[0-9][a-zA-Z0-9.\\-]*\\.jar$");}
        /// <summary>
        /// A file whose hash changed lands in both lists. With previous {a:h1, b:h2} and next
        /// {a:h1, b:h3, c:h4}, removed is [b] and added is [b, c]: b's old copy is moved to backup
        /// and the new b and c are copied in.
        /// </summary>
        public static void UpgradePackFiles(string root,string game,string stage){
            Dictionary<string,string> previous=Manifest(game),next=Manifest(stage);VerifyGame(game);VerifyGame(stage);
            List<string> removed=previous.Keys.Where(p=>!next.ContainsKey(p)||previous[p]!=next[p]).ToList(),added=next.Keys.Where(p=>!previous.ContainsKey(p)||previous[p]!=next[p]).ToList();
            // Any change outside the pack's own mod jars rejects the whole upgrade before anything
            // moves.
            if(added.Concat(removed).Any(p=>!OwnedMod(p)))throw new IOException("Cette mise à jour ne peut remplacer que les modules Fenvavia. Aucun fichier n’a été modifié.");
            // A fenvavia-*.jar in mods that the current manifest does not list means the folder is
            // out of step with its manifest, so the upgrade refuses to guess which file to
            // replace.
            foreach(string owned in Directory.GetFiles(Path.Combine(game,"mods"),"fenvavia-*.jar")){if(!previous.ContainsKey("mods/"+Path.GetFileName(owned)))throw new IOException("Une autre version de Fenvavia est présente. Aucun fichier n’a été modifié.");}
            // A new name already present on disk that is not itself being replaced would be
            // overwritten, so the upgrade stops.
            foreach(string p in added)if(!removed.Contains(p) && File.Exists(SafePath(game,p)))throw new IOException("Un fichier porte déjà le nom de la mise à jour. Aucun fichier n’a été modifié.");
            // The official game stays untouched until the complete replacement pack is valid.
            foreach(string p in removed){try{using(var check=File.Open(SafePath(game,p),FileMode.Open,FileAccess.ReadWrite,FileShare.None)){}}catch(IOException){throw new IOException("Ferme Minecraft puis réessaie pour mettre à jour le pack.");}}
            // Nothing differs, so no backup folder is created.
            if(removed.Count==0 && added.Count==0)return;
            string backup=Path.Combine(root,"backups","pack-"+DateTime.UtcNow.Ticks);Directory.CreateDirectory(Path.Combine(backup,"mods"));
            // The old manifest is saved first so the catch block can restore it after a partial
            // swap.
            string manifestPath=Path.Combine(game,"fenvavia-files.sha256");File.Copy(manifestPath,Path.Combine(backup,"fenvavia-files.sha256"));var moved=new List<string>();var copied=new List<string>();
            try{
                // moved and copied record progress step by step, so the rollback undoes only what
                // actually happened; a name is recorded before its copy, so a partly written file
                // is also deleted.
                foreach(string p in removed){File.Move(SafePath(game,p),SafePath(backup,p));moved.Add(p);}
                foreach(string p in added){copied.Add(p);File.Copy(SafePath(stage,p),SafePath(game,p));}
                // The new manifest is installed and the whole game folder verified; any mismatch
                // falls into the catch and restores the previous state.
                File.Copy(Path.Combine(stage,"fenvavia-files.sha256"),manifestPath,true);VerifyGame(game);
            }catch{foreach(string p in copied)if(File.Exists(SafePath(game,p)))File.Delete(SafePath(game,p));foreach(string p in moved)File.Move(SafePath(backup,p),SafePath(game,p));File.Copy(Path.Combine(backup,"fenvavia-files.sha256"),manifestPath,true);throw;}
            // Helper files are refreshed after the jar swap and outside the rollback, with any
            // previous copy kept in the same backup folder.
            foreach(string helper in new[]{"fenvavia.ico","fenvavia.png","fenvavia-pack.json","INSTALLATION-ET-AIDE.md","LIRE-LE-WIKI.md"})if(File.Exists(Path.Combine(stage,helper))){if(File.Exists(Path.Combine(game,helper)))File.Copy(Path.Combine(game,helper),Path.Combine(backup,helper));File.Copy(Path.Combine(stage,helper),Path.Combine(game,helper),true);}
        }
        /// <summary>
        /// A test override bypasses the download. An existing runtime is reused, and otherwise the
        /// archive is fetched, extracted into a unique stage and moved into place only after
        /// java.exe is found in it.
        /// </summary>
        static async Task<string> PrepareJava(InstallOptions o,Action<InstallProgress> progress,CancellationToken ct){
            if(o.JavaOverride!=null){if(!File.Exists(o.JavaOverride))throw new IOException("Java de test absent.");return o.JavaOverride;}
            string javaFolder=Path.Combine(o.Root,"java"),java=Path.Combine(o.Root,"java","jdk-21.0.13+9-jre","bin","java.exe");if(File.Exists(java))return java;
            string archive=Path.Combine(o.Root,"cache","java.zip");
            await Download("https://github.com/adoptium/temurin21-binaries/releases/download/jdk-21.0.13%2B9/OpenJDK21U-jre_x64_windows_hotspot_21.0.13_9.zip",archive,"2332c0b4cff6bed722da3567c91d5e47568bcba863fa4945d0a8d6fc76158628",true,(n,t)=>progress(new InstallProgress(0,Percent(1,14,n,t),"Java · "+Megabytes(n,t))),ct).ConfigureAwait(false);
            string stage=Path.Combine(o.Root,"cache","java-"+Guid.NewGuid().ToString("N"));Extract(archive,stage);
            if(!File.Exists(Path.Combine(stage,"jdk-21.0.13+9-jre","bin","java.exe")))throw new IOException("Java n’a pas pu être préparé.");
            // A java folder that exists without java.exe is left for the user to inspect rather
            // than overwritten.
            if(Directory.Exists(javaFolder))throw new IOException("Le dossier Java est incomplet. Consulte le journal d’installation.");
            Directory.Move(stage,javaFolder);return java;
        }
        /// <summary>
        /// Integer division floors both values, so 5,500,000 of 104,857,600 bytes shows as "5 / 100
        /// Mo".
        /// </summary>
        static string Megabytes(long n,long total){return (n/1048576)+" / "+(total/1048576)+" Mo";}
        /// <summary>
        /// With start 15 and range 10, 30 of 60 bytes gives 15 + 5 = 20; an unknown total of 0
        /// stays at start, and Math.Min caps the result at start + range.
        /// </summary>
        static int Percent(int start,int range,long n,long total){return start+(total>0?(int)Math.Min(range,n*range/total):0);}        
        /// <summary>
        /// Skips valid files; otherwise makes up to three HTTPS attempts. Each attempt writes to a
        /// unique temp file beside the target, checks the hash, then swaps it in, so the target
        /// only ever holds a verified file. Retries wait 700 ms and then 1400 ms, and the final
        /// error carries the last failure as its inner exception.
        /// </summary>
        public static async Task Download(string url,string path,string hash,bool sha256,Action<long,long> report,CancellationToken ct){
            ct.ThrowIfCancellationRequested(); if(Valid(path,hash,sha256)){ if(report!=null){long l=new FileInfo(path).Length;report(l,l);} return; }
            // The scheme is checked after the cache test, so a valid local file never needs a
            // usable URL.
            if(new Uri(url).Scheme!="https")throw new IOException("Source de téléchargement non sécurisée.");
            const int attempts=3; Directory.CreateDirectory(Path.GetDirectoryName(path)); Exception lastError=null;
            for(int attempt=0;attempt<attempts;attempt++){
                // Keeping the temp file beside the target keeps the final move or replace on the
                // same volume.
                string temp=path+".pookie-"+Guid.NewGuid().ToString("N"); lastError=null;
                try{
                    // Covers both connection establishment and body reads.
                    using(var timed=CancellationTokenSource.CreateLinkedTokenSource(ct)){
                        // Each attempt is capped at 10 minutes; the linked source also carries the
                        // caller's cancellation.
                        timed.CancelAfter(TimeSpan.FromMinutes(10));
                        var token=timed.Token;
                        using(var response=await Client.GetAsync(url,HttpCompletionOption.ResponseHeadersRead,token).ConfigureAwait(false)){
                            response.EnsureSuccessStatusCode();
                            // A missing Content-Length leaves total at 0, and Percent then reports
                            // the start of the range.
                            long total=response.Content.Headers.ContentLength??0,done=0;var timer=Stopwatch.StartNew();
                            using(var input=await response.Content.ReadAsStreamAsync().ConfigureAwait(false))using(var output=File.Create(temp)){
                                var buffer=new byte[128*1024];int read;
                                while((read=await input.ReadAsync(buffer,0,buffer.Length,token).ConfigureAwait(false))>0){await output.WriteAsync(buffer,0,read,token).ConfigureAwait(false);done+=read;
                                    // Reports are throttled to about one every 180 ms so the UI
                                    // callback is not flooded.
                                    if(report!=null&&timer.ElapsedMilliseconds>180){report(done,total);timer.Restart();}}
                            }
                            if(!Valid(temp,hash,sha256))throw new IOException("Fichier reçu incomplet : "+Path.GetFileName(path));
                            // Any failure, including the 10-minute timeout, is caught and retried,
                            // while a user cancellation is checked here and again after the
                            // finally block so it is never swallowed.
                            ct.ThrowIfCancellationRequested();
                            // File.Replace is used when an invalid old file is present, and
                            // File.Move when the target is new.
                            if(File.Exists(path))File.Replace(temp,path,null);else File.Move(temp,path);
                            if(report!=null)report(done,done);
                            return;
                        }
                    }
                }catch(Exception e){lastError=e;}finally{if(File.Exists(temp))File.Delete(temp);}                
                ct.ThrowIfCancellationRequested();
                // Only the last attempt throws; earlier ones fall through to the growing delay.
                if(attempt==attempts-1)throw new IOException("Téléchargement interrompu. Vérifie ta connexion puis réessaie.\n"+Path.GetFileName(path),lastError);
                await Task.Delay(700*(attempt+1),ct).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Runs eight workers over a shared queue of hash-checked SHA-1 downloads. Items are first
        /// deduplicated by path, ignoring case, and the first wins. Each item weighs at least 1, so
        /// zero-size files still advance progress.
        /// </summary>
        static async Task Many(List<DownloadItem> items,int start,int span,string label,Action<InstallProgress> progress,CancellationToken ct){
            items=items.GroupBy(i=>i.Path,StringComparer.OrdinalIgnoreCase).Select(g=>g.First()).ToList();
            long total=items.Sum(i=>Math.Max(1L,i.Size));long done=0;int cursor=-1;var gate=new object();var watch=Stopwatch.StartNew();
            var workers=Enumerable.Range(0,8).Select(async worker=>{
                // The cursor starts at -1, so the first Interlocked.Increment hands out index 0
                // and no two workers get the same index. Progress is reported under the lock,
                // throttled to 120 ms, and always when done reaches total. A failing Download
                // faults its worker and WhenAll rethrows it.
                while(true){ct.ThrowIfCancellationRequested();int i=Interlocked.Increment(ref cursor);if(i>=items.Count)return;var item=items[i];await Download(item.Url,item.Path,item.Hash,false,null,ct).ConfigureAwait(false);lock(gate){done+=Math.Max(1L,item.Size);if(watch.ElapsedMilliseconds>120||done==total){progress(new InstallProgress(2,Percent(start,span,done,total),label+" · "+Megabytes(done,total)));watch.Restart();}}}
            }).ToArray();await Task.WhenAll(workers).ConfigureAwait(false);
        }
        sealed class DownloadItem{public string Url,Path,Hash;public long Size;}
        /// <summary>
        /// With no rules a library is allowed. Otherwise it starts disallowed and each applicable
        /// rule overwrites the result with its action, so the last match wins. Rules with features
        /// never apply, and an os clause applies only to windows with arch x86_64 or amd64. For
        /// example, [allow, disallow on osx] gives allowed, and [allow on osx] gives not allowed.
        /// </summary>
        static bool Allowed(Dictionary<string,object> library){if(!library.ContainsKey("rules"))return true;bool allowed=false;foreach(object rawRule in (object[])library["rules"]){Dictionary<string,object> rule=Obj(rawRule);bool apply=!rule.ContainsKey("features");if(rule.ContainsKey("os")){var os=Obj(rule["os"]);if(os.ContainsKey("name")&&Str(os,"name")!="windows")apply=false;if(os.ContainsKey("arch")&&Str(os,"arch")!="x86_64"&&Str(os,"arch")!="amd64")apply=false;}if(apply)allowed=Str(rule,"action")=="allow";}return allowed;}
        static void AddLibraries(Dictionary<string,object> version,List<DownloadItem> items,string minecraft){
            // Only downloads.artifact entries with a URL are queued, so native classifier entries
            // are skipped. A missing size counts as 1, and SafePath keeps the JSON-supplied path
            // inside libraries.
            if(!version.ContainsKey("libraries"))return;foreach(object raw in (object[])version["libraries"]){var library=Obj(raw);if(!Allowed(library)||!library.ContainsKey("downloads"))continue;var downloads=Obj(library["downloads"]);if(!downloads.ContainsKey("artifact"))continue;var artifact=Obj(downloads["artifact"]);if(string.IsNullOrEmpty(Str(artifact,"url")))continue;items.Add(new DownloadItem{Url=Str(artifact,"url"),Path=SafePath(Path.Combine(minecraft,"libraries"),Str(artifact,"path")),Hash=Str(artifact,"sha1"),Size=artifact.ContainsKey("size")?Convert.ToInt64(artifact["size"]):1});}
        }
        /// <summary>
        /// Both output streams are appended to the install log under one lock, because their events
        /// arrive on separate threads. Cancellation runs taskkill /T /F to end the process tree.
        /// The parameterless WaitForExit also waits for redirected output to drain, so the log is
        /// complete before the writer is disposed.
        /// </summary>
        static async Task RunJava(string java,string arguments,string cwd,string log,CancellationToken ct){
            using(var process=new Process())using(var writer=new StreamWriter(log,true,Utf8)){
                var locker=new object();DataReceivedEventHandler handler=(s,e)=>{if(e.Data!=null)lock(locker){writer.WriteLine(e.Data);writer.Flush();}};
                process.StartInfo=new ProcessStartInfo(java,arguments){WorkingDirectory=cwd,UseShellExecute=false,CreateNoWindow=true,WindowStyle=ProcessWindowStyle.Hidden,RedirectStandardOutput=true,RedirectStandardError=true,StandardOutputEncoding=Encoding.UTF8,StandardErrorEncoding=Encoding.UTF8};
                process.OutputDataReceived+=handler;process.ErrorDataReceived+=handler;process.Start();process.BeginOutputReadLine();process.BeginErrorReadLine();
                using(ct.Register(()=>{try{if(!process.HasExited){var kill=Process.Start(new ProcessStartInfo("taskkill.exe","/PID "+process.Id+" /T /F"){UseShellExecute=false,CreateNoWindow=true,WindowStyle=ProcessWindowStyle.Hidden});try{kill.WaitForExit();}finally{if(kill!=null)kill.Dispose();}}}catch(InvalidOperationException){}}))await Task.Run(process.WaitForExit).ConfigureAwait(false);
                // Cancellation takes precedence over the exit code; a non-zero exit code sends the
                // user to the log.
                ct.ThrowIfCancellationRequested();if(process.ExitCode!=0)throw new IOException("NeoForge n’a pas pu être installé. Réessaie ; le journal contient le détail.");
            }
        }
        /// <summary>
        /// Copies every file under source into target, skipping files whose SHA-256 already
        /// matches. A new copy is written to a unique temp name beside the destination and then
        /// moved or swapped in, so the destination never holds a half-written file.
        /// </summary>
        public static void MergeTree(string source,string target,string backups){
            if(!Directory.Exists(source))return;foreach(string file in Directory.GetFiles(source,"*",SearchOption.AllDirectories)){
                // The relative path is cut after source's length plus one separator, so source
                // must name a directory without a trailing separator mismatch.
                string relative=file.Substring(source.TrimEnd('\\','/').Length+1);string destination=SafePath(target,relative);Directory.CreateDirectory(Path.GetDirectoryName(destination));
                if(File.Exists(destination) && Hash(destination)==Hash(file))continue;string replacement=LongPath(destination+".pookie-"+Guid.NewGuid().ToString("N"));File.Copy(LongPath(file),replacement);
                // Replaced files are kept under the backups folder with a tick suffix, so repeated
                // merges never overwrite an older backup. The backup is made beside the destination
                // first, as File.Replace deletes one on another volume, and then moved there.
                if(File.Exists(destination)){string backup=SafePath(backups,relative+"."+DateTime.UtcNow.Ticks+".bak");Directory.CreateDirectory(Path.GetDirectoryName(backup));File.Replace(replacement,destination,replacement+".bak");File.Move(replacement+".bak",backup);}else File.Move(replacement,destination);
            }
        }
        /// <summary>
        /// Lines without a double space are skipped here, unlike Manifest, which rejects them. Only
        /// listed files are hashed, so files the user added to the game folder never fail
        /// verification.
        /// </summary>
        public static void VerifyGame(string game){foreach(string line in File.ReadAllLines(Path.Combine(game,"fenvavia-files.sha256"))){int split=line.IndexOf("  ",StringComparison.Ordinal);if(split<0)continue;string path=SafePath(game,line.Substring(split+2));if(!Valid(path,line.Substring(0,split),true))throw new IOException("Un fichier du pack manque ou a été modifié : "+Path.GetFileName(path)+". Tes fichiers personnels sont conservés.");}}
        /// <summary>
        /// Picks the options.txt of the most recently used profile other than this one; a profile
        /// without gameDir means the Minecraft folder. lastUsed timestamps are compared as ordinal
        /// strings, which orders ISO times correctly, and &gt;= lets a later tie win. Returns the
        /// chosen source, or null when none exists.
        /// </summary>
        public static string ImportOptions(string minecraft,string destination){
            string source=Path.Combine(minecraft,"options.txt"),newest="";
            foreach(string profiles in ProfileFiles(minecraft)){Dictionary<string,object> p=Json(File.ReadAllText(profiles));if(!p.ContainsKey("profiles"))continue;foreach(KeyValuePair<string,object> kv in Obj(p["profiles"])){if(kv.Key==ProfileId)continue;Dictionary<string,object> candidate=Obj(kv.Value);string dir=Str(candidate,"gameDir"),used=Str(candidate,"lastUsed");if(string.IsNullOrEmpty(dir))dir=minecraft;if(Path.IsPathRooted(dir) && string.CompareOrdinal(used,newest)>=0){string options=Path.Combine(dir,"options.txt");if(!Path.GetFullPath(options).Equals(Path.GetFullPath(destination),StringComparison.OrdinalIgnoreCase) && File.Exists(options)){source=options;newest=used;}}}}
            if(!File.Exists(source))return null;
            // Only these display, audio and accessibility settings, the listed key bindings and
            // soundCategory_ volumes are carried over; everything else in the destination keeps
            // the pack's values.
            string keep="lang fov guiScale gamma renderDistance simulationDistance maxFps enableVsync fullscreen graphicsMode ao entityDistanceScaling entityShadows particles biomeBlendRadius mipmapLevels viewBobbing attackIndicator heldItemTooltips showSubtitles mouseSensitivity invertYMouse rawMouseInput touchscreen autoJump toggleCrouch toggleSprint discrete_mouse_scroll mouseWheelSensitivity narrator subtitles chatVisibility chatColors chatLinks chatLinksPrompt chatOpacity textBackgroundOpacity chatScale chatWidth chatHeightFocused chatHeightUnfocused chatLineSpacing chatDelay hideMatchedNames darkMojangStudiosLogo highContrast directionalAudio showAutosaveIndicator bobView fovEffectScale screenEffectScale darknessEffectScale damageTiltStrength glintSpeed glintStrength tutorialStep";
            HashSet<string> names=new HashSet<string>(keep.Split(' '));
            string bindings="forward left back right jump sneak sprint inventory swapOffhand drop use attack pickItem chat playerlist command socialInteractions screenshot togglePerspective smoothCamera fullscreen spectatorOutlines advancements saveToolbarActivator loadToolbarActivator hotbar.1 hotbar.2 hotbar.3 hotbar.4 hotbar.5 hotbar.6 hotbar.7 hotbar.8 hotbar.9";
            HashSet<string> allowed=new HashSet<string>(bindings.Split(' ').Select(k=>"key_key."+k));
            List<string> destinationLines=File.ReadAllLines(destination).ToList();
            // Lines without a colon, or starting with one, are skipped; an imported key first
            // removes every destination line with the same key, so it appears only once.
            foreach(string line in File.ReadAllLines(source)){int split=line.IndexOf(':');if(split<1)continue;string key=line.Substring(0,split);if((!names.Contains(key)&&!allowed.Contains(key)&&!key.StartsWith("soundCategory_",StringComparison.Ordinal)))continue;destinationLines.RemoveAll(l=>l.StartsWith(key+":",StringComparison.Ordinal));
                string replacement=line;
                // renderDistance:48 becomes renderDistance:32 and 1 becomes 2; a value that does
                // not parse is copied unchanged.
                if(key=="renderDistance"||key=="simulationDistance"){int parsed;if(int.TryParse(line.Substring(split+1),out parsed))replacement=key+":"+Math.Max(2,Math.Min(32,parsed));}
                destinationLines.Add(replacement);
            }
            File.WriteAllLines(destination,destinationLines,Utf8);return source;
        }
        /// <summary>
        /// Works in two phases. It first builds the new JSON for every profile file, refusing if
        /// the profile id already points at another game folder. Then it writes each file only if
        /// its text is unchanged since it was read, through a temp file and File.Replace with a
        /// timestamped backup. On failure, files that still hold the new text are restored to the
        /// old text.
        /// </summary>
        public static void RegisterProfiles(string minecraft,string game,string java,string icon){
            var changes=new List<Tuple<string,string,string>>();
            string javaw=Path.Combine(Path.GetDirectoryName(java),"javaw.exe");
            foreach(string profilesPath in ProfileFiles(minecraft)){
                string text=File.ReadAllText(profilesPath);Dictionary<string,object> data=Json(text);
                if(!data.ContainsKey("profiles"))data["profiles"]=new Dictionary<string,object>();Dictionary<string,object> profiles=Obj(data["profiles"]);
                if(profiles.ContainsKey(ProfileId) && !string.Equals(Str(Obj(profiles[ProfileId]),"gameDir"),game,StringComparison.OrdinalIgnoreCase))throw new IOException("Une autre installation utilise cet identifiant. Elle n’a pas été modifiée.");
                Dictionary<string,object> profile=profiles.ContainsKey(ProfileId)?Obj(profiles[ProfileId]):new Dictionary<string,object>();
                // javaw.exe beside java.exe is used when present, and java.exe otherwise.
                profile["name"]="Fenvavia";profile["type"]="custom";profile["lastVersionId"]="neoforge-21.1.267";profile["gameDir"]=game;profile["javaDir"]=File.Exists(javaw)?javaw:java;profile["javaArgs"]="-Xms512M -Xmx4G -Dfenvavia.serverMenu=true";
                // created is kept from an earlier run; lastUsed is refreshed on every run.
                if(!profile.ContainsKey("created"))profile["created"]=DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                profile["lastUsed"]=DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");profile["icon"]="data:image/png;base64,"+Convert.ToBase64String(File.ReadAllBytes(icon));profiles[ProfileId]=profile;data["selectedProfile"]=ProfileId;changes.Add(Tuple.Create(profilesPath,text,Serializer().Serialize(data)));
            }
            var written=new List<Tuple<string,string,string>>();
            try{foreach(var change in changes){if(File.ReadAllText(change.Item1)!=change.Item2)throw new IOException("Le launcher a modifié ses réglages. Ferme-le puis réessaie.");string tmp=change.Item1+".pookie-tmp",bak=change.Item1+".fenvavia-"+DateTime.UtcNow.Ticks+".bak";File.WriteAllText(tmp,change.Item3,Utf8);File.Replace(tmp,change.Item1,bak);written.Add(change);}}
            catch{foreach(var change in written)if(File.ReadAllText(change.Item1)==change.Item3)File.WriteAllText(change.Item1,change.Item2,Utf8);throw;}
        }
        /// <summary>
        /// Embedded quotes are removed rather than escaped, so a path always stays a single
        /// argument.
        /// </summary>
        static string Quote(string value){return "\""+value.Replace("\"","")+"\"";}
        /// <summary>
        /// Returns the first launcher executable found in the two Program Files folders or
        /// WindowsApps; otherwise explorer.exe opens the launcher through its shell:AppsFolder
        /// entry.
        /// </summary>
        public static Tuple<string,string> LauncherCommand(){foreach(string exe in new[]{Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),"Minecraft Launcher","MinecraftLauncher.exe"),Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),"Minecraft Launcher","MinecraftLauncher.exe"),Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Microsoft","WindowsApps","MinecraftLauncher.exe")})if(File.Exists(exe))return Tuple.Create(exe,"");return Tuple.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),"explorer.exe"),@"shell:AppsFolder\Microsoft.4297127D64EC6_8wekyb3d8bbwe!Minecraft");}
        public static void Launch(){ var launcher=LauncherCommand();Process.Start(new ProcessStartInfo(launcher.Item1,launcher.Item2){UseShellExecute=true}); }
        /// <summary>
        /// Uses the WScript.Shell COM object to write Fenvavia.lnk into each folder. An existing
        /// shortcut is first copied to root\backups\shortcuts under a random name, and both COM
        /// objects are released explicitly.
        /// </summary>
        public static void CreateShortcuts(string root,string game,string[] folders){var launcher=LauncherCommand();dynamic shell=Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));foreach(string folder in folders??new[]{Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),Environment.GetFolderPath(Environment.SpecialFolder.Programs)}){
            Directory.CreateDirectory(folder);string lnk=Path.Combine(folder,"Fenvavia.lnk");if(File.Exists(lnk)){string backup=Path.Combine(root,"backups","shortcuts");Directory.CreateDirectory(backup);File.Copy(lnk,Path.Combine(backup,Guid.NewGuid().ToString("N")+".lnk"));}
            dynamic s=shell.CreateShortcut(lnk);s.TargetPath=launcher.Item1;s.Arguments=launcher.Item2;s.WorkingDirectory=root;s.IconLocation=Path.Combine(game,"fenvavia.ico")+",0";s.Description="Fenvavia · Minecraft Launcher";s.Save();Marshal.FinalReleaseComObject(s);}Marshal.FinalReleaseComObject(shell);
        }
    }
}
