/*
 * Merges AutoCAD drawings from the command line. Main takes input paths from the arguments or a
 * file dialog, picks the output name and starts a worker thread. That thread waits until every
 * input exists and calls Acad.CoalesceDrawings2. On success it either deletes the inputs or moves
 * them into an F3D_Drawings subfolder, as DELETE_DRAWING in F3DAcadConfig.inf beside the
 * executable decides.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Interop;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using F3DAcadLib2008.Code.MergeDrawings;

namespace AcadCombineDrawings
{
    enum CadVersion
    {
        Acad2007 = 170,
        Acad2008 = 171,
        Acad2009 = 172,
        Acad2010 = 180,
        Acad2011 = 181,
        Acad2012 = 182
    }

    class AcadCombineDrawings
    {
        [STAThread]
        static void Main(string[] args)
        {
            string newDrawing = "";
            // With two or more arguments the last is the output drawing and the rest are inputs. A
            // single argument counts as an input, and the output name is then chosen below.
            if (args != null && args.Length > 1)
            {
                newDrawing = args.Last();
                String[] files = new String[args.Length - 1];
                Array.Copy(args, files, files.Length);
                args = files;
            }

            string[] paths = args;
            if (paths == null || !paths.Any())
            {
                paths = GetFiles();
                // Cancelling the dialog ends the program without doing anything.
                if (paths == null) return;
            }

            if (string.IsNullOrEmpty(newDrawing))
            {
                newDrawing = Path.Combine(Path.GetDirectoryName(paths.First()), "F3D_Drawings.dwg");
                // Takes the first free name in the first input's folder: F3D_Drawings.dwg, then
                // F3D_Drawings(1).dwg, F3D_Drawings(2).dwg and so on.
                for (int i = 1; File.Exists(newDrawing); ++i)
                {
                    newDrawing = Path.Combine(Path.GetDirectoryName(paths.First()), string.Format("F3D_Drawings({0}).dwg", i));
                }
            }

            // The worker is a foreground thread, so the process stays alive after Main returns
            // until the merge ends.
            Thread t = new Thread(delegate() { CallToChildThread(paths, newDrawing); });

            t.Start();
        }

        /// <summary>
        /// 调用的线程
        /// </summary>
        public static void CallToChildThread(string[] drawingPaths, string newDrawing)
        {
            DateTime curTime = DateTime.Now;
            
            string confFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "F3DAcadConfig.inf");

            Console.WriteLine("Check if the drawing exists...");

            bool missing = false;
            // Polls without sleeping until every input path exists; the first missing file
            // restarts the check.
            do
            {
                missing = false; //只有返回false，退出循环体
                foreach (var path in drawingPaths)
                {
                    //文件不存在时继续等待
                    if (!File.Exists(path))
                    {
                        missing = true;
                        break;
                    }
                }

                //处理系统消息
                Application.DoEvents();
                //判断执行这一步的现在时间减去开始等待的时间是否超过50分钟
                //判断程序是否要终止
                TimeSpan interval = DateTime.Now.Subtract(curTime);
                // Only the Hours and Minutes parts are tested, so waiting throws from 51 minutes
                // on: at 50 min 59 s it still waits.
                if (interval.Hours > 0 || interval.Minutes > 50)
                    throw new Exception("The program is abnormal!");
            }
            while (missing);

            Console.WriteLine("The drawings are normal! Start Coalesce...");

            Console.WriteLine("==========================Start====================");

            // A failed start or an empty list returns -1, which skips the cleanup and the message
            // box.
            int retVal = Acad.CoalesceDrawings2(drawingPaths.ToArray(), newDrawing);
            if (retVal == 0)
            {
                //是否要删除已经合并的图纸
                if (File.Exists(confFile) && DelDrawing() == 1)
                {
                    foreach(var path in drawingPaths)
                    {
                        File.Delete(path);
                        // The .log file beside each drawing is removed too; File.Delete does
                        // nothing when that file is absent.
                        File.Delete(Path.ChangeExtension(path, ".log"));
                    }
                }
                else
                {
                    foreach (var path in drawingPaths)
                    {
                        //移动已经合并的图纸到子目录
                        if (!File.Exists(Path.Combine(Path.GetDirectoryName(path), "F3D_Drawings")))
                        {
                            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(path), "F3D_Drawings"));
                        }
                        // Directory.Move also moves a single file. It throws if a file with that
                        // name is already in F3D_Drawings.
                        Directory.Move(path, Path.Combine(Path.GetDirectoryName(path), "F3D_Drawings", Path.GetFileName(path)));

                        //删除日志文件
                        File.Delete(Path.ChangeExtension(path, ".log"));
                    }
                }

                Console.WriteLine("The combined drawings are:" + newDrawing);

                MessageBox.Show("The combined drawings are:" + newDrawing);
            }

            Console.WriteLine("==========================End!====================");

        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <returns></returns>
        static string[] GetFiles()
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Multiselect = true;
            dlg.Filter = "CAD文件|*.dwg";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                return dlg.FileNames;              
            }

            return null;
        }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <returns></returns>
        static int ReadConfig(string item)
        {
            try
            {
                string node = "[MAIN]";
                // This is the same F3DAcadConfig.inf next to the executable that CallToChildThread
                // checks.
                string confFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "F3DAcadConfig.inf");

                //文件不存在，返回删除
                if (!File.Exists(confFile))
                    return 1;

                AcadInfFile acadInfFile = new AcadInfFile(confFile);
                string val = acadInfFile.ReadNodeValue(node, item);
                // Convert.ToInt32 accepts surrounding whitespace, so "DELETE_DRAWING = 1" gives 1.
                // An empty value, from a missing key or section, throws FormatException, which is
                // printed and rethrown.
                return Convert.ToInt32(val);
            }
            catch (FormatException e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        static int DelDrawing()
        {
            string item = "DELETE_DRAWING";

            // A result of 1 makes the caller delete the merged drawings. Any other number moves
            // them instead.
            int val = ReadConfig(item);
            return val;
        }
    }
}
