using System.Collections.Generic;
using System.Windows;

namespace brataza.UIControls
{
    /// <summary>
    /// Routed Event Args for Search
    /// </summary>
    public class SearchEventArgs : RoutedEventArgs
    {
        public string Keyword { get { return m_keyword; } set { m_keyword = value; } }
        public List<string> Sections { get { return m_sections; } set { m_sections = value; } }
        private string m_keyword = "";
        private List<string> m_sections = new List<string>();
        /// <summary>
        /// default constructor
        /// </summary>
        public SearchEventArgs() : base() { }
        /// <summary>
        /// Constructor with specific routed event
        /// </summary>
        /// <param name="routedEvent">routed event</param>
        public SearchEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
    }
}
