/*
 * Downloads, verifies and loads the report-issue module assembly once per process, then builds its
 * pages on demand. The static constructor starts Init. Every page factory awaits the
 * online-configuration task and then that shared module task. A failure in either step yields an
 * error page tagged with the step that failed. On success, work goes through
 * ReportIssueManagerWrapper held in Manager. The live-guide and non-live-guide report pages are
 * replaced by an update page when an upgrade is pending. The wrapper binds the module's methods by
 * name when it is built, and it turns any failed call into a logged default result.
 */
using brataza.Helper;
using brataza.EllemexConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    /// <summary>
    /// ReportIssueManager的DLL加载与管理
    /// </summary>
    internal sealed class ReportIssueHelper
    {
        #region fields
        /// <summary>
        /// Logger category for this class's messages.
        /// </summary>
        const string tag = "ReportIssueHelper";

        /// <summary>
        /// One shared task, created by the static constructor. All factories await this same
        /// instance, so download and load run once, and a completed failure is handed to every
        /// later caller instead of being retried.
        /// </summary>
        static System.Threading.Tasks.Task<WebOpeationResult> loadModuleTask;

        /// <summary>
        /// Subfolder of local storage where HttpFileDownloader caches the module. The copy that
        /// gets verified sits directly in the local storage root.
        /// </summary>
        const string moduleCacheFolder = "Modules";
        const string reportIssueModName = "ReportIssue.dll";
        /// <summary>
        /// Full display name of the module. VerifyReportIssueModule takes the expected public key
        /// token from it, and LoadReportIssueModule loads by it, so both steps fail unless the
        /// module's name, version and token match it.
        /// </summary>
        const string reportIssueModFullName = "ReportIssue, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f28d7d2addd9f689";
        /// <summary>
        /// Fallback used only when the configuration gives no module download URI, or a blank one.
        /// </summary>
        const string defaultReportIssueModUri = "http://localhost:3000/htmls/ReportIssue.dll";
        #endregion

        /// <summary>
        /// 加载模块管理程序
        /// </summary>
        public static async System.Threading.Tasks.Task<System.Windows.Controls.Page> CreateFeedbackPage(AssistContext currentConext, IContextAssistCallback callback)
        {
            // Stays null only when the module loaded but Manager is unset; every failure instead
            // produces an error page.
            Page retPage = null;

            // Init also waits on configuration, but checking it here first gives a configuration
            // failure the "configfile" tag instead of reporting it as a module failure.
            WebOpeationResult oconfigResult = await OnlineConfigurationManager.Instance.CompleteWaiter;
            if (!oconfigResult.IsSucceeded)
            {
                // The task has already completed at this point, so reading Result does not block.
                WebError err = OnlineConfigurationManager.Instance.CompleteWaiter.Result.Error;
                err.Uri = "configfile";
                retPage = new NoInternetWindowsSystemErrorPage(err);
                Logger.Error("Failed to load online configuration", tag);
            }
            else
            {
                WebOpeationResult loadResult = await loadModuleTask;
                if (!loadResult.IsSucceeded)
                {
                    // A failed load can carry no error, for example when LoadReportIssueModule
                    // returns false without throwing; an application-type error stands in so the
                    // error page always gets an object.
                    WebError err = loadResult.Error ?? new WebError() { ErrorType = ErrorType.Application };
                    err.Uri = "reportissuemodule";
                    retPage = new NoInternetWindowsSystemErrorPage(err);
                    Logger.Error("Failed to load online configuration", tag);
                }
                else
                {
                    if (Manager != null)
                    {
                        retPage = Manager.SendFeedback(currentConext, callback);
                    }
                }
            }
            return retPage;
        }

        /// <summary>
        /// Passes a host's context and callback to a page the module already created. Does nothing
        /// when Manager is unset.
        /// </summary>
        public static void FeedbackInit4Loaded(Page page, AssistContext currentConext, IContextAssistCallback callback)
        {
            if (Manager != null)
            {
                Manager.FeedbackInit4Loaded(page, currentConext, callback);
            }
        }

        /// <summary>
        /// 加载有Context时的ReportIssue页面
        /// </summary>
        /// <param name="currentConext"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<System.Windows.Controls.Page> CreateReportIssuePageOnLiveGuide(AssistContext currentConext, IContextAssistCallback callback)
        {
            // This page needs a context to look up the app id, so a null context is rejected.
            Page retPage = null;

            if (currentConext == null)
            {
                Logger.Error("currentContext is null", tag);
                // Because the method is async, this exception is stored in the returned task and
                // raised at the caller's await, not at the call itself.
                throw new ArgumentException("currentConext");
            }

            WebOpeationResult oconfigResult = await OnlineConfigurationManager.Instance.CompleteWaiter;
            if (!oconfigResult.IsSucceeded)
            {
                WebError err = OnlineConfigurationManager.Instance.CompleteWaiter.Result.Error;
                err.Uri = "configfile";
                retPage = new NoInternetWindowsSystemErrorPage(err);
                Logger.Error("Failed to load online configuration", tag);
            }
            else
            {
                WebOpeationResult loadResult = await loadModuleTask;
                if (!loadResult.IsSucceeded)
                {
                    WebError err = loadResult.Error ?? new WebError() { ErrorType = ErrorType.Application };
                    err.Uri = "reportissuemodule";
                    retPage = new NoInternetWindowsSystemErrorPage(err);
                    Logger.Error("Failed to load online configuration", tag);
                }
                else
                {
                    // The app id is resolved from the context's application and product names and
                    // may be null; an update page is shown instead of the report form whenever
                    // HasUpdate reports one.
                    if (!HasUpdate(GetAppId(currentConext.Application, currentConext.Product)))
                    {
                        if (Manager != null)
                        {
                            retPage = Manager.ReportIssue4LiveGuide(currentConext, callback);
                        }
                    }
                    else
                    {
                        retPage = new UpdatePage(callback);
                    }
                }
            }

            return retPage;
        }

        /// <summary>
        /// 加载没有Context时的ReportIssue页面
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<System.Windows.Controls.Page> CreateReportIssuePageOnNonLiveGuide(IContextAssistCallback callback)
        {
            Page retPage = null;

            WebOpeationResult oconfigResult = await OnlineConfigurationManager.Instance.CompleteWaiter;
            if (!oconfigResult.IsSucceeded)
            {
                WebError err = OnlineConfigurationManager.Instance.CompleteWaiter.Result.Error;
                err.Uri = "configfile";
                retPage = new NoInternetWindowsSystemErrorPage(err);
                Logger.Error("Failed to load online configuration", tag);
            }
            else
            {

                WebOpeationResult loadResult = await loadModuleTask;
                if (!loadResult.IsSucceeded)
                {
                    WebError err = loadResult.Error ?? new WebError() { ErrorType = ErrorType.Application };
                    err.Uri = "reportissuemodule";
                    retPage = new NoInternetWindowsSystemErrorPage(err);
                    Logger.Error("Failed to load online configuration", tag);
                }
                else
                {
                    // There is no app context here, so only the self-upgrade check and the null-id
                    // app check decide.
                    if (!HasUpdate(null))
                    {
                        // This stays null when the configuration has no product groups. Select is
                        // lazy, so the ids are produced only when the module enumerates them.
                        var groupIds = OnlineConfigurationManager.Instance.SupportedProductGroups?.Select(item => item.Id);
                        var applications = CreateSupportedProductApplicationList();

                        if (Manager != null)
                        {
                            retPage = Manager.ReportIssue4NonLiveGuide(callback, groupIds, applications);
                        }
                    }
                    else
                    {
                        retPage = new UpdatePage(callback);
                    }
                }
            }

            return retPage;
        }

        /// <summary>
        /// Needs neither configuration nor the module, so it can run before or without loading.
        /// </summary>
        public static Page CreateUpdatePage(IContextAssistCallback callback)
        {
            return new UpdatePage(callback);
        }

        #region properties
        /// <summary>
        /// Set only by InitReportIssueModule; null until the module has been created successfully.
        /// </summary>
        public static ReportIssueManagerWrapper Manager
        {
            get;
            private set;
        }
        #endregion


        /// <summary>
        /// Runs the first time any member of this class is used, so the download starts then and
        /// not at application start-up.
        /// </summary>
        static ReportIssueHelper()
        {
            loadModuleTask = Init();
        }
        #region methods
        /// <summary>
        /// Builds one entry per supported product, keyed by FromObject() with a null application
        /// list; the list is empty when there are no products.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, IEnumerable<string>>> CreateSupportedProductApplicationList()
        {
            List<KeyValuePair<string, IEnumerable<string>>> ret = new List<KeyValuePair<string, IEnumerable<string>>>();

            SupportedProduct[] products = OnlineConfigurationManager.Instance.SupportedProducts;
            if (products != null && products.Any())
            {
                foreach (SupportedProduct p in products)
                {
                    ret.Add(new KeyValuePair<string, IEnumerable<string>>(p.FromObject(), null));
                }
            }

            return ret;
        }

        /// <summary>
        /// Short-circuits: when SelfUpgrader reports an upgrade, the per-app check is not called.
        /// </summary>
        static bool HasUpdate(string appId)
        {
            return SelfUpgrader.HasUpgrade || AlleNex.Instance.CheckAppUpdate(appId);
        }

        /// <summary>
        /// Steps in order: await configuration and return its failed result unchanged; in debug
        /// mode load a local build; otherwise download into the cache folder, refresh the root
        /// copy, verify its signature and load it. Any exception in the copy, verify or load step
        /// marks the result failed and deletes the cached download.
        /// </summary>
        private static async System.Threading.Tasks.Task<WebOpeationResult> Init()
        {
            WebOpeationResult result = new WebOpeationResult();

            WebOpeationResult configResult = await OnlineConfigurationManager.Instance.CompleteWaiter;
            if (!configResult.IsSucceeded)
            {
                return configResult;
            }

            if (App.IsDebugMode())
            {
                // debug mode, never save report issue module to cache folder
                result.IsSucceeded = LoadReportIssueFast();
                return result;
            }
            // The ?. operator yields null when the configuration has no module entry, and that
            // falls back to the default URI.
            string moduleUri = OnlineConfigurationManager.Instance.ReportIssueModule?.DownloadUri;
            if (string.IsNullOrWhiteSpace(moduleUri))
            {
                moduleUri = defaultReportIssueModUri;
            }
            string moduleCacheFolder = System.IO.Path.Combine(LocalStorageManager.Instance.LocalStoragePath, ReportIssueHelper.moduleCacheFolder);
            HttpFileDownloader download = new HttpFileDownloader(moduleCacheFolder);
            HttpDownloadResult downResult = await download.DownloadFile(moduleUri, reportIssueModName, false);
            if (downResult.IsSucceeded)
            {
                string cachedFile = download.GetFilePathFromCache(moduleUri, reportIssueModName);
                string target = System.IO.Path.Combine(LocalStorageManager.Instance.LocalStoragePath, reportIssueModName);

                try
                {
                    // An OK status is treated as a fresh download, so the root copy is always
                    // replaced. The delete comes first because File.Copy without overwrite throws
                    // when the target exists.
                    if (downResult.Status == System.Net.HttpStatusCode.OK)
                    {
                        if (System.IO.File.Exists(target))
                        {
                            System.IO.File.Delete(target);
                        }
                        System.IO.File.Copy(cachedFile, target);
                    }
                    else
                    {
                        // Any other successful status keeps the cached file as the source. The
                        // existing root copy survives only when both length and last-write time
                        // match; for example, a copy with the same length but a different
                        // timestamp is deleted and recopied.
                        if (System.IO.File.Exists(target))
                        {
                            System.IO.FileInfo fiTarget = new System.IO.FileInfo(target);
                            System.IO.FileInfo fiCached = new System.IO.FileInfo(cachedFile);
                            if (fiTarget.Length != fiCached.Length || fiTarget.LastWriteTime != fiCached.LastWriteTime)
                            {
                                System.IO.File.Delete(target);
                            }
                        }

                        if (!System.IO.File.Exists(target))
                        {
                            System.IO.File.Copy(cachedFile, target);
                        }
                    }

                    // Verification runs before loading. A SecurityException from it skips the load
                    // and goes to the catch below.
                    VerifyReportIssueModule(target);
                    result.IsSucceeded = LoadReportIssueModule();
                }
                catch (Exception ex)
                {
                    result.IsSucceeded = false;
                    // The error records the module file name together with the exception's HResult
                    // and message, so the error page can show them.
                    result.Error = new WebError() { Uri = reportIssueModName, ErrorType = ErrorType.NoError, ErrorCode = ex.HResult, Description = ex.Message };
                    Logger.Error("Can not load report issue module.\n" + ex.ToString(), tag);

                    // maybe the module in cache folder is invalid, so delete it
                    Logger.Warn("Try to delete report issue module in cache", tag);
                    download.DeleteFile(moduleUri, reportIssueModName);
                }
            }
            else
            {
                // The downloader's error may be null; the page factories then substitute an
                // application-type error.
                Logger.Error("Can not download report issue module. " + "ErrorCode=" + downResult.Status, tag);

                if (downResult.Error != null)
                {
                    Logger.Error(downResult.Error.Description, "general");
                }

                result.IsSucceeded = false;
                result.Error = downResult.Error;
            }

            return result;
        }

        /// <summary>
        /// The strong-name check from the .NET Framework runtime. Passing true for
        /// fForceVerification checks the file even if skip-verification is registered for it, and
        /// pfWasVerified reports whether a check actually happened.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mscoree.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, ref bool pfWasVerified);

        /// <summary>
        /// Throws SecurityException unless all of these hold: the file carries a public key token,
        /// that token matches the one in the full display name, the runtime's strong-name check
        /// passes, and it reports that it really verified.
        /// </summary>
        private static void VerifyReportIssueModule(string path)
        {
            byte[] expectedToken = new System.Reflection.AssemblyName(reportIssueModFullName).GetPublicKeyToken();
            // GetAssemblyName reads the file's metadata without loading it for execution.
            byte[] actualToken = System.Reflection.AssemblyName.GetAssemblyName(path).GetPublicKeyToken();
            bool verified = false;
            if (actualToken == null || !expectedToken.SequenceEqual(actualToken)
                || !StrongNameSignatureVerificationEx(path, true, ref verified) || !verified)
            {
                throw new System.Security.SecurityException("Report issue module signature is invalid: " + path);
            }
        }

        /// <summary>
        /// Assembly.Load resolves by full display name, so the runtime's probing decides which file
        /// is bound. If nothing resolves it throws, and Init's catch handles that.
        /// </summary>
        private static bool LoadReportIssueModule()
        {
            bool succeeded = false;
            System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(reportIssueModFullName);
            if (assembly != null)
            {
                succeeded = InitReportIssueModule(assembly);
            }
            else
            {
                Logger.Error("Can not load report issue module", tag);
            }
            return succeeded;
        }

        /// <summary>
        /// CreateInstance looks the type up by full name and returns null if the type is missing.
        /// The wrapper constructor then throws, and this method logs and returns false without
        /// setting Manager.
        /// </summary>
        private static bool InitReportIssueModule(System.Reflection.Assembly assembly)
        {
            bool ret = false;
            try
            {
                Manager = new ReportIssueManagerWrapper(assembly.CreateInstance("brataza.ReportIssue.ReportIssueManager"));
                Manager.SetProperties2(LocalStorageManager.Instance.LocalPropertyStorage, AppLoggerWrapper.Instance, App.GetSystemCultureInfo(), GAWrapper.Instance, EllemexLicenseHelper.Instance, AlleNex.Instance);
                // The wrapper logs and swallows failures inside the module's own methods, so ret
                // becomes true even if these setup calls failed there.
                Manager.SetSingleInstance();
                ret = true;
            }
            catch (System.Exception ex)
            {
                Logger.Error("Fail to initialie report issue module.\n" + ex.ToString(), tag);
            }

            return ret;
        }

        /// <summary>
        /// Returns true only when all of these hold: no root copy exists yet, the configuration
        /// describes the module, copying it from an embedded resource succeeds, and the copied
        /// file's version string equals the configured version. Any exception is logged and gives
        /// false.
        /// </summary>
        static bool CheckAndCopyLocalModuleAtFirstTime()
        {
            bool ret = false;
            try
            {
                string destReportIssueModuleFile = System.IO.Path.Combine(LocalStorageManager.Instance.LocalStoragePath, reportIssueModName);
                if (!System.IO.File.Exists(destReportIssueModuleFile) && OnlineConfigurationManager.Instance.ReportIssueModule != null
                    && ModuleLoader.CopyAssemblyFromResource(System.IO.Path.GetFileNameWithoutExtension(reportIssueModName), destReportIssueModuleFile)
                    && System.Reflection.AssemblyName.GetAssemblyName(destReportIssueModuleFile).Version.ToString() == OnlineConfigurationManager.Instance.ReportIssueModule.Version)
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Fail to check and copy report issue at first time\n" + ex.ToString(), "general");
            }

            return ret;
        }

        /// <summary>
        /// Probes three places in order: next to the calling assembly, then a relative build output
        /// folder, then the local storage root. The first file found is loaded by exact path with
        /// no signature check. Returns false when none exists or when initialisation fails.
        /// </summary>
        static bool LoadReportIssueFast()
        {
            System.Reflection.Assembly assembly = null;
            string location = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().Location);
            string reportIssueModule = System.IO.Path.Combine(location, reportIssueModName);
            if (System.IO.File.Exists(reportIssueModule))
            {
                assembly = System.Reflection.Assembly.LoadFile(reportIssueModule);
            }
            else
            {
                // The path climbs four directory levels from the calling assembly's folder before
                // descending into the module's build output.
                reportIssueModule = System.IO.Path.Combine(location, @"../../../../ReportIssue/bin/x86/Release/", reportIssueModName);// for unit test
                if (System.IO.File.Exists(reportIssueModule))
                {
                    assembly = System.Reflection.Assembly.LoadFile(reportIssueModule);
                }
                else
                {
                    reportIssueModule = System.IO.Path.Combine(LocalStorageManager.Instance.LocalStoragePath, reportIssueModName);
                    if (System.IO.File.Exists(reportIssueModule))
                    {
                        assembly = System.Reflection.Assembly.LoadFile(reportIssueModule);
                    }
                }
            }

            bool succeeded = false;
            if (assembly != null)
            {
                succeeded = InitReportIssueModule(assembly);
            }
            else
            {
                Logger.Error("Can not load report issue module", tag);
            }
            return succeeded;
        }

        /// <summary>
        /// Returns null unless both names are non-blank and each lookup succeeds in turn: license
        /// by product name, product by the license's group id, then the first app whose name
        /// matches.
        /// </summary>
        static string GetAppId(string appName, string productName)
        {
            string ret = null;
            if (!string.IsNullOrWhiteSpace(appName) && !string.IsNullOrWhiteSpace(productName))
            {
                var license = App.GetEllemexLicenseInfo(productName);
                if (license != null)
                {
                    var product = EllemexConfigAccessor.Instance.GetProductByProductGroupId(license.ProductGroupId);
                    if (product != null)
                    {
                        var app = product.Apps.FirstOrDefault(a => AreAppNameEqual(a.Name, appName));
                        if (app != null)
                        {
                            ret = app.Id;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Only the second name is normalised; the first is compared as given, ordinally and
        /// ignoring case.
        /// </summary>
        static bool AreAppNameEqual(string appName1, string appName2)
        {
            // One display name gets a fixed replacement, and every other name is only passed
            // through RemoveWhitespace. For example, if that turns "My App" into "MyApp", it then
            // matches a configured "myapp".
            if (appName2 == "Ellemex Video")
            {
                appName2 = "EllemexVision";
            }
            else
            {
                appName2 = EllemexAppConstants.RemoveWhitespace(appName2);
            }

            return appName1.Equals(appName2, System.StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }

    /// <summary>
    /// Calls the module's manager through reflection, because its type is known only at run time.
    /// Member names are resolved once in the constructor, and each call catches, logs and returns a
    /// default value instead of throwing.
    /// </summary>
    internal class ReportIssueManagerWrapper : IReportIssueManager
    {
        #region Ctor
        const string tag = "ReportIssueManagerWrapper";

        /// <summary>
        /// Instance created from the loaded module. It is typed as object because its type exists
        /// only in the module assembly.
        /// </summary>
        object _manager;
        System.Reflection.MethodInfo _methodGetPageType;
        System.Reflection.MethodInfo _methodReportIssue4LiveGuide;
        System.Reflection.MethodInfo _methodSetProperties;
        System.Reflection.MethodInfo _methodSetProperties2;
        System.Reflection.MethodInfo _methodSetSingleInstance;
        System.Reflection.MethodInfo _methodReportIssue4NonLiveGuide;
        System.Reflection.MethodInfo _methodSendFeedback;
        System.Reflection.MethodInfo _methodFeedbackInit4Loaded;

        /// <summary>
        /// Requires an instance whose type implements an interface with the expected full name, and
        /// resolves all eight methods by name. The first missing one throws ArgumentException, so a
        /// module with an incomplete surface is never wrapped. GetMethod by name alone also throws
        /// if a method is overloaded.
        /// </summary>
        public ReportIssueManagerWrapper(object mamager)
        {
            if (mamager == null)
            {
                throw new ArgumentNullException("mamager");
            }

            _manager = mamager;

            Type type = mamager.GetType();
            // The interface is checked by its name string, so the module's copy of the interface
            // does not have to be the same Type object as the host's.
            if (type.GetInterface("brataza.ReportIssue.IReportIssueManager") == null)
            {
                throw new ArgumentException("Not driven from IReportIssueManager");
            }

            _methodGetPageType = type.GetMethod("GetPageType");
            if (_methodGetPageType == null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing GetPageType");
            }

            _methodSendFeedback= type.GetMethod("SendFeedback");
            if (_methodSendFeedback == null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing SendFeedback");
            }

            _methodFeedbackInit4Loaded = type.GetMethod("FeedbackInit4Loaded");
            if (_methodFeedbackInit4Loaded== null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing FeedbackInit4Loaded");
            }
            
            _methodReportIssue4LiveGuide= type.GetMethod("ReportIssue4LiveGuide");
            if (_methodReportIssue4LiveGuide == null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing ReportIssue4LiveGuide");
            }

            _methodReportIssue4NonLiveGuide = type.GetMethod("ReportIssue4NonLiveGuide");
            if (_methodReportIssue4NonLiveGuide == null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing ReportIssue4NonLiveGuide");
            }

            _methodSetProperties = type.GetMethod("SetProperties");
            if (_methodSetProperties == null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing SetProperties");
            }

            _methodSetSingleInstance = type.GetMethod("SetSingleInstance");
            if (_methodSetSingleInstance == null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing SetSingleInstance");
            }

            _methodSetProperties2 = type.GetMethod("SetProperties2");
            if (_methodSetProperties2 == null)
            {
                throw new ArgumentException("ReportIssueManagerWrapper is not correct, missing SetProperties2");
            }
        }
        #endregion

        #region IReportIssueManager
        public ReportIssueType GetPageType(System.Windows.Controls.Page page)
        {
            if (_methodGetPageType != null)
            {
                try
                {
                    // Exceptions raised inside the module arrive wrapped by Invoke. Those, and a
                    // failed cast, are logged here and give None.
                    return (ReportIssueType)_methodGetPageType.Invoke(_manager, new object[] { page });
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call GetPageType " + ex.ToString(), tag);
                }
            }
            return ReportIssueType.None;
        }

        public System.Windows.Controls.Page SendFeedback(object assistContext, object callback)
        {
            if (_methodSendFeedback != null)
            {
                try
                {
                    // Returns null on any failure; callers treat a null page as "show nothing".
                    return (System.Windows.Controls.Page)_methodSendFeedback.Invoke(_manager, new object[] { assistContext, callback });
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call SendFeedback " + ex.ToString(), tag);
                }
            }
            return null;
        }

        public void FeedbackInit4Loaded(System.Windows.Controls.Page page, object currentConext, object callback)
        {
            if (_methodFeedbackInit4Loaded != null)
            {
                try
                {
                    // There is no return value, so a failure is visible only in the log.
                    _methodFeedbackInit4Loaded.Invoke(_manager, new object[] { page, currentConext, callback});
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call FeedbackInit4Loaded " + ex.ToString(), tag);
                }
            }
        }

        public System.Windows.Controls.Page ReportIssue4LiveGuide(object assistContext, object callback)
        {
            if (_methodReportIssue4LiveGuide != null)
            {
                try
                {
                    return (System.Windows.Controls.Page)_methodReportIssue4LiveGuide.Invoke(_manager, new object[] { assistContext, callback });
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call ReportIssue4LiveGuide " + ex.ToString(), tag);
                }
            }
            return null;
        }

        public System.Windows.Controls.Page ReportIssue4NonLiveGuide(object callback, IEnumerable<string> supportedProductGroupIds, IEnumerable<KeyValuePair<string, IEnumerable<string>>> supportedProductApplications)
        {
            if (_methodReportIssue4NonLiveGuide != null)
            {
                try
                {
                    // The argument order must match the module method's parameter order exactly,
                    // because Invoke binds by position.
                    return (System.Windows.Controls.Page)_methodReportIssue4NonLiveGuide.Invoke(_manager, new object[] { callback, supportedProductGroupIds, supportedProductApplications });
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call ReportIssue4NonLiveGuide " + ex.ToString(), tag);
                }
            }
            return null;
        }

        /// <summary>
        /// InitReportIssueModule calls SetProperties2; this five-argument form is exposed only
        /// through the interface.
        /// </summary>
        public void SetProperties(object appStorage, object appLogger, System.Globalization.CultureInfo systemCulture, object gaTracer, object ellemexLicense)
        {
            if (_methodSetProperties != null)
            {
                try
                {
                    _methodSetProperties.Invoke(_manager, new object[] { appStorage, appLogger, systemCulture, gaTracer, ellemexLicense });
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call SetProperties " + ex.ToString(), tag);
                }
            }
        }

        public void SetSingleInstance()
        {
            if (_methodSetSingleInstance != null)
            {
                try
                {
                    // A null argument array is accepted by Invoke for a parameterless method.
                    _methodSetSingleInstance.Invoke(_manager, null);
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call SetSingleInstance " + ex.ToString(), tag);
                }
            }
        }

        public void SetProperties2(object appStorage, object appLogger, System.Globalization.CultureInfo systemCulture, object gaTracer, object ellemexLicense, object alleNex)
        {
            if (_methodSetProperties2 != null)
            {
                try
                {
                    _methodSetProperties2.Invoke(_manager, new object[] { appStorage, appLogger, systemCulture, gaTracer, ellemexLicense, alleNex });
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to call SetProperties2 " + ex.ToString(), tag);
                }
            }
        }


        /// <summary>
        /// The interface's properties are not proxied, so each getter throws NotSupportedException;
        /// only the methods are forwarded to the module.
        /// </summary>
        public IAppLogger AppLogger
        {
            get { throw new NotSupportedException(); }
        }

        public IPropertyStorage AppStorage
        {
            get { throw new NotSupportedException(); }
        }

        public IGATracer GATracer
        {
            get { throw new NotSupportedException(); }
        }

        public System.Globalization.CultureInfo SystemCulture
        {
            get { throw new NotSupportedException(); }
        }

        public IEllemexLicense EllemexLicense
        {
            get { throw new NotSupportedException(); }
        }

        public IAlleNex AlleNex
        {
            get { throw new NotSupportedException(); }
        }
        #endregion  
    }
}
