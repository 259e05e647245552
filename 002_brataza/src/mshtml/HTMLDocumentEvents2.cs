/*
 * The MSHTML document event source (HTMLDocumentEvents2) and its event interface, with the click
 * and mouse-up events GetStartedPage listens to and the readystatechange event IECompatibleChecker
 * waits on. Handlers are joined to a live document through ComAwareEventInfo, which advises the
 * document's connection point for this source interface.
 */
using System.Runtime.InteropServices;

namespace mshtml {

    /// <summary>The type <c>HTMLDocumentEvents2_onmouseupEventHandler</c>.</summary>
    public delegate void HTMLDocumentEvents2_onmouseupEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>The source interface <c>HTMLDocumentEvents2</c>.</summary>
    [ComImport()]
    [Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocumentEvents2
    {
        [DispId(-600)]
        bool onclick([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

        [DispId(-607)]
        void onmouseup([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

        [DispId(-609)]
        void onreadystatechange([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
    }

    /// <summary>The event interface <c>HTMLDocumentEvents2_Event</c>.</summary>
    [ComEventInterface(typeof(HTMLDocumentEvents2), typeof(HTMLDocumentEvents2))]
    [ComVisible(false)]
    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onclickEventHandler onclick;
        event HTMLDocumentEvents2_onmouseupEventHandler onmouseup;
        event HTMLDocumentEvents2_onreadystatechangeEventHandler onreadystatechange;
    }
}
