/*
 * Where context mapping data is loaded from: resources or the network.
 */
namespace brataza.contextmapping
{
    enum ContextMappingSource
    {
        Resource,
        Network
    }
}
