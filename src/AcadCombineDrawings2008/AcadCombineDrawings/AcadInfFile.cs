/*
 * Reads one value from an INI-style file read as UTF-8. ReadNodeValue scans the lines once: it
 * skips lines until one equals the section header, then examines key=value lines until the next
 * line starting with "[".
 */
using System;
using System.Text;
using System.IO;

namespace AcadCombineDrawings
{
    public class AcadInfFile
    {
        string _infFile;
        public AcadInfFile(string infFile)
        {
            this._infFile = infFile;
        }

        public string ReadNodeValue(string node, string item)
        {
            string val = "";
            // The reader is opened outside the try, so a missing or unreadable file throws to the
            // caller. Errors while reading are swallowed, and whatever value was found so far is
            // returned.
            StreamReader sr = new StreamReader(_infFile, System.Text.Encoding.UTF8);
            try
            {
                string line;
                bool nodeMark = false;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!nodeMark)
                    {
                        // The whole trimmed line is compared, so node must include the brackets,
                        // e.g. "[MAIN]".
                        if (line.Equals(node, StringComparison.OrdinalIgnoreCase))
                            nodeMark = true;
                        continue;
                    }
                    else
                    {
                        //查询到需要的节点
                        if (!line.StartsWith("#") && nodeMark && line.Length > 0)
                        {
                            if (line.StartsWith("["))
                            {
                                //已经查询到默认下一个节点的开头
                                break;
                            }
                            // Lines with no '=' or with more than one are ignored. The value is
                            // returned untrimmed, and if a key repeats in the section the last one
                            // wins.
                            string[] arrLine = line.Split('=');
                            if (arrLine.Length == 2)
                            {
                                if (arrLine[0].Trim().Equals(item, StringComparison.OrdinalIgnoreCase))
                                    val = arrLine[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Data.Clear();
            }
            finally
            {
                sr.Close();
            }
            // The result is "" when the section or key is absent.
            return val;
        }
    }
}
