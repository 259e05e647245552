/*
 * Keeps a back-navigation history as a stack of earlier targets plus the current one. Go records a
 * target through Add, then asks a navigator to open it. GoBack pops the previous target and
 * replays it through that target's own navigator. Targets count as equal by Uri alone, so adding
 * one whose Uri matches the current target changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brataza.Helper;

namespace brataza
{
    class NavigationTarget
    {
        public INavigator Nav { get; set; }
        public string Uri { get; set; }
        public object Context { get; set; }

        /// <summary>
        /// Adds the hash codes of Uri and Context, with a null member counting as zero.
        /// </summary>
        public override int GetHashCode()
        {
            int ret = 0;
            if (Uri != null)
            {
                ret += Uri.GetHashCode();
            }
            if (Context != null)
            {
                ret += Context.GetHashCode();
            }
            return ret;
        }

        /// <summary>
        /// Two targets are equal when their Uri strings match; Nav and Context are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is NavigationTarget)
            {
                NavigationTarget other = obj as NavigationTarget;
                if (other != null)
                {
                    return Uri == other.Uri;
                }
                else
                {
                    return this == null;
                }
            }
            else
            {
                return false;
            }
        }
    }

    class NavigationManager
    {
        /// <summary>
        /// Holds earlier targets with the most recent on top; the current target is never in it.
        /// </summary>
        private Stack<NavigationTarget> cache = new Stack<NavigationTarget>();
        NavigationTarget current;

        public bool CanGoBack()
        {
            return cache.Any();
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                // The target being left is dropped rather than kept, so history only shrinks when
                // going back.
                current = cache.Pop();
                Logger.Log("NavgiationManager GoBack() "+current.Context.ToString()+" Uri:"+current.Uri, "general");
                current.Nav.Go(current.Uri, current.Context);
            }
        }

        public void Go(NavigationTarget target)
        {
            Logger.Log("NavgiationManager Go()", "general");
            if (target == null)
            {
                return;
            }
            Add(target);
            // Add must run first. If the target's Uri matches the current one, the existing
            // current's navigator opens the new target's Uri and Context.
            current.Nav.Go(target.Uri, target.Context);
        }

        public void Add(NavigationTarget target)
        {
            if (target == null)
            {
                return;
            }

            if (current != null)
            {
                // A repeated Uri pushes nothing, so visiting the same page twice leaves no
                // duplicate history entry.
                if (current.Equals(target))
                {
                    return;
                }
                Logger.Log("NavgiationManager Add(), "+target.Context.ToString()+" Uri:"+target.Uri, "general");
                cache.Push(current);
                current = target;
            }
            else
            {
                // On the first Add there is no previous target to push.
                Logger.Log("NavgiationManager Add(), " + target.Context.ToString() + " Uri:" + target.Uri, "general");
                current = target;
            }
        }
    }
}
