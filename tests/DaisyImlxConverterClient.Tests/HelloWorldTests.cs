/*
 * Runs the HelloWorld window through its buttons and checks the text boxes, the dialogs and the
 * files that result. Each test gets a new form, shown, and an empty temp folder named at random.
 * Dispose clears the saved paths and message and deletes that folder. Click presses a form button
 * while a 100 ms Forms timer finds each modal dialog that opens and answers it. It records the
 * dialog's message, or its title if it has none, so a test can assert the exact sequence of
 * dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Forms;
using Xunit;

namespace DaisyImlxConverterClient.Tests
{
    // Drives HelloWorld as Main builds it; a Forms timer answers each modal dialog that a handler opens.
    public class HelloWorldTests : IDisposable
    {
        /// <summary>
        /// Covers the form's private static boxes, private fields inside the dialogs, and the
        /// protected Control.OnClick.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly HelloWorld form = new HelloWorld();

        public HelloWorldTests()
        {
            // The form starts the stand-ins by bare name, so the working folder is the build's.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(dir);
            // Showing the form puts it in Application.OpenForms, and Click's search leaves it out
            // by reference.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            // Convert saves the paths: leave none behind for the next test.
            UsageSetting setting = new UsageSetting();
            // The chained assignment sets all three settings to null before they are saved.
            setting.SrcPath = setting.DstPath = setting.Message = null;
            setting.Save();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// GetValue(null) reads a static field, so the box belongs to the HelloWorld type rather
        /// than to this test's form; a wrong name makes GetField return null and the cast call
        /// throw.
        /// </summary>
        static TextBox Box(string name) => (TextBox)typeof(HelloWorld).GetField(name, Hidden).GetValue(null);

        /// <summary>
        /// First throws if no button carries that exact text, so a renamed button fails loudly.
        /// </summary>
        static Action<Form> Press(string button) => dialog => dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();

        // Types the path into a file picker's name box, then presses its button.
        static Action<Form> Type(string path, string button) => dialog =>
        {
            // The only editable drop-down in a file picker is its file name entry.
            dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            Press(button)(dialog);
        };

        // Clicks the form's button and answers in turn each dialog that opens; returns their messages or titles.
        List<string> Click(string button, params Action<Form>[] answers)
        {
            List<string> seen = new List<string>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                // PerformClick blocks inside the dialog's modal loop; the timer still ticks there,
                // because that loop pumps the same thread's messages.
                timer.Tick += (s, e) =>
                {
                    // The newest visible form other than the main one is the dialog in front.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form && f.Visible);
                    if (dialog != null)
                    {
                        // Only a message box has this field; for a file picker the title is
                        // recorded, e.g. "Select EPUB".
                        FieldInfo message = dialog.GetType().GetField("msgbox_text", Hidden);
                        seen.Add(message == null ? dialog.Text : (string)message.GetValue(dialog));
                        // A dialog beyond the expected ones is closed, and the count below fails.
                        (seen.Count <= answers.Length ? answers[seen.Count - 1] : d => d.Close())(dialog);
                    }
                };
                timer.Start();
                form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            }
            // A Yes then OK answer list expects exactly two dialogs; a missing or extra one fails
            // here.
            Assert.Equal(answers.Length, seen.Count);
            return seen;
        }

        string Touch(string name)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "EPUB");
            return path;
        }

        [Fact]
        public void MainOpensTheWindowWithItsControls()
        {
            // Main runs its own message loop and returns only once the window closes, so the first
            // tick reads the controls and closes it.
            string[] texts = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form main = Application.OpenForms.OfType<HelloWorld>().Last();
                    // Append adds the window title, "DaisyImlxConverter", to the control texts.
                    texts = main.Controls.Cast<Control>().Select(c => c.Text).Append(main.Text).ToArray();
                    main.Close();
                };
                timer.Start();
                HelloWorld.Main();
            }
            Assert.Subset(new HashSet<string>(texts), new HashSet<string> { "DaisyImlxConverter", "Source file", "Select EPUB",
                "Select DAISY", "Save to", "Select Save", "Options", "Logging", "Debug", "Command", "Report", "Convert" });
        }

        [Fact]
        public void SelectEpubPutsThePickedFileIntoSourceAndCommand()
        {
            string epub = Touch("book.epub");
            Assert.Equal(new[] { "Select EPUB" }, Click("Select EPUB", Type(epub, "Open")));
            Assert.Equal(epub, Box("srcfileBox").Text);
            // The temp path has no space, so it stays unquoted; the empty destination shows as "".
            Assert.Equal(epub + " \"\"", Box("commandBox").Text);
        }

        [Fact]
        public void SelectDaisyPutsThePickedFolderIntoSourceAndCommand()
        {
            string daisy = Path.Combine(dir, "my book");
            Directory.CreateDirectory(daisy);
            Click("Select DAISY", dialog =>
            {
                ((FolderBrowserDialog)dialog.GetType().GetField("owner", Hidden).GetValue(dialog)).SelectedPath = daisy;
                Press("OK")(dialog);
            });
            Assert.Equal(daisy, Box("srcfileBox").Text);
            // "my book" contains a space, so the command quotes it.
            Assert.Equal("\"" + daisy + "\" \"\"", Box("commandBox").Text);
        }

        [Fact]
        public void SelectSavePutsThePathWithTheImlxExtensionIntoSaveToAndCommand()
        {
            string dst = Path.Combine(dir, "out");
            Click("Select Save", Type(dst, "Save"));
            // The typed name had no extension; the form adds ".imlx".
            Assert.Equal(dst + ".imlx", Box("dstfileBox").Text);
            Assert.Equal("\"\" " + dst + ".imlx", Box("commandBox").Text);
        }

        [Fact]
        public void OptionsComeFirstAndAPathWithASpaceIsQuoted()
        {
            Box("srcfileBox").Text = "/tmp/a b.epub";
            Box("dstfileBox").Text = "/tmp/out.imlx";
            foreach (CheckBox option in form.Controls.OfType<CheckBox>())
            {
                // OnClick is protected, so reflection calls it to toggle each check box as a user
                // click would.
                typeof(Control).GetMethod("OnClick", Hidden).Invoke(option, new object[] { EventArgs.Empty });
            }
            Assert.Equal("-l -d \"/tmp/a b.epub\" /tmp/out.imlx", Box("commandBox").Text);
        }

        [Fact]
        public void ConvertReportsSuccessWithTheFileWrittenAndFailureForAMissingSource()
        {
            string dst = Path.Combine(dir, "out.imlx");
            Box("srcfileBox").Text = Touch("book.epub");
            Box("dstfileBox").Text = dst;
            Assert.Equal(new[] { "変換が完了しました" }, Click("Convert", Press("OK")));
            // The converter writes the full source path into the destination, so the name appears
            // there.
            Assert.Contains("book.epub", File.ReadAllText(dst));

            Box("srcfileBox").Text = Path.Combine(dir, "missing.epub");
            // No file exists at this path, so the converter exits with 1 and the form shows its
            // failure message.
            Assert.Equal(new[] { "変換に失敗しました\n問題の詳細はログファイルを確認してください" }, Click("Convert", Press("OK")));
        }

        [Fact]
        public void ReportRunsNothingOnNoReportsTheSourceOnYesAndTellsOfAFailure()
        {
            // The random temp name keeps this file apart in the shared reports folder, and its
            // space tests quoting.
            string name = Path.GetFileName(dir) + " book.epub";
            // The reports folder sits in the build folder, the working folder set in the
            // constructor.
            string report = Path.Combine("reports", name);
            Box("srcfileBox").Text = Touch(name);
            Assert.Equal(new[] { "ファイルをアップロードしますか？" }, Click("Report", Press("No")));
            Assert.False(File.Exists(report));

            Assert.Equal(new[] { "ファイルをアップロードしますか？", "問題のファイルを報告しました" }, Click("Report", Press("Yes"), Press("OK")));
            Assert.True(File.Exists(report));
            // The reports folder is outside dir, so Dispose would not remove this copy.
            File.Delete(report);

            Box("srcfileBox").Text = Path.Combine(dir, "missing.epub");
            // The copier finds no such file and exits with 1, giving the failure message.
            Assert.Equal(new[] { "ファイルをアップロードしますか？", "問題のファイルの報告に失敗しました" }, Click("Report", Press("Yes"), Press("OK")));
        }

        [Fact]
        public void ANewWindowRestoresThePathsOfTheLastConvert()
        {
            string src = Touch("book.epub");
            string dst = Path.Combine(dir, "out.imlx");
            Box("srcfileBox").Text = src;
            Box("dstfileBox").Text = dst;
            Click("Convert", Press("OK"));
            // A new, unshown window reads the settings saved by Convert.
            using (new HelloWorld())
            {
                Assert.Equal(src, Box("srcfileBox").Text);
                Assert.Equal(dst, Box("dstfileBox").Text);
            }
            Assert.Equal("変換が完了しました", new UsageSetting().Message);
        }
    }
}
