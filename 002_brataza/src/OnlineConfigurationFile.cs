/*
 * Types the XML serializer maps to elements inside the online configuration. ReportIssueModule
 * takes its version from an attribute and its download address from the element's text, and the
 * product types carry their name and id fields as attributes.
 */
using System.Xml.Serialization;

namespace brataza
{
	public class ReportIssueModule
	{
		[XmlAttribute]
		public string Version
		{
			get;
			set;
		}

		[XmlText]
		public string DownloadUri
		{
			get;
			set;
		}
	}

	public class SupportedProductGroup
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}
		[XmlAttribute]
		public string Id
		{
			get;
			set;
		}
	}

	public class SupportedProduct
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		[XmlAttribute]
		public string Id
		{
			get;
			set;
		}

		[XmlAttribute]
		public string IdGroup
		{
			get;
			set;
		}

		public SupportedApplication[] Applications
		{
			get;
			set;
		}
	}

	public class SupportedApplication
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}
	}
}
