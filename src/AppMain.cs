/*
 * Reads command-line options and runs one of three modes: a headless install, a verify-only check,
 * or the interactive window. Missing folder options default to a subfolder of local application
 * data and to `.minecraft` under roaming application data. A headless install blocks until the
 * async install finishes, and any exception ends the run with exit code 1.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace GarviVan
{
    internal static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Turning off legacy path handling and long-path blocking lets System.IO on .NET
            // Framework accept paths beyond the classic length limit.
            AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", false);
            AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", false);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                InstallOptions opt = new InstallOptions
                {
                    Root = Arg(args, "--root") ?? Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarviVan", "Fenvavia"),
                    Minecraft = Arg(args, "--minecraft-dir") ?? Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".minecraft"),
                    JavaOverride = Arg(args, "--java"),
                    Test = Array.IndexOf(args, "--install-test") >= 0,
                    ImportSettings = Array.IndexOf(args, "--no-import") < 0,
                };
                // `--install-test` also implies headless mode.
                if (opt.Test || Array.IndexOf(args, "--install-headless") >= 0)
                {
                    // This checks the raw arguments, so the defaults filled in above do not
                    // satisfy it.
                    if (Arg(args, "--root") == null || Arg(args, "--minecraft-dir") == null)
                        throw new Exception("Deux dossiers explicites sont requis pour ce mode.");
                    // The progress callback ignores its reports, there is no cancellation, and the
                    // call blocks until the task completes.
                    Engine.Install(opt, delegate(InstallProgress p) { }, CancellationToken.None).GetAwaiter().GetResult();
                    return 0;
                }
                if (Array.IndexOf(args, "--verify-only") >= 0)
                {
                    // Only the `game` folder under the root is verified.
                    Engine.VerifyGame(Path.Combine(opt.Root, "game"));
                    return 0;
                }
                Application.Run(new Welcome(opt, Arg(args, "--preview")));
                return 0;
            }
            catch (Exception ex)
            {
                // With `--report`, the full exception text, including the stack trace, goes to
                // that file and no dialog appears.
                string report = Arg(args, "--report");
                if (report != null) File.WriteAllText(report, ex.ToString());
                else MessageBox.Show(ex.Message, "GarviVan.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
        }

        /// <summary>
        /// Only the first occurrence of the key counts, and a key in last position yields null, as
        /// in `["--root"]`.
        /// </summary>
        private static string Arg(string[] args, string key)
        {
            int i = Array.IndexOf(args, key);
            return (i >= 0 && i + 1 < args.Length) ? args[i + 1] : null;
        }
    }

    internal sealed class InstallOptions
    {
        public string Root;
        public string Minecraft;
        public string JavaOverride;
        public bool Test;
        /// <summary>
        /// Main overrides this default, setting it to false only when `--no-import` is present.
        /// </summary>
        public bool ImportSettings = true;
    }

    /// <summary>
    /// Immutable snapshot whose values are fixed in the constructor.
    /// </summary>
    internal sealed class InstallProgress
    {
        public readonly int Step;
        public readonly int Percent;
        public readonly string Detail;
        public InstallProgress(int step, int percent, string detail)
        {
            Step = step; Percent = percent; Detail = detail;
        }
    }
}
