/*
 * Stand-in for the vendor licence library Ellemex.License (not served by any registry): only the
 * members BriveVan calls. It holds no serial numbers and makes none, so no licence is ever found.
 */
using System;

namespace Ellemex.License
{
    public class CLicenseSetup : IDisposable
    {
        public CLicenseSetup(bool readOnly)
        {
        }

        /// <summary>
        /// Returns the installed serial number at the given index, null past the last one; this
        /// stand-in knows of none.
        /// </summary>
        public IAbstractSerialNumber GetAbstractSerialNumber(uint index)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
