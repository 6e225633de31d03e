/*
 * A settings dialog that adds or removes a shortcut to this executable in the user's SendTo
 * folder. On load it builds the script, executable and shortcut paths and sets the checkbox from
 * whether the shortcut file exists. OK either writes a temporary JScript file and runs it hidden
 * through cscript to create the shortcut, or deletes the shortcut. Either way the checkbox is then
 * re-synced from disk and the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ChTime
{
    public class SettingForm : Form
    {
        private string aplTitle;
        private string exeFile;
        private string jsFile;
        private string lnkFile;

        private IContainer components;
        private Button buttonCancel;
        private CheckBox checkBoxSendTo;
        private ToolTip toolTip1;
        private Button buttonOk;
        
        public SettingForm()
        {
            InitializeComponent();
        }

        private void SettingForm_Load(object sender, EventArgs e)
        {
            Attribute attribute = Attribute.GetCustomAttribute(
              Assembly.GetExecutingAssembly(),
              typeof(AssemblyTitleAttribute));
            // The assembly must carry an AssemblyTitleAttribute; otherwise the cast yields null
            // and reading Title throws.
            aplTitle = (attribute as AssemblyTitleAttribute).Title;

            exeFile = Path.GetFileName(Application.ExecutablePath);
            jsFile = Application.StartupPath + @"\sendtoAdd.js";
            // The shortcut name is the assembly title plus ".lnk", the same name the generated
            // script saves, so the existence checks see what the script creates.
            lnkFile = Environment.GetFolderPath(Environment.SpecialFolder.SendTo) + @"\" + aplTitle + ".lnk";
            
            sendToExist();
            // Disabling must come after sendToExist, because setting Checked can raise
            // CheckedChanged, which enables OK.
            buttonOk.Enabled = false;
        }

        private void SendToRegist()
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(jsFile, false, Encoding.GetEncoding("shift_jis")))
                {
                    sw.WriteLine("ws = WScript.CreateObject('WScript.Shell');");
                    // The C# literal "\\\\" emits two backslashes into the JScript source, which
                    // JScript reads as one path separator.
                    sw.WriteLine("ln = ws.SpecialFolders('SendTo') + '\\\\' + '" + aplTitle + ".lnk';");
                    sw.WriteLine("sc = ws.CreateShortcut(ln);");
                    // The target uses the script host's current directory; the host is started below
                    // in the exe's folder.
                    sw.WriteLine("sc.TargetPath = ws.CurrentDirectory + '\\\\" + exeFile + "';");
                    sw.WriteLine("sc.Save();");
                }
                if (File.Exists(jsFile))
                {
                    String command = "cscript";
                    String commandArg = "//e:jscript \"" + jsFile + "\"";

                    using (Process process = Process.Start(
                             new ProcessStartInfo
                             {
                                 FileName = command,
                                 Arguments = commandArg,
                                 WorkingDirectory = Application.StartupPath,
                                 WindowStyle = ProcessWindowStyle.Hidden
                             }))
                    {
                        // Waits at most 10000 ms. After that the script file is deleted anyway,
                        // and success is judged only by the shortcut file.
                        process.WaitForExit(10000);
                    }
                    File.Delete(jsFile);
                }

                // The script's exit code is not read; success means only that the shortcut file
                // now exists.
                if (File.Exists(lnkFile))
                {
                    MessageBox.Show("[送る]メニューに[タイムスタンプ変更ツール]のショートカットを登録しました。\n\n" + lnkFile,
                        aplTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("[送る]メニューに[タイムスタンプ変更ツール]のショートカットを登録できませんでした。\n\n" + lnkFile,
                        aplTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception e)
            {
                // Any exception from writing the script or starting cscript ends up here.
                MessageBox.Show("[送る]メニューに[タイムスタンプ変更ツール]のショートカットを登録できませんでした。\n\n" + e.Message,
                    aplTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            sendToExist();
        }

        private void SendToDelete()
        {
            // If there is no shortcut, nothing is shown and only the checkbox is re-synced.
            if (File.Exists(lnkFile))
            {
                try
                {
                    File.Delete(lnkFile);
                    MessageBox.Show("[送る]メニューから[タイムスタンプ変更ツール]のショートカットを削除しました。",
                        aplTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (IOException e)
                {
                    // Only IOException is caught here; other exception types leave this method.
                    MessageBox.Show("[送る]メニューから[タイムスタンプ変更ツール]のショートカット削除に失敗しました。\n\n" + e.Message,
                        aplTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            sendToExist();
        }

        /// <summary>
        /// The checkbox always mirrors the file on disk, so a failed add or delete shows up as the
        /// old state.
        /// </summary>
        private void sendToExist()
        {
            if (File.Exists(lnkFile))
            {
                checkBoxSendTo.Checked = true;
            }
            else
            {
                checkBoxSendTo.Checked = false;
            }
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (checkBoxSendTo.Checked)
            {
                SendToRegist();
            }
            else
            {
                SendToDelete();
            }

            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void checkBoxSendTo_CheckedChanged(object sender, EventArgs e)
        {
            // Any toggle enables OK, even one that returns the checkbox to its starting state.
            buttonOk.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel is both the CancelButton and has DialogResult.Cancel, so Esc closes the dialog.
        /// OK is the AcceptButton, so Enter clicks it once it is enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.buttonCancel = new Button();
            this.checkBoxSendTo = new CheckBox();
            this.toolTip1 = new ToolTip(this.components);
            this.buttonOk = new Button();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(181, 49);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxSendTo
            // 
            this.checkBoxSendTo.AutoSize = true;
            this.checkBoxSendTo.Location = new Point(12, 12);
            this.checkBoxSendTo.Name = "checkBoxSendTo";
            this.checkBoxSendTo.Size = new Size(222, 16);
            this.checkBoxSendTo.TabIndex = 0;
            this.checkBoxSendTo.Text = "[送る]メニューにショートカットを登録する(&S)";
            this.toolTip1.SetToolTip(this.checkBoxSendTo, "エクスプローラーの[送る]メニューに[タイプスタンプ変更ツール]のショートカットを登録します。\r\n登録すると、ファイルを右クリックしたときの[送る]メニューにタイプスタンプ変更ツールが選択可能となります。\r\nこの[送る]メニューからツールを起動した場合、ファイル名を一覧に追加した状態で起動することができます。");
            this.checkBoxSendTo.UseVisualStyleBackColor = true;
            this.checkBoxSendTo.CheckedChanged += new EventHandler(this.checkBoxSendTo_CheckedChanged);
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOk.Location = new Point(100, 49);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            // 
            // SettingForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(268, 84);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.checkBoxSendTo);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingForm";
            this.ShowIcon = false;
            this.Text = "設定";
            this.Load += new EventHandler(this.SettingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
