/*
 * Reads one value from an INI-style UTF-8 text file. ReadNodeValue finds a line equal to the
 * section header, ignoring case and surrounding spaces, then checks item=value lines until the
 * next line starting with '['. Blank lines and lines starting with # are skipped; an absent
 * section or item gives an empty string.
 */
using System;
using System.IO;
using System.Text;

namespace AcadCombineDrawings
{
    public class AcadInfFile
    {
        private string _infFile;

        public AcadInfFile(string infFile)
        {
            _infFile = infFile;
        }
        
        public string ReadNodeValue(string node, string item)
        {
            var ret = "";
            // The reader opens before the try, so a missing file throws to the caller; later read
            // errors are swallowed and whatever was found so far is returned.
            var sr = new StreamReader(_infFile, Encoding.UTF8);
            try
            {
                string content;
                var isachieve = false;
                while ((content = sr.ReadLine()) != null)
                {
                    content = content.Trim();
                    if (!isachieve && content.Equals(node, StringComparison.OrdinalIgnoreCase))
                    {
                        isachieve = true;
                    }
                    else if (content.StartsWith("#") == false && (isachieve && content.Length > 0))
                    {
                        if (content.StartsWith("["))    // 另一个节点的开始，本节点结束
                            break;
                        var arrLine = content.Split('=');
                        // Only lines with exactly one '=' count, so a=b=c is ignored; the value is
                        // not trimmed, and a repeated item keeps its last value.
                        if (arrLine.Length == 2 && arrLine[0].Trim().Equals(item, StringComparison.OrdinalIgnoreCase))
                        {
                            ret = arrLine[1];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.Data.Clear();
            }
            finally
            {
                sr.Close();
            }
            return ret;
        }

    }
}
