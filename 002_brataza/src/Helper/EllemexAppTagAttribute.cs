/*
 * Attribute placed on fields to attach an application's identifying strings: name, formal name,
 * abbreviation, languages, alias and an app ID with its secret. Every value is set through the
 * single constructor, and each also has a public setter, so it can be given as a named argument as
 * well. Only alias is optional and defaults to null.
 */
using System;

namespace brataza.Helper
{
    [System.AttributeUsage(AttributeTargets.Field)]
    public class EllemexAppTagAttribute : Attribute
    {
        private string _formalName;
        private string _abbreviation;
        private string _name;
        private string _languages;
        private string _alias;
        /// <summary>
        /// The string.Empty initializers are replaced by the constructor, which is the only one, so
        /// they never survive construction.
        /// </summary>
        private string _hockeyAppID = string.Empty;
        private string _hockeyAppSecret = string.Empty;
        public string FormalName { get { return _formalName; } set { _formalName = value; } }
        public string Abbreviation { get { return _abbreviation; } set { _abbreviation = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string Languages { get { return _languages; } set { _languages = value; } }
        public string HockeyAppID { get { return _hockeyAppID; } set { _hockeyAppID = value; } }
        public string HockeyAppSecret { get { return _hockeyAppSecret; } set { _hockeyAppSecret = value; } }
        public string Alias { get { return _alias; } set { _alias = value; } }

        public EllemexAppTagAttribute(string name, string formalName, string abbrevitation, string languages, string hockeyAppID, string hockeyAppSecret, string alias = null)
        {
            _name = name;
            _formalName = formalName;
            _abbreviation = abbrevitation;
            _languages = languages;
            _hockeyAppID = hockeyAppID;
            _hockeyAppSecret = hockeyAppSecret;
            _alias = alias;
        }
    }
}
