// Stand-in for AutoCAD's COM automation (Autodesk.AutoCAD.Interop), not AutoCAD itself.
// It holds only the members that AcadCombineDrawings calls: a document keeps the commands
// it is sent, and SaveAs writes them as plain text. No command is run and no DWG is made.
using System.Collections.Generic;
using System.IO;

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>
    /// AutoCAD application
    /// </summary>
    public class AcadApplication
    {
        public bool Visible { get; set; }

        public AcadDocuments Documents { get; } = new AcadDocuments();
    }

    /// <summary>
    /// The drawings open in AutoCAD
    /// </summary>
    public class AcadDocuments
    {
        /// <summary>
        /// Starts a new drawing from a template
        /// </summary>
        public AcadDocument Add(string template)
        {
            return new AcadDocument(template);
        }
    }

    /// <summary>
    /// A drawing: its template's name, then the commands sent to it
    /// </summary>
    public class AcadDocument
    {
        private readonly List<string> _lines = new List<string>();

        public AcadDocument(string template)
        {
            _lines.Add(template);
        }

        public void SendCommand(string command)
        {
            _lines.Add(command);
        }

        /// <summary>
        /// Writes the template's name and the commands, in the order sent, to the file
        /// </summary>
        public void SaveAs(string fileName)
        {
            // This stub writes the recorded lines as text, unlike AutoCAD, which saves a drawing
            // file.
            File.WriteAllLines(fileName.TrimEnd('\n'), _lines);
        }
    }
}
