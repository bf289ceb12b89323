/*
 * Runs the pack installation from a small fixed-size dialog and lets the user pick the Minecraft
 * folder first. The constructor lays out the controls, shows the intro text and can jump straight
 * to a preview state. After that, the main button moves through the window's states: Installer
 * starts a run, Annuler cancels it, Jouer launches, and Réessayer starts a new run. The cancel and
 * done fields hold that state between clicks. Progress from the engine always reaches the controls
 * through ShowProgress on the window's thread.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarviVan
{
    /// <summary>
    /// The installer window: it runs Engine.Install off the window's thread, shows its progress and
    /// then opens Minecraft Launcher. A preview state (progress, error or done) opens the window in
    /// that state without starting the engine.
    /// </summary>
    internal sealed class Welcome : Form
    {
        /// <summary>
        /// The index in this array is InstallProgress.Step. Step 1 marks "Minecraft et NeoForge",
        /// Finish uses 3 to mark the last entry, and -1 marks none.
        /// </summary>
        private static readonly string[] Steps = { "Java", "Minecraft et NeoForge", "Ressources", "Launcher" };
        private readonly InstallOptions opt;
        private readonly Label folder = new Label { Bounds = new Rectangle(12, 16, 300, 20), AutoEllipsis = true };
        private readonly Button pick = new Button { Bounds = new Rectangle(320, 10, 150, 28), Text = "Dossier Minecraft" };
        private readonly Label steps = new Label { Bounds = new Rectangle(12, 50, 458, 72) };
        private readonly ProgressBar bar = new ProgressBar { Bounds = new Rectangle(12, 128, 458, 20) };
        private readonly Label detail = new Label { Bounds = new Rectangle(12, 156, 458, 60) };
        private readonly Button main = new Button { Bounds = new Rectangle(350, 222, 120, 30), Text = "Installer" };
        /// <summary>
        /// This is non-null only while an install is running. MainClick reads it to know whether a
        /// click means cancel, and closing the window signals it.
        /// </summary>
        private CancellationTokenSource cancel;
        /// <summary>
        /// Finish sets this flag, so that the next click on the main button launches the game
        /// instead of installing.
        /// </summary>
        private bool done;

        public Welcome(InstallOptions opt, string preview)
        {
            this.opt = opt;
            Text = "Fenvavia";
            ClientSize = new Size(482, 264);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            folder.Text = opt.Minecraft;
            Controls.AddRange(new Control[] { folder, pick, steps, bar, detail, main });
            pick.Click += PickFolder;
            main.Click += MainClick;
            FormClosing += delegate { if (cancel != null) cancel.Cancel(); };
            // Step -1 highlights no step and percent 0 leaves the bar empty and continuous, so the
            // window opens idle.
            ShowProgress(new InstallProgress(-1, 0, "Le pack Fenvavia va s’installer dans Minecraft Launcher."));
            if (preview == "progress")
            {
                // Percent -1 switches the bar to marquee, because this preview state has no
                // measured progress.
                ShowProgress(new InstallProgress(1, -1, "Installation de NeoForge…"));
                main.Text = "Annuler";
                pick.Enabled = false;
            }
            else if (preview == "error") Fail("Téléchargement interrompu. Vérifie ta connexion puis réessaie.");
            else if (preview == "done") Finish();
        }

        private void PickFolder(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = opt.Minecraft })
            {
                // The chained assignment keeps the options and the label in step. A cancelled
                // dialog changes neither.
                if (dialog.ShowDialog(this) == DialogResult.OK) folder.Text = opt.Minecraft = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// The branches are checked in order: a finished install launches and closes; a running one
        /// is cancelled; otherwise a new run starts.
        /// </summary>
        private async void MainClick(object sender, EventArgs e)
        {
            if (done)
            {
                Engine.Launch();
                Close();
                return;
            }
            if (cancel != null)
            {
                // This only signals the token. The pending await then ends in the catch below,
                // which reports the cancellation.
                cancel.Cancel();
                return;
            }
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            main.Text = "Annuler";
            pick.Enabled = false;
            try
            {
                // Progress arrives on worker threads and is handed to the window's thread.
                await Task.Run(() => Engine.Install(opt, p => BeginInvoke(new Action(() => ShowProgress(p))), token));
                Finish();
            }
            catch (Exception ex)
            {
                // Once cancel was requested, any exception at all is reported as a cancellation.
                // Otherwise the engine's own message is shown to the user.
                Fail(token.IsCancellationRequested ? "L’installation a été annulée." : ex.Message);
            }
            // This is cleared after success or failure alike, so a later Réessayer click starts a
            // fresh run with a new token.
            cancel = null;
        }

        private void ShowProgress(InstallProgress p)
        {
            // For Step 1 this builds "    Java\n▶ Minecraft et NeoForge\n    Ressources\n
            // Launcher".
            steps.Text = string.Join("\n", Steps.Select((s, i) => (i == p.Step ? "▶ " : "    ") + s));
            bar.Style = p.Percent < 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            // The value is set only for known percentages. It must stay within the bar's 0–100
            // range.
            if (p.Percent >= 0) bar.Value = p.Percent;
            detail.Text = p.Detail;
        }

        private void Fail(string message)
        {
            // This stops any marquee. The bar and the step markers keep the last reported state.
            bar.Style = ProgressBarStyle.Continuous;
            detail.Text = message;
            main.Text = "Réessayer";
            // The folder choice is re-enabled so that a retry can target another folder.
            pick.Enabled = true;
        }

        private void Finish()
        {
            // Step 3 with 100 percent marks Launcher and fills the bar.
            ShowProgress(new InstallProgress(3, 100, "Installation terminée."));
            main.Text = "Jouer";
            pick.Enabled = false;
            done = true;
        }
    }
}
