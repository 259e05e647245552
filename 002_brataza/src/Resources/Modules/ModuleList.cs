/*
 * The plug-in modules ModuleLoader accepts, one row each: the assembly name and the file version
 * its DLL must carry. ReportIssue is the module built by 002_brataza/ReportIssue (its FileVersion).
 */
namespace brataza.Resources.Modules
{
    static class ModuleList
    {
        public static readonly string[,] Modules = new string[,]
        {
            { "ReportIssue", "1.0.0.0" }
        };
    }
}
