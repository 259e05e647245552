/*
 * License lookup contract: list all reported licenses, or get one by product name.
 */
using System.Collections.Generic;

namespace brataza.ReportIssue
{
    public interface IEllemexLicense
    {
        IEnumerable<IEllemexLicenseInfo> GetInformationList();
        IEllemexLicenseInfo GetInformation(string productName);
    }
}
