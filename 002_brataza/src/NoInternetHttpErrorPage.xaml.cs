/*
 * Fills the errorTB text block with the "httpErrorContent" resource text, with the URI and error
 * code spliced in at their placeholders and shown in red. The URI and code come either from a
 * WebError handed to the constructor or, for the parameterless constructor, from the navigation
 * query's parameters once the page has loaded.
 */
using brataza.Helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace brataza
{
	/// <summary>
	/// Interaction logic for NoInternetHttpErrorPage.xaml
	/// </summary>
	public partial class NoInternetHttpErrorPage : Page
	{
		const string uriPlaceHolder = "[URI]";
		/// <summary>
		/// The placeholder's own brackets and parentheses are dropped, and ShowError puts back
		/// plain-coloured parentheses around the red code.
		/// </summary>
		const string errorPlaceHolder = "[(ERRORCODE)]";
		public NoInternetHttpErrorPage()
		{
			InitializeComponent();
			// NavigationService is only reachable once the page is hosted, so the query is read on
			// Loaded rather than here.
			this.Loaded += NoInternetHttpErrorPage_Loaded;
		}

		public NoInternetHttpErrorPage(WebError error)
		{
			InitializeComponent();
			SetPageByError(error);
		}

		void NoInternetHttpErrorPage_Loaded(object sender, RoutedEventArgs e)
		{
			var uri = NavigationService.Source;
			if (uri != null)
			{
				var query = WebBrowserPage.GetQuery(uri);
				if (query == null)
					return;
				var nameValueCollection = System.Web.HttpUtility.ParseQueryString(query);
				string parametersString = nameValueCollection.Get(Constants.paramsQueryKey);
				if (parametersString != null)
				{
					var parameters = UriParametersGen.ParseFromString(parametersString);
					// Only the "Uri" and "ErrorCode" entries are used; any other parameters are
					// ignored.
					string uriString = parameters.FirstOrDefault(pair => pair.Key == "Uri").Value;
					string errorCodeString = parameters.FirstOrDefault(pair => pair.Key == "ErrorCode").Value;
					this.ShowError(uriString, errorCodeString);
				}
			}
		}

		private void SetPageByError(WebError error)
		{
			if (error == null)
				throw new ArgumentNullException("error");
			ShowError(error.Uri, error.ErrorCode.ToString());
		}

		private void ShowError(string uri, string errorCode)
		{
			string pageText = Application.Current.FindResource("httpErrorContent") as string;
			int indexOfErrorCodePlaceHolder = pageText.IndexOf(errorPlaceHolder);
			int indexOfUriPlaceHolder = pageText.IndexOf(uriPlaceHolder);
			// Whichever placeholder comes first decides the order of the five runs, so the text
			// between them is cut correctly.
			if (indexOfErrorCodePlaceHolder < indexOfUriPlaceHolder)
			{
				this.errorTB.Inlines.Add(new Run(pageText.Substring(0, indexOfErrorCodePlaceHolder) + "("));
				this.errorTB.Inlines.Add(new Run(errorCode) { Foreground = new SolidColorBrush(Colors.Red) });
				// Takes the text between the end of the code placeholder and the URI placeholder,
				// e.g. for "Error [(ERRORCODE)] at [URI]." the code sits at 6 and ends at 19 while
				// the URI sits at 23, giving " at ".
				this.errorTB.Inlines.Add(new Run(")" + pageText.Substring(indexOfErrorCodePlaceHolder + errorPlaceHolder.Length, indexOfUriPlaceHolder - (indexOfErrorCodePlaceHolder + errorPlaceHolder.Length))));
				this.errorTB.Inlines.Add(new Run(uri) { Foreground = new SolidColorBrush(Colors.Red) });
				this.errorTB.Inlines.Add(new Run(pageText.Substring(indexOfUriPlaceHolder + uriPlaceHolder.Length)));
			}
			else
			{
				this.errorTB.Inlines.Add(new Run(pageText.Substring(0, indexOfUriPlaceHolder)));
				this.errorTB.Inlines.Add(new Run(uri) { Foreground = new SolidColorBrush(Colors.Red) });
				// Same split as the other branch, for resource text where the URI placeholder
				// comes first.
				this.errorTB.Inlines.Add(new Run(pageText.Substring(indexOfUriPlaceHolder + uriPlaceHolder.Length, indexOfErrorCodePlaceHolder - (indexOfUriPlaceHolder + uriPlaceHolder.Length)) + "("));
				this.errorTB.Inlines.Add(new Run(errorCode) { Foreground = new SolidColorBrush(Colors.Red) });
				this.errorTB.Inlines.Add(new Run(")" + pageText.Substring(indexOfErrorCodePlaceHolder + errorPlaceHolder.Length)));
			}
		}
	}
}
