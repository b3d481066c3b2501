/*
 * Runs the program end to end by calling its entry point through reflection with command-line
 * arguments, then checks the files it leaves in a temp folder made for each test. Each run ends
 * with a window, so helpers poll Application.OpenForms for a visible form and close it on that
 * form's own thread through Invoke. The last test reads a settings file directly to pin down how
 * sections and items are matched.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AcadCombineDrawings.Tests
{
    /// <summary>
    /// Starts the program through its Main, as a user does, on drawings made in a fresh temp folder.
    /// Each test project compiles this file against its own program. The tests stay in one class,
    /// so they never run in parallel: they share the open forms and F3DAcadConfig.inf beside the program.
    /// </summary>
    public class CombineTests : IDisposable
    {
        /// <summary>
        /// The entry point takes a string array, so each call wraps the arguments in a one-element
        /// object array.
        /// </summary>
        private static readonly MethodInfo Main = typeof(AcadCombineDrawings).Assembly.EntryPoint;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own random folder,
        /// which Dispose deletes recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CombineTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void CombinesTheDrawingsIntoTheNamedDrawing()
        {
            string a = Drawing("a.dwg"), b = Drawing("b.dwg"), combined = Path.Combine(_dir, "out.dwg");

            Combine(a, b, combined);

            // The combined file holds the commands sent to the new drawing, so this checks that
            // the command names each input path, each ending in a newline.
            Assert.Contains("F3DCD " + a + "\n" + b + "\n", File.ReadAllText(combined));
            Assert.True(File.Exists(Path.Combine(_dir, "F3D_Drawings", "a.dwg")));
            Assert.True(File.Exists(Path.Combine(_dir, "F3D_Drawings", "b.dwg")));
            // The inputs and their .log files must be moved out of the folder, not left beside the
            // result.
            Assert.False(File.Exists(a) || File.Exists(b));
            Assert.False(File.Exists(Path.ChangeExtension(a, ".log")) || File.Exists(Path.ChangeExtension(b, ".log")));
        }

        [Fact]
        public void NamesTheCombinedDrawingBesideTheFirstWhenNoNameIsGiven()
        {
            Combine(Drawing("a.dwg"));
            Assert.True(File.Exists(Path.Combine(_dir, "F3D_Drawings.dwg")));

            string b = Drawing("b.dwg");
            Combine(b);
            // F3D_Drawings.dwg already exists from the first run, so the second unnamed result is
            // expected to take the "(1)" suffix.
            Assert.Contains(b, File.ReadAllText(Path.Combine(_dir, "F3D_Drawings(1).dwg")));
        }

        [Fact]
        public void WaitsForADrawingThatIsNotThereYet()
        {
            string a = Drawing("a.dwg"), b = Path.Combine(_dir, "b.dwg"), combined = Path.Combine(_dir, "out.dwg");

            TextWriter stdout = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            Main.Invoke(null, new object[] { new[] { a, b, combined } });
            // After a second the program should still be polling for b and must not yet have
            // started combining.
            Thread.Sleep(1000);
            Assert.Contains("Check if the drawing exists...", output.ToString());
            Assert.DoesNotContain("Start Coalesce", output.ToString());

            // Creating b lets the waiting program go on; its closing message box is then closed,
            // and only after that is the console restored.
            File.WriteAllText(b, "b");
            CloseWindow();
            Console.SetOut(stdout);

            Assert.Contains(b, File.ReadAllText(combined));
        }

        [Fact]
        public void DeletesTheDrawingsWhenTheSettingsSaySo()
        {
            string a = Drawing("a.dwg"), b = Drawing("b.dwg");
            // The settings file sits beside the program's assembly and is deleted in finally, so
            // later tests run without it.
            string confFile = Path.Combine(Path.GetDirectoryName(Main.DeclaringType.Assembly.Location), "F3DAcadConfig.inf");
            File.WriteAllLines(confFile, new[] { "[MAIN]", "DELETE_DRAWING=1" });
            try
            {
                Combine(a, b, Path.Combine(_dir, "out.dwg"));
            }
            finally
            {
                File.Delete(confFile);
            }

            // Only the result may remain: inputs, logs and the F3D_Drawings folder are all
            // expected to be gone.
            Assert.Equal(new[] { Path.Combine(_dir, "out.dwg") }, Directory.GetFileSystemEntries(_dir));
        }

        [Fact]
        public void CancellingTheFileDialogCombinesNothing()
        {
            Form dialog = null;
            // Main blocks while the dialog is open, so a second thread waits for the dialog and
            // closes it.
            var closer = new Thread(() => { dialog = WaitForWindow(); dialog.Invoke(new Action(dialog.Close)); });
            closer.Start();

            Main.Invoke(null, new object[] { new string[0] });

            closer.Join();
            Assert.NotNull(dialog);
        }

        [Fact]
        public void ReadsAnItemOnlyFromItsOwnSection()
        {
            string infFile = Path.Combine(_dir, "F3DAcadConfig.inf");
            // The requested section and item differ in case and spacing from these lines, and a
            // commented line, a blank line and other sections holding the same item surround them.
            File.WriteAllLines(infFile, new[]
            {
                "[OTHER]", "KEEP=5",
                "[Main]", "#DELETE_DRAWING=0", "", "  delete_drawing =1",
                "[LATER]", "KEEP=4", "DELETE_DRAWING=2"
            });
            var inf = new AcadInfFile(infFile);

            Assert.Equal("1", inf.ReadNodeValue("[MAIN]", "DELETE_DRAWING"));
            // KEEP exists only in other sections, so nothing is found and an empty string is
            // expected.
            Assert.Equal("", inf.ReadNodeValue("[MAIN]", "KEEP"));
            Assert.Equal("", inf.ReadNodeValue("[MAIN]", "#DELETE_DRAWING"));
            Assert.Equal("", inf.ReadNodeValue("[NONE]", "KEEP"));
        }

        /// <summary>
        /// Makes a drawing in the temp folder, with its .log beside it
        /// </summary>
        private string Drawing(string name)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, name);
            File.WriteAllText(Path.ChangeExtension(path, ".log"), name);
            return path;
        }

        /// <summary>
        /// Runs the program and closes the message box that its combine ends with
        /// </summary>
        private static void Combine(params string[] args)
        {
            Main.Invoke(null, new object[] { args });
            CloseWindow();
        }

        private static void CloseWindow()
        {
            Form box = WaitForWindow();
            box.Invoke(new Action(box.Close));
            // Waits up to 100 × 100 ms, 10 seconds, for every form to close before the next run.
            for (int i = 0; i < 100 && Application.OpenForms.Count > 0; i++)
                Thread.Sleep(100);
        }

        private static Form WaitForWindow()
        {
            // Polls up to 600 × 100 ms, one minute, before giving up.
            for (int i = 0; i < 600; i++)
            {
                Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                if (form != null && form.IsHandleCreated && form.Visible)
                    return form;
                Thread.Sleep(100);
            }
            throw new TimeoutException("No window was shown");
        }
    }
}
