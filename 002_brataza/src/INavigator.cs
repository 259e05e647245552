/*
 * Internal contract for navigating to a URI with a context object.
 */
namespace brataza
{
    interface INavigator
    {
        void Go(string uri, object context);
    }
}
