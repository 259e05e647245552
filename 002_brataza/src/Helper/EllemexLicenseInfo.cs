/*
 * Holds licence details of a suite product as plain read-write properties for the issue-report
 * code, which reads them through the IEllemexLicenseInfo interface.
 */
namespace brataza.Helper
{
    /// <summary>
    /// Every property is a bare backing field with no checks, so it holds whatever the creator
    /// assigns. Numbers stay 0 and strings stay null until set.
    /// </summary>
    class EllemexLicenseInfo : ReportIssue.IEllemexLicenseInfo
    {
        #region IEllemexLicenseInfo Members
        private string serialNo;
        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }
        private string productName;
        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }
        private bool isPirate;
        public bool IsPirate
        {
            get { return isPirate; }
            set { isPirate = value; }
        }
        private int oEM;
        public int OEM
        {
            get { return oEM; }
            set { oEM = value; }
        }
        private int productGroupId;
        public int ProductGroupId
        {
            get { return productGroupId; }
            set { productGroupId = value; }
        }
        private int productId;
        public int ProductId
        {
            get { return productId; }
            set { productId = value; }
        }

        #endregion
    }
}
