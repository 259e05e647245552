/*
 * Holds the single service object that the HTTP handlers call into. Initialize builds it; the
 * constructor creates the session manager, registers the six request handlers with the shared
 * Server and starts that server, so Instace stays null until Initialize runs. Each operation
 * checks or changes session state through BrataZaSessionManager and passes UI work to the current
 * App. Handlers map ServiceResult.IsSucceeded to 200 or 403.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using brataza.Helper;
using HttpServer;

namespace brataza.Service
{
    class BrataZaService
    {
        private const string tag = "BrataZaService";

        /// <summary>
        /// Result returned to the handlers. SessionId is set only by a successful Assist.
        /// </summary>
        public class ServiceResult
        {
            private bool isSucceeded;
            public bool IsSucceeded
            {
                get { return isSucceeded; }
                set { isSucceeded = value; }
            }
            private string sessionId;
            public string SessionId
            {
                get { return sessionId; }
                set { sessionId = value; }
            }
        }

        /// <summary>
        /// Null until Initialize runs. Each call to Initialize builds a new service and registers
        /// the handlers again.
        /// </summary>
        private static BrataZaService instance;

        private List<IAPIDefinition> apis;
        private BrataZaSessionManager sessionManager;

        public static BrataZaService Instace
        {
            get
            {
                return instance;
            }
        }

        public static void Initialize()
        {
            instance = new BrataZaService();
        }

        private BrataZaService()
        {
            _init();
        }

        private void _init()
        {
            Logger.Log("init", tag);
            sessionManager = new BrataZaSessionManager();
            apis = new List<IAPIDefinition>();
            // Handlers are registered before StartServer, so each route exists before the first
            // request can arrive.
            Server.Instance.ReqRespHandler.RegisterApi(new BrataZaAssistAPI(this));
            Server.Instance.ReqRespHandler.RegisterApi(new BrataZaSendContextAPI(this));
            Server.Instance.ReqRespHandler.RegisterApi(new BrataZaCloseAPI(this));
            Server.Instance.ReqRespHandler.RegisterApi(new BrataZaGetStatusAPI(this));
            Server.Instance.ReqRespHandler.RegisterApi(new BrataZaPulseAPI(this));
            Server.Instance.ReqRespHandler.RegisterApi(new BrataZaGo2PageAPI(this));
            Server.Instance.StartServer();
        }

        /// <summary>
        /// Returns failure when the product name cannot be formalized or the App rejects the
        /// request. AcceptAssist is told whether a session already exists. On acceptance, a session
        /// is created under the encoded name, not the decoded one.
        /// </summary>
        public ServiceResult Assist(String appNameEscaped, String version, String language, string window, string product)
        {
            string application = Commons.DecodeAppName(appNameEscaped);
            Logger.Debug(String.Format("Assist {0}({1}) {2}, product={3}", application, version, language, product), tag);
            string formalized = EllemexApplicationInfoHelper.FormalizeProductName(product);
            ServiceResult ret;
            if (formalized != null)
            {
                if (!((App)Application.Current).AcceptAssist(application, version, language, sessionManager.Session != null, window, formalized))
                {
                    ret = new ServiceResult { IsSucceeded = false};
                }
                else
                {
                    BrataZaSession session = sessionManager.CreateSession(appNameEscaped, language);
                    ret = new ServiceResult { IsSucceeded = true, SessionId = session.SessionId };
                }
            }
            else
            {
                Logger.Error("Invalid product name", tag);
                ret = new ServiceResult { IsSucceeded = false };
            }

            return ret;
        }

        /// <summary>
        /// The context is shown only for a known session id, and the result mirrors whether the
        /// session was found.
        /// </summary>
        public ServiceResult SendContext(String contextCode, String message, String error, String sessionId)
        {
            Logger.Debug(String.Format("SendContext {0}, message={1}, error={2}, {3}", contextCode, message, error, sessionId), tag);
            BrataZaSession session = sessionManager.GetSession(sessionId);
            if (session != null)
            {
                ((App)Application.Current).DisplayByContext(contextCode, message, error);
            }
            return new ServiceResult { IsSucceeded = session != null };
        }

        /// <summary>
        /// The assist UI is closed only when the session manager reports that this id was closed.
        /// </summary>
        public ServiceResult Close(String sessionId)
        {
            Logger.Debug(String.Format("Close {0}", sessionId), tag);
            bool ret = sessionManager.CloseSession(sessionId);
            if (ret)
            {
                ((App)Application.Current).CloseAssist();
            }
            return new ServiceResult { IsSucceeded = ret };
        }

        /// <summary>
        /// Closes the current session through the session manager without calling App.CloseAssist
        /// and without reporting a result.
        /// </summary>
        public void Close()
        {
            Logger.Debug("Close", tag);
            sessionManager.CloseSession();
        }

        /// <summary>
        /// Only looks the session up; nothing is changed.
        /// </summary>
        public ServiceResult GetStatus(String sessionId)
        {
            Logger.Tedius("GS", tag);
            BrataZaSession session = sessionManager.GetSession(sessionId);
            return new ServiceResult { IsSucceeded = session != null };
        }

        /// <summary>
        /// Passes the flag straight to the App and returns its text unchanged.
        /// </summary>
        internal string Pulse(bool isActiveView)
        {
            return ((App)Application.Current).GetPulse(isActiveView);
        }

        internal void Go2Page(string page, List<KeyValuePair<string, string>> paramList)
        {
            ((App)Application.Current).Go2Page(page, paramList);
        }
    }
}
