/*
 * Reads the message from the application resource "obsoleteBrowser" before InitializeComponent
 * runs; a missing key makes FindResource throw.
 */
using System.Windows;
using System.Windows.Controls;

namespace brataza
{
	/// <summary>
	/// Interaction logic for ObsoleteBrowserPage.xaml
	/// </summary>
	public partial class ObsoleteBrowserPage : Page
	{
		string message;

		public ObsoleteBrowserPage()
		{
			message = Application.Current.FindResource("obsoleteBrowser") as string;
			InitializeComponent();
		}

		public string Message
		{
			get { return this.message; }
			set { this.message = value; }
		}
	}
}
