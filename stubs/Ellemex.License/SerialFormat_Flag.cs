/*
 * Stand-in for the serial format flags of the vendor licence library Ellemex.License: only the
 * member BriveVan uses.
 */
namespace Ellemex.License
{
    public enum SerialFormat_Flag
    {
        User
    }
}
