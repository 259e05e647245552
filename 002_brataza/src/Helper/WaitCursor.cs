using System;
using System.Windows;
using System.Windows.Input;

namespace brataza.Helper
{
    /// <summary>
    /// Used to set default cursor for whole application
    /// 
    /// Using statement is recommended to ensure the cursor can be properly recovered.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}
