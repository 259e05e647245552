/*
 * Context item with an added Level string, used for the four operation levels.
 */
namespace brataza.ReportIssue
{
    public interface IContextOperation : IContextItem
    {
        string Level { get; set; }
    }
}
