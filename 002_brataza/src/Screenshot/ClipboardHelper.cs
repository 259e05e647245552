/*
 * Puts text, HTML, files and images on the Windows clipboard and reads text and HTML back. Each
 * clipboard access runs on its own STA thread. Writes build a DataObject and hand it to DoCopy,
 * which starts the thread and returns without waiting. Reads wait up to one second for their
 * thread before returning what it collected. HTML is first wrapped into the CF_HTML layout by
 * ConvertToWindowsFormat, whose header offsets are UTF-8 byte counts from GetByteCount, and
 * SetText and SetHtml can raise ClipboardChanged before the copy starts.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Windows;

namespace brataza.Screenshot
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// One-character buffer that GetByteCount refills for each character to get its UTF-8 byte
        /// count. Being static, it is shared by all calls.
        /// </summary>
        private static readonly char[] _charBuffer = new char[1];

        /// <summary>
        /// Markers around the copied fragment in CF_HTML. They are searched for in the HTML given
        /// to SetHtml and in HTML read back from the clipboard.
        /// </summary>
        private const string StartFragment = "<!--StartFragment-->";

        private const string EndFragment = "<!--EndFragment-->";

        /// <summary>
        /// CF_HTML description header. Each placeholder is nine characters long, the same length as
        /// the nine-digit offset that replaces it. The selection reuses placeholders 3 and 4, so it
        /// covers the same range as the fragment.
        /// </summary>
        private const string Header =
          "Version:0.9      \r\nStartHTML:<<<<<<<<1      \r\nEndHTML:<<<<<<<<2      \r\nStartFragment:<<<<<<<<3      \r\nEndFragment:<<<<<<<<4      \r\nStartSelection:<<<<<<<<3      \r\nEndSelection:<<<<<<<<4";

        /// <summary>
        /// 设置文本
        /// </summary>
        /// <param name="text">要设置的文本内容</param>
        /// <param name="notifyChange">是否触发改变</param>
        public static void SetText(string text, bool notifyChange)
        {
            var data = new DataObject( );
            // Listeners receive the new text before the data is placed, and the copy itself
            // happens later on another thread.
            if ( notifyChange )
            {
                ClipboardChanged?.Invoke(null, text);
            }
            // Both the Unicode and the ANSI text formats are set, so a reader of either format
            // finds the text.
            data.SetData(DataFormats.UnicodeText, text);
            data.SetData(DataFormats.Text, text);
            DoCopy(data);
        }

        /// <summary>
        /// 转换为Windows标准的html剪贴板格式
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private static string ConvertToWindowsFormat(string html)
        {
            // Header offsets count UTF-8 bytes, as CF_HTML defines them, which is why GetByteCount
            // is used instead of string lengths; for example, é is one char but two bytes.
            StringBuilder clipboardString = new StringBuilder( );
            clipboardString.AppendLine(Header);
            clipboardString.AppendLine(@"<!DOCTYPE HTML  PUBLIC ""-//W3C//DTD HTML 4.0  Transitional//EN"">");

            // get positions of fragment and html markers
            int fragmentStart, fragmentEnd;

            int fragmentStartIdx = html.IndexOf(StartFragment, StringComparison.OrdinalIgnoreCase);
            int fragmentEndIdx = html.LastIndexOf(EndFragment, StringComparison.OrdinalIgnoreCase);

            int htmlOpenIdx = html.IndexOf("<html", StringComparison.OrdinalIgnoreCase);
            int htmlOpenEndIdx = htmlOpenIdx > -1 ? html.IndexOf('>', htmlOpenIdx) + 1 : -1;
            int htmlCloseStartIdx = html.LastIndexOf("</html", StringComparison.OrdinalIgnoreCase);

            if ( fragmentStartIdx < 0 && fragmentEndIdx < 0 )
            { // no fragment or html markers => add them around entire given html
                int bodyOpenIdx = html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
                int bodyOpenEndIdx = bodyOpenIdx > -1 ? html.IndexOf('>', bodyOpenIdx) + 1 : -1;
                if ( htmlOpenIdx < 0 && bodyOpenEndIdx < 0 )
                { // no body or html tag => wrap all in body and html tags
                    clipboardString.Append(@"<html><body>");
                    clipboardString.Append(StartFragment);
                    fragmentStart = GetByteCount(clipboardString);
                    clipboardString.Append(html);
                    fragmentEnd = GetByteCount(clipboardString);
                    clipboardString.Append(EndFragment);
                    clipboardString.Append("</body></html>");
                }
                else
                {
                    // Everything before the content, through the end of the opening body tag or
                    // else the html tag, is copied unchanged. The markers go around the inner
                    // content, and the remainder, including the closing tags, follows after
                    // EndFragment.
                    int bodyCloseIdx = html.LastIndexOf("</body", StringComparison.OrdinalIgnoreCase);
                    if ( htmlOpenIdx < 0 )
                    {
                        clipboardString.Append(@"<html>");
                    }
                    else
                    {
                        clipboardString.Append(html, 0, htmlOpenEndIdx);
                    }
                    if ( bodyOpenEndIdx > -1 )
                    {
                        clipboardString.Append(
                            html,
                            htmlOpenIdx > -1 ? htmlOpenEndIdx : 0,
                            bodyOpenEndIdx - (htmlOpenIdx > -1 ? htmlOpenEndIdx : 0));
                    }
                    clipboardString.Append(StartFragment);
                    fragmentStart = GetByteCount(clipboardString);

                    // The content starts after the opening body tag, else after the opening html
                    // tag, else at 0. It ends at the closing body tag, else at the closing html
                    // tag, else at the end of the string.
                    int innerHtmlStartIdx = bodyOpenEndIdx > -1 ? bodyOpenEndIdx :
                                           htmlOpenEndIdx > -1 ? htmlOpenEndIdx : 0;
                    int innerHtmlEnd = bodyCloseIdx > -1 ? bodyCloseIdx :
                                        htmlCloseStartIdx > -1 ? htmlCloseStartIdx : html.Length;
                    clipboardString.Append(html, innerHtmlStartIdx, innerHtmlEnd - innerHtmlStartIdx);

                    fragmentEnd = GetByteCount(clipboardString);

                    clipboardString.Append(EndFragment);
                    if ( innerHtmlEnd < html.Length )
                    {
                        clipboardString.Append(html, innerHtmlEnd, html.Length - innerHtmlEnd);
                    }
                    // </html> is added only when the input had no closing html tag, so an input
                    // with only body tags gets both the opening and the closing html tag.
                    if ( htmlCloseStartIdx < 0 )
                    {
                        clipboardString.Append(@"</html>");
                    }
                }
            }
            else
            { // fragment tags exists, use them to calculate fragments indexes for html markers
                if ( htmlOpenIdx < 0 )
                {
                    clipboardString.Append(@"<html>");
                }
                // fragmentOffset is the byte count written before the input. Marker positions
                // found in html are turned into offsets in the full string by counting on from it.
                int fragmentOffset = GetByteCount(clipboardString);
                clipboardString.Append(html);

                fragmentStart = fragmentOffset + GetByteCount(clipboardString, fragmentOffset,
                            fragmentOffset + fragmentStartIdx) + StartFragment.Length;
                fragmentEnd = fragmentOffset + GetByteCount(clipboardString, fragmentOffset,
                            fragmentOffset + fragmentEndIdx);
                if ( htmlCloseStartIdx < 0 )
                {
                    clipboardString.Append(@"</html>");
                }
            }
            // Each Replace is limited to the first Header.Length characters, so the HTML itself is
            // never changed. D9 pads to nine digits, for example 105 becomes 000000105, which
            // keeps every offset computed earlier valid. EndHTML is the byte count of the whole
            // result.
            clipboardString.Replace("<<<<<<<<1", Header.Length.ToString("D9"), 0, Header.Length);
            clipboardString.Replace("<<<<<<<<2", GetByteCount(clipboardString).ToString("D9"), 0, Header.Length);
            clipboardString.Replace("<<<<<<<<3", fragmentStart.ToString("D9"), 0, Header.Length);
            clipboardString.Replace("<<<<<<<<4", fragmentEnd.ToString("D9"), 0, Header.Length);

            return clipboardString.ToString( );
        }

        /// <summary>
        /// 获取指定范围的字节数
        /// </summary>
        /// <param name="sb">string builder</param>
        /// <param name="start">从哪个位置开始</param>
        /// <param name="end">到哪个位置截至（负数表示直到结束）</param>
        /// <returns>字节数</returns>
        private static int GetByteCount(StringBuilder sb, int start = 0, int end = -1)
        {
            int count = 0;
            // A negative end means up to the builder's length. For example, aé counted from 0
            // gives 1 + 2 = 3.
            end = end > -1 ? end : sb.Length;
            for ( int i = start; i < end; i++ )
            {
                _charBuffer[0] = sb[i];
                // Each half of a surrogate pair counts 2 of the pair's 4 UTF-8 bytes.
                count += char.IsSurrogate(sb[i]) ? 2 : Encoding.UTF8.GetByteCount(_charBuffer);
            }
            return count;
        }

        /// <summary>
        /// 设置Html
        /// </summary>
        /// <param name="clipboardHtml">剪切板html</param>
        /// <param name="plainText">内含文字</param>
        /// <param name="notifyChange">是否触发改变</param>
        public static void SetHtml(string clipboardHtml, string plainText, bool notifyChange)
        {
            // The HTML format gets the CF_HTML string, and the two text formats get plainText.
            var html = ConvertToWindowsFormat(clipboardHtml);
            if ( html != null )
            {
                if ( notifyChange )
                {
                    ClipboardChanged?.Invoke(null, plainText);
                }

                var data = new DataObject( );
                data.SetData(DataFormats.Html, html);
                data.SetData(DataFormats.UnicodeText, plainText);
                data.SetData(DataFormats.Text, plainText);
                DoCopy(data);
            }
        }

        /// <summary>
        /// Raised by SetText and SetHtml, with a null sender and the plain text, when notifyChange
        /// is true.
        /// </summary>
        public static event EventHandler<string> ClipboardChanged;

        /// <summary>
        /// Places the single path as a file-drop list of one entry.
        /// </summary>
        public static void CopyFile(string file)
        {
            var dataobject = new DataObject( );
            var StringList = new StringCollection( );
            StringList.Add(file);
            dataobject.SetFileDropList(StringList);
            DoCopy(dataobject);
        }

        /// <summary>
        /// Clipboard access needs an STA thread, so each copy runs on a new one. The method returns
        /// without waiting, and exceptions from starting the thread or from the copy are ignored.
        /// Passing true asks the clipboard to keep the data after the application exits.
        /// </summary>
        private static void DoCopy(DataObject data)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        Clipboard.SetDataObject(data, true);
                    }
                    catch ( Exception )
                    {
                        // ignored
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start( );
            }
            catch ( Exception )
            {
            }
        }



        /// <summary>
        /// Reads on a new STA thread and waits at most one second for it. text and result are
        /// whatever that thread has set by then: an empty string and false if it has not finished.
        /// </summary>
        public static bool TryGetText(out string text)
        {
            bool result = false;
            string content = string.Empty;
            Thread thread = new Thread(() =>
            {
                try
                {
                    content = Clipboard.GetText( );
                    result = true;
                }
                catch ( Exception )
                {
                    result = false;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start( );
            thread.Join(TimeSpan.FromSeconds(1));
            text = content;
            return result;
        }

        /// <summary>
        /// 删除Windows的相关html标签
        /// </summary>
        /// <param name="h"></param>
        /// <returns></returns>
        private static string RemoveWindowsTag(string h)
        {
            try
            {
                if ( string.IsNullOrEmpty(h) ) return string.Empty;
                // Returns the text between the first StartFragment and the first EndFragment. Any
                // exception, such as one from missing markers, gives an empty string.
                var begin = h.IndexOf(StartFragment) + StartFragment.Length;
                var end = h.IndexOf(EndFragment);
                return h.Substring(begin, end - begin);
            }
            catch ( Exception )
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like TryGetText but returns the HTML fragment and the Unicode text. Success
        /// requires a non-empty fragment, so HTML without the fragment markers counts as a failure.
        /// </summary>
        public static bool TryGetHtml(out string html, out string plainText)
        {
            bool result = false;
            string content = string.Empty;
            string contentStr = string.Empty;
            Thread thread = new Thread(() =>
            {
                try
                {
                    content = RemoveWindowsTag(Clipboard.GetText(TextDataFormat.Html));
                    contentStr = Clipboard.GetText(TextDataFormat.UnicodeText);
                    result = !string.IsNullOrEmpty(content);
                }
                catch ( Exception )
                {
                    content = string.Empty;
                    contentStr = string.Empty;
                    result = false;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start( );
            thread.Join(TimeSpan.FromSeconds(1));
            html = content;
            plainText = contentStr;
            return result;
        }

        public static void SetImage(string fileLocation)
        {

            var dataobject = new DataObject( );
            // An invalid location can throw here, on the caller's thread, before any copy thread
            // starts.
            var image = new System.Windows.Media.Imaging.BitmapImage(new Uri(fileLocation));
            // Frozen, so that the copy thread may read it.
            image.Freeze( );
            dataobject.SetImage(image);
            DoCopy(dataobject);

        }
    }
}
