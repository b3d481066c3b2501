// F3DAcadLib2014, the plug-in that AcadCombineDrawings loads into AutoCAD with NETLOAD.
// It holds only what the program uses; its F3DCD command runs inside AutoCAD and is not written here.
namespace F3DAcadLib2014.Code.MergeDrawings
{
    /// <summary>
    /// 合并图纸
    /// </summary>
    public class F3DMergeDrawings
    {
        /// <summary>
        /// 要合并的图纸
        /// </summary>
        public static string[] Drawings { get; set; }
    }
}
