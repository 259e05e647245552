/*
 * Loads a context application by name and language and exposes a ContextMappingUpdated event.
 */
using System;

namespace brataza.contextmapping {
    interface IContextMappingLoader {
        ContextApplication Load(string appName, string language);

        event EventHandler<ContextMappingUpdatedEventArgs> ContextMappingUpdated;
    }
}
