/*
 * Turns a WebError into either an error page URI carrying the serialized error as a query
 * parameter or a new error page instance, choosing the HTTP page for ErrorType.HttpError and the
 * system page for every other type.
 */
using System;
using System.Windows.Controls;

namespace brataza.Helper
{
    public class WebError
    {
        public ErrorType ErrorType { get; set; }
        public string Uri { get; set; }
        public int ErrorCode { get; set; }
        public string Description { get; set; }
    }

    public class WebOpeationResult
    {
        public bool IsSucceeded { get; set; }

        public WebError Error { get; set; }


    }

    public class ErrorPageHelper
    {
        /// <summary>
        /// The serialized error is escaped with Uri.EscapeDataString, so spaces, ampersands and
        /// similar characters survive as one query value; a null error throws at the type check.
        /// </summary>
        public static string GetPageUriFromError(WebError error)
        {
            string pageUriString=null;
            if (error.ErrorType == ErrorType.HttpError)
            {
                pageUriString = Constants.httpErrorPageFullUri;
            }
            else
            {
                pageUriString = Constants.systemErrorPageFullUri;
            }

            var errorStr = UriParametersGen.ToString(error);
            pageUriString = string.Format("{0}?{1}={2}",pageUriString, Constants.paramsQueryKey ,Uri.EscapeDataString(errorStr) );
            


            return pageUriString;
        }

       /// <summary>
       /// Builds a fresh page on each call, so callers never share a page instance.
       /// </summary>
       public static Page GetPageFromError(WebError error)
        {
            Page page = null;
            if(error.ErrorType== ErrorType.HttpError )
            {
                page = new NoInternetHttpErrorPage();

            }
            else
            {
                page = new NoInternetWindowsSystemErrorPage();
            }

            return page;
        }


    }
}
