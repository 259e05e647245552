/*
 * Back navigation contract: a CanBack flag, GoBack, and a BackChanged event.
 */
using System;

namespace brataza
{
    public interface INavigationBack
    {
        bool CanBack { get;}
        void GoBack();
        event EventHandler BackChanged;
    }
}
