/*
 * Event arguments carrying one flag that tells handlers whether an update exists.
 */
using System;

namespace brataza
{
    class HasUpdateEventArgs:EventArgs
    {
        public bool HasUpdate { get; set; }
    }
}
