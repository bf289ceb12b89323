// A stand-in for Minecraft Launcher, a host program that this machine lacks. It starts no game: it
// reads launcher_profiles.json in the Minecraft folder and prints what the real launcher would
// start, the selected profile's name, lastVersionId and gameDir.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace MinecraftLauncher
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            string minecraft = args.Length > 0 ? args[0] : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".minecraft");
            Dictionary<string, object> data = (Dictionary<string, object>)new JavaScriptSerializer()
                .DeserializeObject(File.ReadAllText(Path.Combine(minecraft, "launcher_profiles.json")));
            Dictionary<string, object> profile = (Dictionary<string, object>)
                ((Dictionary<string, object>)data["profiles"])[(string)data["selectedProfile"]];
            foreach (string key in new[] { "name", "lastVersionId", "gameDir" })
                Console.WriteLine(key + ": " + (profile.ContainsKey(key) ? profile[key] : ""));
            return 0;
        }
    }
}
