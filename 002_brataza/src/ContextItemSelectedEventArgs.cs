/*
 * Carries the ContextItem the user picked from the items page.
 */
using System;

namespace brataza
{
    public class ContextItemSelectedEventArgs : EventArgs
    {
        public ContextItem SelectItem
        {
            get;
            set;
        }
    }
}
