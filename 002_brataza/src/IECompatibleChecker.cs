/*
 * Helpers that inspect and adjust a WPF WebBrowser hosting the MSHTML engine. The version check
 * runs navigator.userAgent through a script eval and parses its MSIE token; when the engine is too
 * old and the page is a tutorial, the body is hidden and a callback reports it. The other helpers
 * silence script error dialogs through reflection on the control's underlying COM browser, and
 * judge whether a navigation actually loaded the requested page.
 */
using mshtml;
using brataza.Helper;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Controls;

namespace brataza
{
	internal sealed class IECompatibleChecker
	{
        const string evalScript = @"eval";
        const string readyStateLoading = @"loading";
        const string readyStateInteractive = @"interactive";
        const string readyStateComplete = @"complete";
        const string disableWinContextMenuScript = @"window.oncontextmenu = function(){ return false }";
        const string disableDocContextMenuScript = @"document.body.setAttribute('oncontextmenu', 'return false')";
        const string disableFrameContextMenuScript = @"for (var i = 0; i < window.frames.length; i++) { window.frames[i].document.oncontextmenu = function(){ return false } }";

        /// <summary>
        /// Runs the context menu scripts and the version check once the document is past loading;
        /// a document still loading gets them on its readystatechange event.
        /// </summary>
        public static void DisableBrowserContextMenu(WebBrowser browser, Action<bool> callbackIsObsoleteBrowser)
        {
            var doc2 = browser.Document as IHTMLDocument2;
            if (doc2 == null)
            {
                return;
            }

            if (doc2.readyState != readyStateLoading)
            {
                RunDisableContextMenuScripts(browser, callbackIsObsoleteBrowser);
                return;
            }

            var readyStateEvent = new ComAwareEventInfo(typeof(HTMLDocumentEvents2_Event), "onreadystatechange");
            HTMLDocumentEvents2_onreadystatechangeEventHandler handler = null;
            handler = (IHTMLEventObj pEvtObj) =>
            {
                string readyState = doc2.readyState;
                if (readyState == readyStateInteractive || readyState == readyStateComplete)
                {
                    readyStateEvent.RemoveEventHandler(doc2, handler);
                    RunDisableContextMenuScripts(browser, callbackIsObsoleteBrowser);
                }
            };
            readyStateEvent.AddEventHandler(doc2, handler);
        }

        private static void RunDisableContextMenuScripts(WebBrowser browser, Action<bool> callbackIsObsoleteBrowser)
        {
            try
            {
                browser.InvokeScript(evalScript, new object[] { disableWinContextMenuScript });
                browser.InvokeScript(evalScript, new object[] { disableDocContextMenuScript });
                browser.InvokeScript(evalScript, new object[] { disableFrameContextMenuScript });
                CheckBrowserVersion(browser, callbackIsObsoleteBrowser);
            }
            catch (Exception e)
            {
                Logger.Warn("Can not run scripts in the browser " + e.Message, "general");
            }
        }

        private static void CheckBrowserVersion(WebBrowser browser,Action<bool> callbackIsObsoleteBrowser)
        {
            // The page is hidden only when all three hold: the engine is unsupported, a source URI
            // exists, and GetStartedViewModel.IsTutorials accepts its absolute URI. The null check
            // has to come before AbsoluteUri is read.
            if (!IsBrwoserVersionSupproted(browser) && browser.Source!=null && GetStartedViewModel.IsTutorials(browser.Source.AbsoluteUri))
            {
                browser.InvokeScript(evalScript, new object[] { "document.getElementsByTagName('body')[0].style.display = 'none'" });
                if (callbackIsObsoleteBrowser != null)
                {
                    callbackIsObsoleteBrowser(true);
                }
            }
        }
        private static bool IsBrwoserVersionSupproted(WebBrowser browser)
        {
            string userAgent = browser.InvokeScript(evalScript, new object[] { "navigator.userAgent" }) as string;
            Logger.Log(userAgent, "general");
            // Example: a user agent holding "MSIE 9.0;" captures "9.0", which parses to 9 and is
            // rejected, while "MSIE 10.0" gives 10 and is accepted. A user agent with no MSIE
            // token, or a version that fails to parse, counts as supported.
            Regex re = new Regex(@"MSIE ([\d\.]+);?");
            Match m = re.Match(userAgent);
            if (m.Success)
            {
                string verStr = m.Groups[1].Value;
                Logger.Debug(string.Format("Internet explorer {0} {1}",verStr,verStr.Length), "general");
                var ver = 0f;
                if (float.TryParse(verStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ver))
                {
                    // Truncating to int drops the minor part, so 9.5 is still treated as 9.
                    return (int)ver > 9;
                }
                else
                {
                    Logger.Debug("Internet explorer parsed " + ver, "general");
                }
            }
            return true;
        }

        //hide JS error
        public static void HideScriptErrors(WebBrowser wb, bool Hide)
        {

            // _axIWebBrowser2 is a non-public field of the WPF control holding the ActiveX
            // browser, so it is reached through reflection. The method does nothing when the field
            // or its value is missing.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
                return;
            // Setting the COM Silent property to true suppresses script error dialogs; false lets
            // them show again.
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
        }

        public static bool IsBrowserLoadSucceeded(WebBrowser browser, string uri)
        {
            var doc2 = browser.Document as IHTMLDocument2;
            if (doc2 != null)
            {
                if (uri.Equals(doc2.url, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                return !doc2.url.StartsWith("res://");
            }
            // With no MSHTML document available, the load is assumed to have succeeded.
            return true;
        }    
    }
}
