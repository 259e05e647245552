/*
 * Keeps at most one current session, identified by a random hexadecimal ID and tied to an
 * application and a language. CreateSession reuses the current session when both match and
 * otherwise replaces it with a new one. GetSession and the ID-taking CloseSession act only when
 * the given ID equals the current one, and changes to the current session run under a lock on the
 * manager.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace brataza.Service
{
    class BrataZaSession
    {
        private string _sessionId;
        private string _application;
        private string _language;

        public BrataZaSession(string sessionId, string application, string language)
        {
            _sessionId = sessionId;
            _application = application;
            _language = language;
        }

        public string SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        public string Application
        {
            get { return _application; }
            set { _application = value; }
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
    }

    class BrataZaSessionManager
    {
        private BrataZaSession _currentSession;
        /// <summary>
        /// Cryptographic random source used only to generate session IDs.
        /// </summary>
        private RandomNumberGenerator _sessionRand = RandomNumberGenerator.Create();

        public BrataZaSessionManager()
        { }

        /// <summary>
        /// Asking again for the same application and language returns the same session and ID. Any
        /// difference creates a new session and drops the old one.
        /// </summary>
        public BrataZaSession CreateSession(string application, string language)
        {
            lock (this)
            {
                BrataZaSession session = _currentSession;
                if (session == null || session.Application != application || session.Language != language)
                {
                    session = new BrataZaSession(GenerateSessionId(), application, language);
                }
                _currentSession = session;
                return session;
            }
        }

        /// <summary>
        /// A null or empty ID never matches, so this returns null for it.
        /// </summary>
        public BrataZaSession GetSession(string sessionId)
        {
            lock (this)
            {
                BrataZaSession session = _currentSession;
                if (session != null && !string.IsNullOrEmpty(sessionId) && session.SessionId == sessionId)
                {
                    return session;
                }
                return null;
            }
        }

        public bool CloseSession(string sessionId)
        {
            lock (this)
            {
                if (_currentSession != null && !string.IsNullOrEmpty(sessionId) && _currentSession.SessionId == sessionId)
                {
                    _currentSession = null;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Drops the current session whatever its ID.
        /// </summary>
        public void CloseSession()
        {
            lock (this)
            {
                _currentSession = null;
            }
        }

        public BrataZaSession Session
        {
            get { return _currentSession; }
        }

        /// <summary>
        /// Clearing the sign bit keeps the value between 0 and int.MaxValue. It is formatted as
        /// uppercase hex with at least two digits; for example, 0x1A gives 1A and the largest value
        /// gives 7FFFFFFF.
        /// </summary>
        private string GenerateSessionId()
        {
            byte[] bytes = new byte[4];
            _sessionRand.GetBytes(bytes);
            return (BitConverter.ToInt32(bytes, 0) & int.MaxValue).ToString("X2");
        }
    }
}
