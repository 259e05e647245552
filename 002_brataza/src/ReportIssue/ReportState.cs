/*
 * Steps of issue reporting: initializing context, checking network, input submit, or error.
 */
namespace brataza.ReportIssue
{
    enum ReportState
    {
        InitializingContext,
        CheckingNetwork,
        InputSubmit,
        Error
    }
}
