/*
 * Stand-in for the serial number interface of the vendor licence library Ellemex.License: only the
 * members BriveVan calls.
 */
using System;

namespace Ellemex.License
{
    public interface IAbstractSerialNumber : IDisposable
    {
        string GetProductName();
        uint GetProductGroup();
        uint GetProduct();
        string GetFormattedSerialString(SerialFormat_Flag format);
        int GetOEM();
        bool IsPirate();
        bool IsTestVersion();
        bool IsNotForResale();
    }
}
