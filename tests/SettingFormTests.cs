using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ChTime.Tests
{
    // Each test runs the real dialog as the start does, in a new temporary current directory, acts on
    // it from a WinForms timer, and lets the timer close every message box that the dialog shows.
    public class SettingFormTests : IDisposable
    {
        // Mono's SpecialFolder.SendTo is empty, so the shortcut is this file in the current directory.
        const string Lnk = @"\タイムスタンプ変更ツール.lnk";

        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingFormTests()
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(dir, true);
        }

        // Shows the dialog, calls act on it once, and returns how many message boxes it showed;
        // fails when the dialog does not close by itself.
        static int Run(Action<Form> act)
        {
            var form = new SettingForm();
            var boxes = new HashSet<Form>();
            int ticks = 0;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
                {
                    boxes.Add(box);
                    box.Close();
                }
                // Mono fires no tick while a tick runs, so act is posted, not run here, lest a box it opens stay open.
                if (++ticks == 1) form.BeginInvoke(act, form);
                else if (ticks == 50) form.Close();
            };
            timer.Start();
            Application.Run(form);
            timer.Dispose();
            Assert.True(ticks < 50, "the dialog did not close");
            return boxes.Count;
        }

        static CheckBox Box(Form form) => (CheckBox)form.Controls["checkBoxSendTo"];

        static Button Button(Form form, string name) => (Button)form.Controls[name];

        static void Toggle(Form form) => Box(form).Checked = !Box(form).Checked;

        static Action<Form> ToggleAndPress(string name) => form => { Toggle(form); Button(form, name).PerformClick(); };

        [Theory, InlineData(false), InlineData(true)]
        public void OpenMirrorsShortcutAndEnablesOkOnlyOnToggle(bool exists)
        {
            if (exists) File.WriteAllText(Lnk, "");
            bool checkedAtOpen = !exists, okAtOpen = true, okAfterToggle = false;
            Run(form =>
            {
                checkedAtOpen = Box(form).Checked;
                okAtOpen = Button(form, "buttonOk").Enabled;
                Toggle(form);
                okAfterToggle = Button(form, "buttonOk").Enabled;
                Button(form, "buttonCancel").PerformClick();
            });
            Assert.Equal(exists, checkedAtOpen);
            Assert.False(okAtOpen);
            Assert.True(okAfterToggle);
        }

        // The current directory is not the exe's folder, as when the tool is started from another one.
        [Fact]
        public void RegisterWritesShortcutToExeThroughScriptHost()
        {
            Assert.Equal(1, Run(ToggleAndPress("buttonOk")));
            Assert.Equal(Application.StartupPath + @"\" + Path.GetFileName(Application.ExecutablePath), File.ReadAllText(Lnk));
            Assert.False(File.Exists(Application.StartupPath + @"\sendtoAdd.js"));
        }

        [Fact]
        public void RegisterWithoutScriptHostWarnsAndCloses()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", "");
            try
            {
                Assert.Equal(1, Run(ToggleAndPress("buttonOk")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.False(File.Exists(Lnk));
        }

        [Fact]
        public void DeleteRemovesShortcutAndCloses()
        {
            File.WriteAllText(Lnk, "");
            Assert.Equal(1, Run(ToggleAndPress("buttonOk")));
            Assert.False(File.Exists(Lnk));
        }

        [Fact]
        public void DeleteWithoutShortcutShowsNothingAndCloses()
        {
            Assert.Equal(0, Run(form => { Toggle(form); ToggleAndPress("buttonOk")(form); }));
            Assert.False(File.Exists(Lnk));
        }

        [Fact]
        public void CancelLeavesShortcut()
        {
            File.WriteAllText(Lnk, "");
            Run(ToggleAndPress("buttonCancel"));
            Assert.True(File.Exists(Lnk));
        }
    }
}
