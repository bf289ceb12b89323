/*
 * Exercises the window and the launch step end to end on real Windows Forms under Mono. The first
 * test drives a Welcome form through a failing install by clicking its button from a timer on the
 * form's own thread. The second test puts an executable script where Engine.Launch searches and
 * waits for that script to leave a marker file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GarviVan;
using Xunit;

namespace FenvaviaInstaller.Tests
{
    public class WindowTests
    {
        [Fact]
        public void InstallFromTheWindowShowsTheEngineErrorAndOffersRetry()
        {
            string dir = Scratch.Folder(), shown = null;
            // Windows Forms needs an STA thread running its own message loop. IsBackground keeps a
            // hung form from holding the test process open.
            Thread thread = new Thread(() =>
            {
                Welcome form = new Welcome(new InstallOptions { Root = Path.Combine(dir, "R"), Minecraft = dir }, null);
                Button main = form.Controls.OfType<Button>().Single(b => b.Text == "Installer");
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
                timer.Tick += delegate
                {
                    // The form is clicked only while it reads Installer, so a single run starts.
                    // Later ticks wait until Fail sets Réessayer.
                    if (main.Text == "Installer") main.PerformClick();
                    if (main.Text != "Réessayer") return;
                    shown = string.Join("\n", form.Controls.OfType<Label>().Select(l => l.Text));
                    // Closing the form ends Application.Run, which lets Join return before the
                    // 30-second limit.
                    form.Close();
                };
                Application.Run(form);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(30000));
            Assert.Contains("Ouvre Minecraft Launcher une première fois", shown);
        }

        [Fact]
        public void LaunchStartsTheLauncherFoundInLocalApplicationData()
        {
            string dir = Scratch.Folder(), started = Path.Combine(dir, "started.txt");
            string exe = Path.Combine(dir, "Microsoft", "WindowsApps", "MinecraftLauncher.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            // The launcher here is a shell script that only creates the marker file. chmod makes
            // it runnable.
            File.WriteAllText(exe, "#!/bin/sh\ntouch '" + started + "'\n");
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            string before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Under Mono on Unix, LocalApplicationData follows XDG_DATA_HOME, so the launcher
            // lookup lands in the scratch folder. The finally block restores the variable
            // afterwards.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            try
            {
                Engine.Launch();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", before);
            }
            // Launch does not wait for the launcher, so the test polls for the marker for up to 10
            // seconds, in 100 tries of 100 ms each.
            for (int i = 0; i < 100 && !File.Exists(started); i++) Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }
    }
}
