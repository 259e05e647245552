/*
 * Sends one analytics event with product type, category, action, label, value and error code.
 */
namespace brataza.ReportIssue
{
    public interface IGATracer
    {
        void SendEventAsync(string productType, string category, string action, string label, int value, int errCode);
    }
}
