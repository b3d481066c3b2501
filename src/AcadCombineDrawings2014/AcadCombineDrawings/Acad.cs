/*
 * Starts AutoCAD through CadClass, opens a new drawing from the acadiso.dwt template, NETLOADs
 * F3DAcadLib2014.dll from this program's folder, passes the input paths to its F3DCD command, then
 * zooms to all and saves to the output path. Commands go through SendCommand with short sleeps
 * between them. Returns -1 for a null or empty path list or when no AutoCAD object is obtained,
 * otherwise 0.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AcadCombineDrawings
{
    class Acad
    {
        /// <summary>
        /// 自动CAD调用该方法，将多个自由装配图整合为一张图
        /// </summary>
        /// <param name="paths">自由装配图文件路径</param>
        /// <param name="newDrawing">输出的图纸路径</param>
        /// <returns></returns>
        public static int CoalesceDrawings2(string[] paths, string newDrawing)
        {
            if (paths == null || !paths.Any())
                return -1;

            Console.WriteLine("Starting Atuo CAD...");
            var app = CadClass.GetObject();
            if (app == null)
            {
                Console.WriteLine("Calling Auto CAD failed!");
                return -1;
            }

            Application.DoEvents();

            Console.WriteLine(string.Format("Processing drawing, a total of {0}...", paths.Length));

            var doc = app.Documents.Add("acadiso.dwt");
            Thread.Sleep(200);
            // FILEDIA 0 makes NETLOAD read its file name from the command line instead of a
            // dialog; FILEDIA 1 afterwards turns dialogs back on.
            doc.SendCommand("FILEDIA 0 ");
            Thread.Sleep(200);
            var path = AssemblyDirectory;
            doc.SendCommand("TRUSTEDPATHS " + path + "\nNETLOAD " + path + "\\F3DAcadLib2014.dll\n");
            Thread.Sleep(200);
            doc.SendCommand("FILEDIA 1 ");
            Thread.Sleep(200);

            F3DAcadLib2014.Code.MergeDrawings.F3DMergeDrawings.Drawings = paths;
            Thread.Sleep(400);
            // Paths are joined by newlines and followed by two Enters, e.g. {a.dwg, b.dwg} sends
            // "F3DCD a.dwg\nb.dwg\n\n".
            doc.SendCommand(string.Format("F3DCD {0}\n\n",string.Join("\n",paths)));
            Thread.Sleep(200);
            // 下面这行指令一定要加，不然很容易报错
            doc.SendCommand("ZOOM\nA\n");

            doc.SaveAs(string.Format("{0}\n", newDrawing));

            return 0;
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so it is unescaped (e.g. %20 becomes a space) before the
                // folder part is taken.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }
}
