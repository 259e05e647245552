/*
 * Event data for loading mapping tables: the base class names the application and language, and
 * the derived class adds the loaded table, a success flag and an error. ContextMappingManager uses
 * AppName and Language to ignore results for a context it has left, and applies nothing when
 * IsSucceeded comes with a null ContextApp.
 */
using brataza.Helper;
using System;

namespace brataza.contextmapping
{
    class ContextMappingUpdatingEventArgs: EventArgs
    {
        private string appName;
        private string language;
        public string AppName
        {
            get { return appName; }
            set { appName = value; }
        }
        public string Language
        {
            get { return language; }
            set { language = value; }
        }
    }

    class ContextMappingUpdatedEventArgs : ContextMappingUpdatingEventArgs
    {
        private ContextApplication contextApp;
        public ContextApplication ContextApp
        {
            get { return contextApp; }
            set { contextApp = value; }
        }

        /// <summary>
        /// When this is false, ContextMappingManager reports Error only if no table is loaded yet.
        /// </summary>
        public bool IsSucceeded { get; set; }

        public WebError Error { get; set; }
    }
}
