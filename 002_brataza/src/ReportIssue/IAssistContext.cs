/*
 * Issue report context: application, version, product, context and attachment paths, four
 * operation levels, and screen and error items. Every member is settable, so one object can be
 * filled in step by step.
 */
using System;

namespace brataza.ReportIssue
{
    public interface IAssistContext
    {
        string Application { get; set; }
        string Version { get; set; }
        string Product { get; set; }
        string ContextPath { get; set; }
        string AttachmentPath { get; set; }
        IContextOperation ContextLevel1 { get; set; }
        IContextOperation ContextLevel2 { get; set; }
        IContextOperation ContextLevel3 { get; set; }
        IContextOperation ContextLevel4 { get; set; }
        IContextItem ContextScreen { get; set; }
        IContextItem ContextError { get; set; }
    }
}
