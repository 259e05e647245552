/*
 * Contract for an object that browses to a given URI string.
 */
namespace brataza
{
    public interface IBrowseUri
    {
        void Browse(string uri);
    }
}
