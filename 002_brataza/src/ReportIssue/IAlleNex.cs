/*
 * Update contract per app id: blocking and task-based checks, and starting an update.
 */
using System.Threading.Tasks;

namespace brataza.ReportIssue
{
    public interface IAlleNex
    {
        bool CheckAppUpdate(string appId);
        void StartUpdate(string appId);

        Task<bool> CheckAppUpdateAsync(string appId);
    }
}
