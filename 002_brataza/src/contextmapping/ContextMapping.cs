/*
 * Defines the XML model that XmlSerializer fills from a mapping table file. The root Application
 * element holds Context-Operations and Context-Errors. Operations nest inside one another to form
 * the context hierarchy, and each one can carry Link elements and a Screens block of Screen
 * elements with their own links. Errors sit in a flat list with links. The Value attributes of
 * operations and screens are left-padded to two characters as they are read; error values are
 * stored unchanged.
 */
using System;
using System.Xml.Serialization;
using brataza.ReportIssue;

namespace brataza.contextmapping
{
    /// <summary>
    /// This file is the root class of the xml structure
    /// </summary>

    [XmlRoot("Application", Namespace = "", IsNullable = false)]
    [Serializable()]
    public class ContextApplication
    {
        private string _name;
        private string _version;
        private ContextOperations contextOperations;
        private ContextErrors contextErrors;
        [XmlAttribute()]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlAttribute("version")]
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        [XmlElement("Context-Operations")]
        public ContextOperations ContextOperations
        {
            get { return contextOperations; }
            set { contextOperations = value; }

        }
        [XmlElement("Context-Errors")]
        public ContextErrors ContextErrors
        {
            get { return contextErrors; }
            set { contextErrors = value; }
        }

        /// <summary>
        /// Pads a one-character value with a leading zero, so "7" becomes "07" while "12" and ""
        /// are kept as they are; a null value would throw, but XmlSerializer calls these setters
        /// only when the attribute is present.
        /// </summary>
        public static string PadValue(string value)
        {
            if (value.Length == 1)
                value = "0" + value;
            return value;
        }
    }
    [Serializable()]
    public class ContextOperations
    {
        /// <summary>
        /// Because XmlElement sits on an array, each Operation element appears directly inside
        /// Context-Operations, with no extra wrapper element.
        /// </summary>
        [XmlElement("Operation")]
        public ContextOperation[] Operations;
    }

    [Serializable()]
    public class ContextOperation : IContextOperation, IContextItem
    {
        private ContextLink[] links;
        private ContextOperation[] operations;
        private ContextScreens screens;

        private string level;
        [XmlAttribute()]
        public string Level
        {
            get { return level; }
            set { level = value; }
        }

        private string name;
        [XmlAttribute()]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string value;
        [XmlAttribute()]
        public string Value
        {
            get { return this.value; }

            set { this.value = ContextApplication.PadValue(value); }
        }
        [XmlElement("Link")]
        public ContextLink[] Links
        {
            get { return links; }
            set { links = value; }
        }

        /// <summary>
        /// Child Operation elements inside an Operation deserialise here, which is how the levels
        /// of the hierarchy nest.
        /// </summary>
        [XmlElement("Operation")]
        public ContextOperation[] Operations
        {
            get { return operations; }
            set { operations = value; }
        }

        /// <summary>
        /// With no XML attribute, this maps to a child element named "Screens" that holds the
        /// Screen elements.
        /// </summary>
        public ContextScreens Screens
        {
            get { return screens; }
            set { screens = value; }
        }
    }

    [Serializable()]
    public class ContextScreens
    {
        private ContextScreen[] screens;

        [XmlElement("Screen")]
        public ContextScreen[] AllScreens
        {
            get { return screens; }
            set { screens = value; }
        }
    }

    [Serializable()]
    public class ContextScreen : IContextItem
    {
        private string name;
        [XmlAttribute()]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string value;
        [XmlAttribute()]
        public string Value
        {
            get { return this.value; }
            set { this.value = ContextApplication.PadValue(value); }
        }
        private ContextLink[] links;

        [XmlElement("Link")]
        public ContextLink[] Links
        {
            get { return links; }
            set { links = value; }
        }
    }

    [Serializable()]
    public class ContextLink
    {
        private string type;

        [XmlAttribute()]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string href;

        [XmlAttribute("href")]
        public string Href
        {
            get { return href; }
            set { href = value; }
        }

        private string text;

        /// <summary>
        /// The link's display text is read from the element's own content, not from an attribute.
        /// </summary>
        [XmlText()]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }

    [Serializable()]
    public class ContextErrors
    {
        [XmlElement("Error")]
        public ContextError[] Errors;
    }

    [Serializable()]
    public class ContextError : IContextItem
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string value;
        [XmlAttribute]
        public string Value
        {
            get { return this.value; }
            // Unlike operation and screen values, error values are not padded.
            set { this.value = value; }
        }
        private ContextLink[] links;

        [XmlElement("Link")]
        public ContextLink[] Links
        {
            get { return links; }
            set { links = value; }
        }
    }
}
