/*
 * Collects the input drawings and output path, then hands them to a worker thread that waits for
 * every input file to exist, calls Acad.CoalesceDrawings2 to merge them, and tidies the inputs
 * afterwards. Inputs come from the command line or, with no arguments, from a file dialog. Whether
 * inputs are deleted or moved into an F3D_Drawings subfolder depends on the DELETE_DRAWING value
 * in F3DAcadConfig.inf beside the executable, read through AcadInfFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;

namespace AcadCombineDrawings
{
    class AcadCombineDrawings
    {
        /// <summary>
        /// 程序入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var newDrawing = "";
            // With two or more arguments the last is the output and the rest are inputs, e.g.
            // {a.dwg, b.dwg, out.dwg} gives inputs {a.dwg, b.dwg} and output out.dwg; a single
            // argument stays an input and the output is derived below.
            if (args != null && args.Length > 1)
            {
                newDrawing = args.Last();
                var files = new string[args.Length - 1];
                Array.Copy(args, files, files.Length);
                args = files;
            }
            var paths = args;
            if (paths == null || !paths.Any()) //说明是通过debug启动的
            {
                // To show OpenFileDialog
                paths = GetFiles();
                // A cancelled dialog ends the program without merging.
                if (paths == null)
                    return;
            }

            if (string.IsNullOrEmpty(newDrawing))
            {
                // The default output sits in the first input's folder; if F3D_Drawings.dwg exists,
                // F3D_Drawings(1).dwg, F3D_Drawings(2).dwg and so on are tried until a free name
                // is found.
                newDrawing = Path.Combine(Path.GetDirectoryName(paths.First()), "F3D_Drawings.dwg");
                var n = 1;
                while (File.Exists(newDrawing))
                {
                    newDrawing = Path.Combine(Path.GetDirectoryName(paths.First()), string.Format("F3D_Drawings({0}).dwg", n++));
                }
            }
            // The new thread is a foreground thread, so the process keeps running after Main
            // returns until the merge finishes.
            var thread = new Thread(() => CallToChildThread(paths, newDrawing));
            thread.Start();
        }

        /// <summary>
        /// 多线程效果为有:启动master线程,子线程监控文件读取并创建
        /// 可避免.net通过反射方式创建cad图纸中现存的bug
        /// </summary>
        public static void CallToChildThread(string[] drawingPaths, string newDrawing)
        {
            var missing = false;
            var now = DateTime.Now;
            var cfgfile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "F3DAcadConfig.inf");
            Console.WriteLine("Check if the drawing exists...");

            // 第二步:最长等待50分钟(文件没生成或50分钟未监控到文件,则退出)
            do
            {
                missing = false;
                foreach (var s in drawingPaths)
                {
                    if (!File.Exists(s))
                    {
                        missing = true;
                        break;
                    }
                }
                Application.DoEvents();
                var ts = DateTime.Now.Subtract(now);
                // Every pass rechecks all inputs with no sleep; Minutes > 50 means the exception
                // comes at 51 elapsed minutes, and Hours catches any longer span.
                if (ts.Hours > 0 || ts.Minutes > 50)
                {
                    throw new Exception("The program is abnormal!");
                }
            } while (missing);

            Console.WriteLine("The drawings are normal! Start Coalesce...");

            // 第三步: 重新绘图(追加绘图: 追加的文件不对,则不继续生成)
            Console.WriteLine("==========================Start====================");
            // Cleanup and the message only happen when the merge returned 0; on -1 the inputs stay
            // where they are.
            if (Acad.CoalesceDrawings2(drawingPaths.ToArray(), newDrawing) == 0)
            {
                // DelDrawing is only reached when the config file exists, and a missing
                // DELETE_DRAWING entry makes it throw FormatException, which escapes this thread.
                if (File.Exists(cfgfile) && DelDrawing() == 1)
                {
                    foreach (var drawingPath in drawingPaths)
                    {
                        File.Delete(drawingPath);
                        // Each input's same-named .log file is removed too; File.Delete does
                        // nothing when that file is absent.
                        File.Delete(Path.ChangeExtension(drawingPath, ".log"));
                    }
                }
                else
                {
                    //整理文件夹
                    foreach (var drawingPath in drawingPaths)
                    {
                        if (!File.Exists(Path.Combine(Path.GetDirectoryName(drawingPath), "F3D_Drawings")))
                        {
                            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(drawingPath), "F3D_Drawings"));
                        }
                        // Directory.Move also moves a single file, so each drawing lands in the
                        // F3D_Drawings folder next to it; a file of that name already there makes
                        // it throw.
                        Directory.Move(drawingPath, Path.Combine(Path.GetDirectoryName(drawingPath), "F3D_Drawings", Path.GetFileName(drawingPath)));
                        File.Delete(Path.ChangeExtension(drawingPath, ".log"));
                    }
                }

                Console.WriteLine("The combined drawings are:" + newDrawing);
                MessageBox.Show("The combined drawings are:" + newDrawing);
            }
            Console.WriteLine("==========================End!====================");
        }

        /// <summary>
        /// 展示文件选择框并返回文件
        /// </summary>
        private static string[] GetFiles()
        {
            OpenFileDialog openfile = new OpenFileDialog();
            openfile.Multiselect = true;
            openfile.Filter = "CAD文件|*.dwg";

            if (openfile.ShowDialog() == DialogResult.OK)
            {
                return openfile.FileNames;
            }
            return null;
        }

        /// <summary>
        /// 读取程序的INF文件
        /// </summary>
        private static int ReadConfig(string item)
        {
            // Returns 1 when the INF file is missing; otherwise parses the [MAIN] item with
            // Convert.ToInt32, which accepts surrounding spaces but throws FormatException on an
            // empty value, logged and rethrown.
            try
            {
                string node = "[MAIN]";
                var INFFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "F3DAcadConfig.inf");
                if (!File.Exists(INFFilePath))
                {
                    return 1;
                }
                var acadSetting = new AcadInfFile(INFFilePath);
                string revalue = acadSetting.ReadNodeValue(node, item);
                return Convert.ToInt32(revalue);  //1自动CAD后删除DWG文件,其他值则移入F3D_Drawings文件夹
            }
            catch(System.FormatException e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// 自动CAD是否删除文件,1、删除;其他、移入F3D_Drawings文件夹(无配置文件时不删除)
        /// </summary>
        private static int DelDrawing()
        {
            string item = "DELETE_DRAWING";
            int revalue = ReadConfig(item);
            return revalue;
        }
    }
}
