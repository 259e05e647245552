/*
 * Logging contract with five levels, Debug, Log, Warn, Error and Tedius, each taking the content
 * and a tag.
 */
using System;

namespace brataza.ReportIssue
{
    public interface IAppLogger
    {
        void Debug(String content, String tag);
        void Log(String content, String tag);
        void Warn(String content, String tag);
        void Error(String content, String tag);
        void Tedius(String content, String tag);
    }
}
