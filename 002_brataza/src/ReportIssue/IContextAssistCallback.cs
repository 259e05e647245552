/*
 * Callbacks for going back, signalling the start and end of processing, and opening a Page.
 */
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    public interface IContextAssistCallback
    {
        void GoBack();
        void Processing();
        void Processed();
        void Go(Page page);
    }
}
