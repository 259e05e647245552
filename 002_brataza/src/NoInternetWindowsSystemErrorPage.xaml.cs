/*
 * Shows a network error's address, code and description, taken either from a WebError passed to
 * the constructor or from parameters packed into the navigation URI's query. A button toggles
 * whether the detail panel is visible.
 */
using brataza.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Web;

namespace brataza
{
	/// <summary>
	/// Interaction logic for NoInternetWindowsSystemErrorPage.xaml
	/// </summary>
	public partial class NoInternetWindowsSystemErrorPage : Page
	{
		public NoInternetWindowsSystemErrorPage()
		{
			InitializeComponent();
			// NavigationService and its Source are available only after the page is loaded, so
			// parsing waits for the Loaded event.
			this.Loaded += NoInternetWindowsSystemErrorPage_Loaded;
		}

		public NoInternetWindowsSystemErrorPage(WebError error)
		{
			InitializeComponent();
			SetPageByError(error);
		}

		void NoInternetWindowsSystemErrorPage_Loaded(object sender, RoutedEventArgs e)
		{
			var uri = NavigationService.Source;
			if (uri != null)
			{
				// A URI without a query leaves the fields empty.
				var query = WebBrowserPage.GetQuery(uri);
				if (query == null)
					return;
				var nameValueCollection = System.Web.HttpUtility.ParseQueryString(query);
				// The value under this key is itself an encoded parameter list, decoded by
				// UriParametersGen.
				string parametersString = nameValueCollection.Get(Constants.paramsQueryKey);
				if (parametersString != null)
				{
					List<KeyValuePair<string, string>> parameters = UriParametersGen.ParseFromString(parametersString);
					// When a key is absent, FirstOrDefault returns a default pair whose Value is
					// null, so that Run shows no text.
					string uriParam = parameters.FirstOrDefault(pair => pair.Key == "Uri").Value;
					string errorCodeParam = parameters.FirstOrDefault(pair => pair.Key == "ErrorCode").Value;
					string descriptionParam = parameters.FirstOrDefault(pair => pair.Key == "Description").Value;
					uriRun.Text = uriParam;
					errorCodeRun.Text = errorCodeParam;
					descriptionRun.Text = descriptionParam;
				}
			}
		}

		private void OnClickShoworHideDetails(object sender, RoutedEventArgs e)
		{
			// Opacity is the visibility toggle, so the hidden panel still takes up layout space.
			if (this.detailPanel.Opacity == 0)
			{
				this.hideBtn.Content = Application.Current.FindResource("hideDetails") as string;
				this.detailPanel.Opacity = 1;
			}
			else
			{
				this.hideBtn.Content = Application.Current.FindResource("showDetails") as string;
				this.detailPanel.Opacity = 0;
			}
		}

		private void SetPageByError(WebError error)
		{
			if (error == null)
				throw new ArgumentNullException("error");
			uriRun.Text = error.Uri;
			errorCodeRun.Text = error.ErrorCode.ToString();
			descriptionRun.Text = error.Description;
		}
	}
}
