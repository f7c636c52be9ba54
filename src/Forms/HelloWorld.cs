/*
 * Windows Forms front end that builds a command line for the converter executable and runs it. The
 * constructor lays out controls at fixed pixel positions, restores the last paths from
 * UsageSetting and fills the command box. Every path pick or option click rebuilds that box
 * through CommandUpdate. Convert runs DaisyImlxConverter.exe with the box text, waits for it, then
 * saves the paths and the result message and shows that message. Report asks for confirmation and
 * passes only the source path to a separate report executable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;

using System.Windows.Forms;
using DaisyImlxConverterClient;

namespace Forms {
    public class HelloWorld : Form {

        /// <summary>
        /// Initial form size in pixels; the constructor derives text box widths and the Convert
        /// button position from these, so changing them shifts the layout.
        /// </summary>
        int W_WIDTH = 500;
        int W_HEIGHT = 430;

        /// <summary>
        /// Margins used only to keep the Convert button away from the bottom-right corner.
        /// </summary>
        int W_MARGIN_V = 10;
        int W_MARGIN_H = 10;

        /// <summary>
        /// Static, so they are shared by all instances; Main creates only one form, and
        /// CommandUpdate and the path helpers read them.
        /// </summary>
        static TextBox srcfileBox;
        static TextBox dstfileBox;
        static CheckBox logCheckBox;
        static CheckBox debugCheckBox;
        static TextBox commandBox;

        // 前回のメッセージと入出力パスの保存先
        UsageSetting setting = new UsageSetting();

        /// <summary>
        /// Windows Forms dialogs such as the file and folder pickers need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        public static void Main() {
            Application.Run(new HelloWorld());
        }

        public HelloWorld() {
            
            Size = new Size(W_WIDTH, W_HEIGHT);
            Text = "DaisyImlxConverter";

            // ********** Source File **********
            Label srcfileLabel = new Label();
            srcfileLabel.Text = "Source file";
            srcfileLabel.Location = new Point(30, 30);
            Controls.Add(srcfileLabel);

            srcfileBox = new TextBox();
            srcfileBox.Location = new Point(30, 55);
            // Leaves room for the 90-pixel select button and a 30-pixel right margin: 500 - 30 -
            // 90 - 30 gives a width of 350, so the button lands at x = 30 + 350 + 10 = 390.
            srcfileBox.Size = new Size(W_WIDTH - srcfileBox.Location.X - 90 - 30, 30);
            srcfileBox.Parent = this;
            // Anchored left and right so the box stretches on resize while the right-anchored
            // buttons move with the edge.
            srcfileBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(srcfileBox);

            Button epubSelect = new Button();
            epubSelect.Text = "Select EPUB";
            epubSelect.Size = new Size(90, 30);
            epubSelect.Location = new Point(srcfileBox.Location.X + srcfileBox.Size.Width + 10, srcfileBox.Location.Y);
            epubSelect.Click += new EventHandler(SelectEpubFileButton_Click);
            epubSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(epubSelect);

            Button daisySelect = new Button();
            daisySelect.Text = "Select DAISY";
            daisySelect.Size = new Size(90, 30);
            // Stacked under the EPUB button at y = 55 + 30 + 10 = 95; both buttons fill the same
            // source box, one with a file and one with a folder.
            daisySelect.Location = new Point(epubSelect.Location.X, epubSelect.Location.Y + epubSelect.Size.Height + 10);
            daisySelect.Click += new EventHandler(SelectDaisyFileButton_Click);
            daisySelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(daisySelect);

            // *********** Destination File ************
            Label dstfileLabel = new Label();
            dstfileLabel.Text = "Save to";
            // Each later row is placed relative to the control above it, so this label sits at y =
            // 95 + 30 + 10 = 135, and moving one control shifts everything below it.
            dstfileLabel.Location = new Point(srcfileLabel.Location.X, daisySelect.Location.Y + daisySelect.Size.Height + 10);
            Controls.Add(dstfileLabel);


            dstfileBox = new TextBox();
            dstfileBox.Location = new Point(dstfileLabel.Location.X, dstfileLabel.Location.Y + 25);
            dstfileBox.Size = new Size(W_WIDTH - dstfileBox.Location.X - 90 - 30, 30);
            dstfileBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            dstfileBox.Parent = this;
            Controls.Add(dstfileBox);
            
            Button saveSelect = new Button();
            saveSelect.Text = "Select Save";
            saveSelect.Size = new Size(90, 30);
            saveSelect.Location = new Point(dstfileBox.Location.X + dstfileBox.Size.Width + 10, dstfileBox.Location.Y);
            saveSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            saveSelect.Click += new EventHandler(SelectSaveFileButton_Click);
            Controls.Add(saveSelect);

            // ********** Options *********
            Label optionLabel = new Label();
            optionLabel.Text = "Options";
            optionLabel.Location = new Point(dstfileLabel.Location.X, saveSelect.Location.Y + saveSelect.Height + 30);
            Controls.Add(optionLabel);

            logCheckBox = new CheckBox();
            logCheckBox.Text = "Logging";
            logCheckBox.Location = new Point(optionLabel.Location.X, optionLabel.Location.Y + 25);
            // Toggling either option regenerates the command text immediately.
            logCheckBox.Click += new EventHandler(CommandUpdate);
            logCheckBox.Size = new Size(120, 30);
            Controls.Add(logCheckBox);

            debugCheckBox = new CheckBox();
            debugCheckBox.Text = "Debug";
            // Placed just right of the 120-pixel logging box at x = 150, nudged down 3 pixels.
            debugCheckBox.Location = new Point(logCheckBox.Location.X + logCheckBox.Width, logCheckBox.Location.Y + 3);
            debugCheckBox.Click += new EventHandler(CommandUpdate);
            Controls.Add(debugCheckBox);

            Label commandLabel = new Label();
            commandLabel.Text = "Command";
            commandLabel.Location = new Point(optionLabel.Location.X, logCheckBox.Location.Y + 50);
            commandLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            Controls.Add(commandLabel);

            Button executeButton = new Button();
            executeButton.Text = "Convert";
            executeButton.Size = new Size(90, 30);
            executeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Bottom-right placement from the form size: x = 500 - 20 - 90 = 390, y = 430 - 40 -
            // 30 = 360, anchored so it keeps that corner on resize.
            executeButton.Location = new Point(W_WIDTH - 2 * W_MARGIN_H - executeButton.Size.Width, W_HEIGHT - 4* W_MARGIN_V - executeButton.Size.Height);
            executeButton.Click += new EventHandler(ExecuteButton_Click);
            Controls.Add(executeButton);

            Button reportButton = new Button();
            reportButton.Text = "Report";
            reportButton.Size = new Size(90, 30);
            reportButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Sits 20 pixels left of Convert at x = 390 - 20 - 90 = 280, one pixel lower.
            reportButton.Location = new Point(executeButton.Location.X - 20 - executeButton.Size.Width,  executeButton.Location.Y+ 1);
            reportButton.Click += new EventHandler(ReportButton_Click);
            Controls.Add(reportButton);

            commandBox = new TextBox();
            commandBox.Location = new Point(commandLabel.Location.X, commandLabel.Location.Y + 25);
            // Width stops 10 pixels before the Convert button: starting at x = 30, 390 - 40 gives
            // 350.
            commandBox.Size = new Size(executeButton.Location.X - 30 - 10, 30);
            commandBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(commandBox);

            // 前回のパスを復元する
            srcfileBox.Text = setting.SrcPath;
            dstfileBox.Text = setting.DstPath;
            // Builds the initial command from the restored paths; it must come after all controls
            // exist because CommandUpdate reads the check boxes and writes the command box.
            CommandUpdate();
        }

        /// <summary>
        /// Quotes a path containing spaces so the converter receives it as one argument. Quotes
        /// already inside the text are not escaped. An empty string becomes "", so that argument
        /// keeps its place on the command line.
        /// </summary>
        string WrapIfSpaceContained(string path){
            if(path.Contains(" ") || path == ""){
                return "\"" + path + "\"";
            }
            else{
                return path;
            }
        }

        /// <summary>
        /// Source path as it will appear on the command line, quoted when needed; used both for the
        /// converter command and for the report call.
        /// </summary>
        string SrcFilePath(){
            return WrapIfSpaceContained(srcfileBox.Text);
        }

        string DstFilePath(){
            return WrapIfSpaceContained(dstfileBox.Text);
        }

        void SelectDaisyFileButton_Click(object sender, EventArgs e)
        {
            // A DAISY source is chosen as a folder, and its path goes into the same source box as
            // an EPUB file.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Select DAISY";

            fbd.ShowDialog(this);
            string path = fbd.SelectedPath;
            Console.WriteLine(path);
            srcfileBox.Text = path;
            CommandUpdate();
        }
        void SelectEpubFileButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Title = "Select EPUB";
            // 参照ボタンを押したときのフィルタ
            ofd.DefaultExt = "epub";
            ofd.Filter = "EPUB File (*.epub)|*.epub";
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            ofd.RestoreDirectory = true;

            // ダイアログを表示する
            ofd.ShowDialog();
            string path = ofd.FileName;

            Console.WriteLine(path);
            srcfileBox.Text = path;
            CommandUpdate();
        }

        void SelectSaveFileButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Select Save";
            // DefaultExt appends .imlx when the typed name has no extension.
            sfd.DefaultExt = "imlx";
            sfd.RestoreDirectory = true;
            sfd.ShowDialog();
            string path = sfd.FileName;

            Console.WriteLine(path);
            dstfileBox.Text = path;
            CommandUpdate();
        }

        /// <summary>
        /// Optional parameters let it serve both as a Click handler and as a plain call. Options go
        /// first and the two paths last, in that positional order. The box is fully rewritten each
        /// time, so any hand edits are lost on the next rebuild.
        /// </summary>
        void CommandUpdate(object sender=null,EventArgs e=null)
        {
            List<string> arguments = new List<string>();
            if(logCheckBox.Checked){
                arguments.Add(@"-l");
            }
            if(debugCheckBox.Checked){
                arguments.Add(@"-d");
            }

            arguments.Add(SrcFilePath());
            arguments.Add(DstFilePath());
            // Example: with only Logging checked, source C:\My Books\a.epub and an empty
            // destination, the text becomes -l "C:\My Books\a.epub" "".
            commandBox.Text = String.Join(" ", arguments);
        }

        // 変換ボタンクリック時
        void ExecuteButton_Click(object sender, EventArgs e)
        {
            // Rebuilds the command from the current fields first, so the run uses the form's
            // values rather than text typed into the command box.
            CommandUpdate();
            //プロセスの作成
            Process p = new Process();
            //起動するファイルのパスを指定する
            p.StartInfo.FileName = @"DaisyImlxConverter.exe";
            //コマンド引数を指定する（複数可）
            p.StartInfo.Arguments = commandBox.Text;
            // The converter is started by bare file name; WaitForExit blocks the UI thread until
            // conversion ends, so the form does not respond in the meantime.
            p.Start();
            //プロセスが終了するまで待機する
            p.WaitForExit();
            int result = p.ExitCode;
            p.Dispose();
            // Any non-zero exit code counts as failure; in both outcomes the paths and the message
            // are saved before the message is shown.
            if (result != 0){
                MessageBox.Show(SaveSetting("変換に失敗しました\n問題の詳細はログファイルを確認してください"));
                return ;
            }
            MessageBox.Show(SaveSetting("変換が完了しました"));
        }

        // 入出力パスと結果のメッセージを保存し、そのメッセージを返す
        string SaveSetting(string message)
        {
            // Stores the box contents unquoted, so the constructor can restore them directly into
            // the boxes.
            setting.SrcPath = srcfileBox.Text;
            setting.DstPath = dstfileBox.Text;
            setting.Message = message;
            setting.Save();
            return message;
        }

        void ReportButton_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("ファイルをアップロードしますか？",
                "問題のファイルを報告",
                MessageBoxButtons.YesNo);

            if (dr == DialogResult.No){
                return;
            }

            Process p = new Process();
            p.StartInfo.FileName = @"DaisyImlxConverterReport.exe";
            // Only the source path is sent; the options and destination are not passed to the
            // report tool.
            p.StartInfo.Arguments = SrcFilePath();
            p.Start();
            p.WaitForExit();
            int result = p.ExitCode;
            p.Dispose();
            // A non-zero exit code means the report failed; unlike conversion, nothing is saved to
            // settings here.
            if (result != 0){
                MessageBox.Show("問題のファイルの報告に失敗しました");
                return ;
            }
            MessageBox.Show("問題のファイルを報告しました");
        }
    }
}
