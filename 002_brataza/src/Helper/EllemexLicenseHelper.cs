/*
 * Reads installed product licenses from the license setup and reports them through
 * IEllemexLicense. Both methods open a CLicenseSetup, fetch serial numbers by index until one
 * comes back null, skip those IsLicenseOk rejects, and copy each accepted serial's product data
 * into an EllemexLicenseInfo before disposing the serial. GetInformation returns the first
 * accepted entry whose name matches, while GetInformationList collects every accepted entry. The
 * single instance lives in a static field and is reached through Instance.
 */
using System;
using System.Collections.Generic;

namespace brataza.Helper
{
    class EllemexLicenseHelper : brataza.ReportIssue.IEllemexLicense
    {
        private const string tag = "EllemexLicenseHelper";


        /// <summary>
        /// Private, so the static field at the end of the class holds the only instance.
        /// </summary>
        private EllemexLicenseHelper()
        {
        }

        internal static EllemexLicenseHelper Instance
        {
            get
            {
                return instance;
            }
        }

        #region Interface Implementation

        /// <summary>
        /// Returns null when no accepted serial matches, including when the setup yields none at
        /// all.
        /// </summary>
        public brataza.ReportIssue.IEllemexLicenseInfo GetInformation(string productName)
        {
            EllemexLicenseInfo info = null;

            using (Ellemex.License.CLicenseSetup CS = new Ellemex.License.CLicenseSetup(true))
            {
                // At most 10000 indices are tried; a null serial ends the scan earlier.
                for (uint i = 0; i < 10000; ++i)
                {
                    var serialNo = CS.GetAbstractSerialNumber(i);
                    if (serialNo == null) break;
                    if (IsLicenseOk(serialNo))
                    {
                        // This name is both stored as ProductName and used for the match below.
                        var productGroupName = serialNo.GetProductName();
                        var productGroupId = serialNo.GetProductGroup();

                        // The name comes first and the id goes in parentheses, so group 7 named
                        // "Suite" logs "Installed product Suite(7)".
                        Logger.Debug(String.Format("Installed product {1}({0})", productGroupId, productGroupName), EllemexLicenseHelper.tag);

                        var current = new EllemexLicenseInfo();
                        current.ProductId = (int)serialNo.GetProduct();
                        current.ProductGroupId = (int)productGroupId;
                        current.ProductName = productGroupName;
                        current.SerialNo = serialNo.GetFormattedSerialString(Ellemex.License.SerialFormat_Flag.User);
                        current.OEM = serialNo.GetOEM();
                        current.IsPirate = serialNo.IsPirate();

                        // Disposed only after every field has been copied into current.
                        serialNo.Dispose();

                        // A null productName takes the first accepted serial; otherwise the match
                        // ignores case, so "suite" matches "Suite".
                        if (productName == null || productName.Equals(productGroupName, StringComparison.OrdinalIgnoreCase))
                        {
                            info = current;
                            break;
                        }
                    }
                }
            }

            return info;
        }

        public IEnumerable<brataza.ReportIssue.IEllemexLicenseInfo> GetInformationList()
        {
            var infoList = new List<EllemexLicenseInfo>();

            using (Ellemex.License.CLicenseSetup CS = new Ellemex.License.CLicenseSetup(true))
            {
                // No upper bound here: the loop ends only when GetAbstractSerialNumber returns
                // null.
                for (uint i = 0; ; ++i)
                {
                    var serialNo = CS.GetAbstractSerialNumber(i);
                    if (serialNo == null) break;
                    if (IsLicenseOk(serialNo))
                    {
                        var productGroupName = serialNo.GetProductName();
                        var productGroupId = serialNo.GetProductGroup();

                        Logger.Debug(String.Format("Installed product {1}({0})", productGroupId, productGroupName), EllemexLicenseHelper.tag);

                        var info = new EllemexLicenseInfo();
                        info.ProductId = (int)serialNo.GetProduct();
                        info.ProductGroupId = (int)productGroupId;
                        info.ProductName = productGroupName;
                        info.SerialNo = serialNo.GetFormattedSerialString(Ellemex.License.SerialFormat_Flag.User);
                        info.OEM = serialNo.GetOEM();
                        info.IsPirate = serialNo.IsPirate();

                        infoList.Add(info);

                        serialNo.Dispose();
                    }
                }
            }

            // An empty list, not null, when nothing is accepted.
            return infoList;
        }
        #endregion

        #region Private
        /// <summary>
        /// A test version is accepted even if it is marked not-for-resale or pirate; any other
        /// serial must be neither. So IsPirate in a returned info can be true only for a test
        /// version.
        /// </summary>
        private bool IsLicenseOk(Ellemex.License.IAbstractSerialNumber serialNo)
        {
            if (serialNo.IsTestVersion())
                return true;

            return !serialNo.IsNotForResale() && !serialNo.IsPirate();
        }
        #endregion
        #region Private Fields
        /// <summary>
        /// Created when the class is initialized, before Instance first returns it.
        /// </summary>
        private static EllemexLicenseHelper instance = new EllemexLicenseHelper();
        #endregion
    }
}
