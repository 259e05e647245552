/*
 * Name and value pair, both settable, used for the context screen and error items.
 */
namespace brataza.ReportIssue
{
    public interface IContextItem
    {
        string Name { get; set; }
        string Value { get; set; }
    }
}
