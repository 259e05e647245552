/*
 * Turns 14-character context codes into operations, a screen and an error found in the mapping
 * table for the current application and language, and reports them through NewContextAdded.
 * CreateContextMappingManager builds the single instance with a resource or network loader;
 * SwitchContext then sets the application, version, language and product, AddContext reports
 * codes, and StopContext clears everything. The table is loaded lazily on the first AddContext
 * after a switch. If the loader returns null, the latest code is held until the loader's
 * ContextMappingUpdated event brings a table for the same app and language, when
 * AddContextSucceeded replays it, or a failure, reported by AddContextFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using brataza.Helper;

namespace brataza.contextmapping
{
    class ContextMappingManager
    {
        private const string tag = "ContextMappingManager";
        /// <summary>
        /// Null until CreateContextMappingManager runs; each call replaces the instance, and
        /// handlers attached to the old one are not carried over.
        /// </summary>
        private static ContextMappingManager instance;
        private ContextApplication _contextApp;
        private string _contextLanguage;
        private string _appName;
        private string _appVersion;
        private string _product;
        /// <summary>
        /// Holds only the latest code reported while the table was loading; earlier ones are
        /// overwritten and never replayed.
        /// </summary>
        private string _lastAddContext;
        private string _lastAddMessage;
        private string _lastAddError;
        private IContextMappingLoader _loader;
        /// <summary>
        /// Set after the first load attempt even when it returned null, so later AddContext calls
        /// do not reload; SwitchContext and StopContext clear it.
        /// </summary>
        private bool hasLoaded;

        public static ContextMappingManager Instance { get { return instance; } }
        public static void CreateContextMappingManager(ContextMappingSource source)
        { 
            instance = new ContextMappingManager(source);
        }

        private ContextMappingManager(ContextMappingSource source)
        {
            // Any source other than Network, including an undefined enum value, loads from
            // embedded resources.
            switch (source)
            {
                case ContextMappingSource.Resource:
                    _loader = new ContextMappingLoaderFromResource();
                    break;
                case ContextMappingSource.Network:
                    _loader = new ContextMappingLoaderFromS3();
                    break;
                default:
                    _loader = new ContextMappingLoaderFromResource();
                    break;
            }

            // Subscribed once for the instance's lifetime; each result is matched to the current
            // context by app name and language.
            _loader.ContextMappingUpdated += _loader_ContextMappingUpdated;
        }

        private void _loader_ContextMappingUpdated(object sender, ContextMappingUpdatedEventArgs e)
        {
            // A result for an app or language that has since been switched away is ignored.
            if (_appName == e.AppName && _contextLanguage == e.Language)
            {
                if (e.IsSucceeded)
                {
                    if (e.ContextApp != null)
                    {
                        _contextApp = e.ContextApp;
                        AddContextSucceeded();
                    }
                }
                else if (_contextApp == null)
                {
                    // A failure is reported only when no table is loaded, so a failed later update
                    // does not replace a table already in use.
                    AddContextFailed(e.Error);
                }
            }
        }

        public bool SwitchContext(string application, string version, string language, string product)
        {
            // Product may be null or empty; application, version and language are required.
            if (string.IsNullOrEmpty(application) || string.IsNullOrEmpty(version) || string.IsNullOrEmpty(language))
            {
                Logger.Warn("Invalid arguments when call ContextMappingManager::SwitchContext", tag);
                return false;
            }

            // 1. Check app name is valide or not
            if (!IsApplicationAndLanguageLegal(application, version, language))
            {
                Logger.Warn(string.Format("aplication or language is not legal({0}({1}), {2})", application, version, language), tag);
                return false;
            }

            // The language is mapped before comparing, so two inputs that map to the same value do
            // not reset the state.
            language = MappingNameHelper.MapLanguage(application, language);
            // With the same application and language nothing changes: the loaded table and any
            // pending code stay, and new version and product values are ignored; switching from
            // version 1 to 2 of one app keeps version 1.
            if (_appName != application || _contextLanguage != language)
            {
                _appVersion = version; 
                _contextLanguage = language;
                _appName = application;
                _product = product;
                _lastAddContext = _lastAddMessage = _lastAddError = null;
                hasLoaded = false;
                _contextApp = null;
            }
            return true;
        }

        public void AddContext(string context, string message, string error)
        {
            // Any code whose length is not exactly 14 is rejected here.
            ContextCode contextCode = ParseContext(context);
            if (contextCode == null)
            {
                Logger.Warn("Context code isn't correct", tag);
                return;
            }

            string appName, product, appVersion, language;
            ContextApplication ca = null;

            appName = _appName;
            language = _contextLanguage;
            appVersion = _appVersion;
            product = _product;

            if (!hasLoaded)
            {
                _contextApp = _loader.Load(appName, language);
                //If the network is slow, send loading event to WebBrower
                if (NewContextAdded != null && _contextApp == null)
                {
                    // IsLoading is sent only on the first call after a switch; later calls while
                    // the load is still pending do not send it again.
                    NewContextAdded(this, new NewContextAddedEventArg() { IsLoading = true });
                }
                hasLoaded = true;
            }

            ca = _contextApp;

            // No table yet: this code is kept so AddContextSucceeded can replay it when the
            // loader's event arrives.
            if (ca == null)
            {
                //Async Loading
                _lastAddContext = context;
                _lastAddMessage = message;
                _lastAddError = error;
                return;
            }

            if (NewContextAdded != null)
            {
                // The path starts with the application name and gets one segment per matched
                // operation and then the screen; app "X" with operations "A" and "B" and screen
                // "S" gives X\A\B\S.
                string contextPath = ca.Name;
                var operations = GetOperations(ca, contextCode, ref contextPath);
                var err = GetError(ca, contextCode);
                //report new context added to browser
                var firstOperation = operations.FirstOrDefault();
                // The screen is looked up only under the first, top-level operation, not the
                // deepest one matched.
                var screen = GetScreen(firstOperation, contextCode);
                if (screen != null && !string.IsNullOrWhiteSpace(screen.Name))
                {
                    contextPath = Path.Combine(contextPath, screen.Name);
                }

                // GetOperations never returns null, so this test always passes and the event is
                // sent even when nothing matched.
                if (operations != null || err != null)
                {
                    NewContextAdded(this, new NewContextAddedEventArg()
                    {
                        AppName = appName,
                        AppVersion = appVersion,
                        Product = product,
                        Path = contextPath,
                        Opertations = operations,
                        Screen = screen,
                        Error = err,
                        ErrorMsg = error
                    });
                }
            }
        }

        public void StopContext()
        {
            // After this, AddContext calls before the next SwitchContext use null names; the
            // loader subscription stays.
            _appVersion = _product = _appName = _contextLanguage = null;
            _contextApp = null;
            _lastAddContext = _lastAddMessage = _lastAddError = null;
            hasLoaded = false;
        }

        public event EventHandler<NewContextAddedEventArg> NewContextAdded;

        /// <summary>
        /// Only the formal application name is checked, which must map to a non-empty name; version
        /// and language are not used.
        /// </summary>
        private bool IsApplicationAndLanguageLegal(string formalAppName, string version, string language)
        {
             return !string.IsNullOrEmpty(MappingNameHelper.MapAppFormalName2Name(formalAppName));
        }

        //Async request complete, error handle
        private void AddContextFailed(WebError error)
        {
            // The pending code is dropped, so it is never replayed even if a later load succeeds.
            _lastAddContext = _lastAddMessage = _lastAddError = null;
            if (NewContextAdded != null)
            {
                if (error == null)
                {
                    // A null error becomes code -1, so subscribers always receive a FailedReason.
                    error = new WebError { ErrorCode = -1 };
                }
                error.Uri = string.Format("Online mapping table of {0}", _appName);
                NewContextAdded(this, new NewContextAddedEventArg()
                {
                    IsLoadingFailed = true,
                    FailedReason = error
                });
            }
        }

        //Async request complete, add the cached context
        private void AddContextSucceeded()
        {
            // Nothing was waiting, so the new table is kept without sending an event.
            if (_lastAddContext == null) return;

            string context = _lastAddContext, message = _lastAddMessage, error = _lastAddError;
            // Cleared before parsing, so a bad code is not tried again.
            _lastAddContext = _lastAddMessage = _lastAddError = null;

            ContextCode contextCode = ParseContext(context);
            if (contextCode == null)
            {
                Logger.Warn("Context code isn't correct", tag);
                return;
            }

            ContextApplication ca = null;

            ca = _contextApp;
            var appVersion = _appVersion;
            var product = _product;
            var appName = _appName;

            // On the event path _contextApp was set just before this call, so this return does not
            // trigger there.
            if (ca == null) return;

            if (NewContextAdded != null)
            {
                string contextPath = ca.Name;
                var operations = GetOperations(ca, contextCode, ref contextPath);
                var err = GetError(ca, contextCode);
                //report new context added to browser
                var firstOperation = operations.FirstOrDefault();
                var screen = GetScreen(firstOperation, contextCode);
                if (screen != null && !string.IsNullOrWhiteSpace(screen.Name))
                {
                    contextPath = Path.Combine(contextPath, screen.Name);
                }

                if (operations != null || err != null)
                {
                    NewContextAdded(this, new NewContextAddedEventArg()
                    {
                        AppName = appName,
                        AppVersion = appVersion,
                        Product = product,
                        Path = contextPath,
                        Opertations = operations,
                        Screen = screen,
                        Error = err,
                        ErrorMsg = error
                    });
                }
            }
        }

        /// <summary>
        /// Reads fixed positions of a 14-character code: L1, L2, L3 and L4 are two characters each
        /// from offset 0, CS is two at offset 8 and CE four at offset 10; "01020300050012" gives L1
        /// "01", L2 "02", L3 "03", L4 "00", CS "05", CE "0012".
        /// </summary>
        private class ContextCode
        {
            private string _context;

            public ContextCode(string context)
            {
                _context = context;
            }

            public string L1
            {
                get
                {
                    return _context.Substring(0, 2);
                }
            }

            public string L2
            {
                get
                {
                    return _context.Substring(2, 2);
                }
            }

            public string L3
            {
                get
                {
                    return _context.Substring(4, 2);
                }
            }

            public string L4
            {
                get
                {
                    return _context.Substring(6, 2);
                }
            }

            public string CS
            {
                get
                {
                    return _context.Substring(8, 2);
                }
            }

            public string CE
            {
                get
                {
                    return _context.Substring(10, 4);
                }
            }
        }

        private ContextCode ParseContext(string context)
        {
            // Only the length is checked; the characters are not, so any 14-character string
            // passes.
            if (context.Length != 14)
            {
                return null;
            }
            return new ContextCode(context);
        }

        private List<ContextOperation> GetOperations(ContextApplication ca, ContextCode cc, ref string contextPath)
        {
            List<ContextOperation> operations = new List<ContextOperation>();
            // "00" at a level stops the search there, and a deeper level is searched only if the
            // level above matched; L1 "01" with L2 "00" yields just the first operation.
            if (cc.L1 == Constants.InvalidContextCode || ca.ContextOperations == null || ca.ContextOperations.Operations == null)
            {
                return operations;
            }
            
            // Matching against Value ignores case, and the first match wins when values repeat.
            ContextOperation operation = ca.ContextOperations.Operations.FirstOrDefault(o => o.Value.Equals(cc.L1, StringComparison.OrdinalIgnoreCase));
            if (operation != null)
            {
                operations.Add(operation);
                contextPath = Path.Combine(contextPath, operation.Name);

                if (cc.L2 != Constants.InvalidContextCode && operation.Operations != null)
                {
                    
                    operation = operation.Operations.FirstOrDefault(o => o.Value.Equals(cc.L2, StringComparison.OrdinalIgnoreCase));
                    if (operation != null)
                    {
                        operations.Add(operation);
                        contextPath = Path.Combine(contextPath, operation.Name);

                        if (cc.L3 != Constants.InvalidContextCode && operation.Operations != null)
                        {
                            operation = operation.Operations.FirstOrDefault(o => o.Value.Equals(cc.L3, StringComparison.OrdinalIgnoreCase));
                            if (operation != null)
                            {
                                operations.Add(operation);
                                contextPath = Path.Combine(contextPath, operation.Name);
                            }
                        }
                    }
                }
            }

            return operations;
        }

        private ContextScreen GetScreen(ContextOperation co, ContextCode cc)
        {
            // CS "00", no operation, or no screen list gives no screen.
            if (co == null || cc.CS == Constants.InvalidContextCode || co.Screens == null || co.Screens.AllScreens == null)
            {
                return null;
            }
            return co.Screens.AllScreens.FirstOrDefault(s => s.Value.Equals(cc.CS, StringComparison.OrdinalIgnoreCase));
        }

        private ContextError GetError(ContextApplication ca, ContextCode cc)
        {
            if (cc.CE == Constants.InvalidContextCodeLong || ca.ContextErrors == null || ca.ContextErrors.Errors == null)
            {
                return null;
            }
            // Leading zeros are ignored on both sides, so CE "0012" matches a table value of "12"
            // or "012".
            return ca.ContextErrors.Errors.FirstOrDefault(e => e.Value.TrimStart('0').Equals(cc.CE.TrimStart('0'), StringComparison.OrdinalIgnoreCase));
        }
    }
}
