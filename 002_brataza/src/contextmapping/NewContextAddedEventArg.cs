/*
 * Event data for ContextMappingManager.NewContextAdded, which arrives in three shapes: a lookup
 * result with app name, version, product, path, matched operations, screen, mapped error and the
 * caller's message; a loading notice with only IsLoading set; or a failure notice with only
 * IsLoadingFailed and FailedReason set. Subscribers need to check the two flags first, since in
 * the notice shapes the mapping fields stay null. The properties are plain get/set wrappers with
 * no validation.
 */
using brataza.Helper;
using System;
using System.Collections.Generic;

namespace brataza.contextmapping
{
    class NewContextAddedEventArg : EventArgs
    {
        //Mapping Information
        private string appName;
        private string appVersion;
        private string product;
        private string path;
        /// <summary>
        /// Ordered from the top-level operation to the deepest match, at most three items; empty
        /// rather than null in a lookup result where nothing matched.
        /// </summary>
        private List<ContextOperation> opertations;
        private ContextScreen screen;
        private ContextError error;

        //Error Information
        private string errorMsg;

        //Loading Status
        private bool isLoading;
        /// <summary>
        /// Set only in a failure notice, together with FailedReason.
        /// </summary>
        private bool isLoadingFailed;
        private WebError failedReason;

        public NewContextAddedEventArg()
        {

        }

        public List<ContextOperation> Opertations
        {
            get { return opertations; }
            set { opertations = value; }
        }

        public ContextScreen Screen
        {
            get { return screen; }
            set { screen = value; }
        }

        public ContextError Error
        {
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// The application name followed by the matched operation names and the screen name, joined
        /// with Path.Combine.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// The raw error text given to AddContext, unlike Error, which is the table entry matched
        /// by the code's error segment.
        /// </summary>
        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }

        /// <summary>
        /// Set only in the loading notice sent on the first AddContext when the table is not yet
        /// available.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; }
        }

        public bool IsLoadingFailed
        {
            get { return isLoadingFailed; }
            set { isLoadingFailed = value; }
        }

        public string AppName
        {
            get { return appName; }
            set { appName = value; }
        }

        public string AppVersion
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        public string Product
        {
            get { return product; }
            set { product = value; }
        }

        public WebError FailedReason
        {
            get { return failedReason; }
            set { failedReason = value; }
        }
    }
}
