/*
 * Completes asynchronous delegate calls started with BeginInvoke, but only when the delegate
 * itself was passed as the async state. Otherwise the action version returns quietly and the
 * function version returns default(T).
 */
using System;

namespace brataza.Helper
{
    public class ThreadHelper
    {
        public static void EndInvokeAction(IAsyncResult result)
        {
            var action = result.AsyncState as Action;
            if (Commons.IsNull(action))
            {
                return;
            }

            action.EndInvoke(result);
        }

        public static T EndInvokeFunc<T>(IAsyncResult result)
        {
            Func<T> func = result.AsyncState as Func<T>;
            if (Commons.IsNull(func))
            {
                return default(T);
            }

            return func.EndInvoke(result);
        }
    }
}
