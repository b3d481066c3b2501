/*
 * Combines several drawing files into one new drawing by driving AutoCAD through COM.
 * CoalesceDrawings2 gets the application from CadClass and opens a blank document. It loads
 * F3DAcadLib2008 into that document and passes the paths both through F3DMergeDrawings.Drawings
 * and as input to the F3DCD command. Finally it zooms and saves under the new name.
 */
using F3DAcadLib2008.Code.MergeDrawings;
using System;
using System.Linq;
using Autodesk.AutoCAD.Interop;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AcadCombineDrawings
{
    class Acad
    {
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so it is unescaped (for example %20 becomes a space)
                // before the directory part is taken.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static int CoalesceDrawings2(string[] paths, string newDrawing)
        {
            // The caller sees -1 here and when AutoCAD cannot be started, and 0 once SaveAs
            // returns.
            if (paths == null || !paths.Any()) return -1;

            Console.WriteLine("Starting Atuo CAD...");

            AcadApplication app = CadClass.GetObject();
            if (app == null)
            {
                Console.WriteLine("Calling Auto CAD failed!");
                return -1;
            }

            Application.DoEvents();

            Console.WriteLine(string.Format("Processing drawing, a total of {0}...", paths.Length));

            AcadDocument doc = app.Documents.Add("acad.dwt");
            Thread.Sleep(400);

            //关闭对话框
            doc.SendCommand("FILEDIA 0 ");
            Thread.Sleep(200);
            string assemblies = AssemblyDirectory;
            // Trusts the directory this program runs from, then NETLOADs the library beside it so
            // F3DCD exists. FILEDIA is 0 around this so the commands read typed input instead of
            // opening dialogs.
            doc.SendCommand("TRUSTEDPATHS " + assemblies + "\n" + "NETLOAD " + assemblies + "\\F3DAcadLib2008.dll\n");
            Thread.Sleep(500);

            doc.SendCommand("FILEDIA 1 ");
            Thread.Sleep(500);
            F3DMergeDrawings.Drawings = paths;
            Thread.Sleep(500);
            // The paths go to F3DCD one per line, followed by two extra line breaks.
            doc.SendCommand(string.Format("F3DCD {0}\n\n", String.Join("\n", paths)));
            Thread.Sleep(500);

            doc.SendCommand("ZOOM\nA\n");
            doc.SaveAs(string.Format("{0}\n",newDrawing));
            return 0;
        }
    }
}
