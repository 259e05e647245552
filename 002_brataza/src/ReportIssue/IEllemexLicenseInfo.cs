/*
 * License details for one product: serial number, name, pirate flag, OEM, group id and product id.
 */
namespace brataza.ReportIssue
{
    public interface IEllemexLicenseInfo
    {
        string SerialNo { get; set; }
        string ProductName { get; set; }
        bool IsPirate { get; set; }
        int OEM { get; set; }
        int ProductGroupId { get; set; }
        int ProductId { get; set; }
    }
}
