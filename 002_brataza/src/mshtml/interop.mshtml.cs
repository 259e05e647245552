/*
 * Declares a minimal set of MSHTML document, element and event COM types under their registered
 * GUIDs, each marked TypeIdentifier so the runtime can treat it as equivalent to the same type
 * declared elsewhere. The interfaces are IDispatch-based, so each property call is routed by its
 * DispId rather than by member order. An event object leads to its source element through
 * srcElement, and that element can be cast to HTMLAnchorElement to read anchor properties. The two
 * delegates give the managed shape of click and readystatechange handlers, and only the click
 * handler returns a bool.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace mshtml {

    /// <summary>The type <c>HTMLDocumentEvents2_onclickEventHandler</c>.</summary>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_onclickEventHandler")]
    public delegate bool HTMLDocumentEvents2_onclickEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>The type <c>HTMLDocumentEvents2_onreadystatechangeEventHandler</c>.</summary>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_onreadystatechangeEventHandler")]
    public delegate void HTMLDocumentEvents2_onreadystatechangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>The interface <c>IHTMLDocument</c>.</summary>
    [ComImport()]
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface IHTMLDocument
    {
    }

    /// <summary>The interface <c>IHTMLDocument2</c>.</summary>
    [ComImport()]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    // Only the used members are declared, so calls go by DispId, not by vtable slot.
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface IHTMLDocument2 : mshtml.IHTMLDocument
    {
        /// <summary>The property <c>readyState</c>.</summary>
        /// <dispId>1018</dispId>
        [DispId(1018)]
        string readyState {
            // The method body is supplied by the runtime's COM call, and BStr marshaling turns the
            // returned COM string into a managed string.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1018)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>The property <c>url</c>.</summary>
        /// <dispId>1025</dispId>
        [DispId(1025)]
        string url {
            // Getter and setter share DispId 1025, so both reach the same COM property.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1025)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The managed string is sent to COM as an incoming BStr.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1025)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    /// <summary>The interface <c>IHTMLEventObj</c>.</summary>
    [ComImport()]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface IHTMLEventObj
    {
        /// <summary>The property <c>srcElement</c>.</summary>
        /// <dispId>1001</dispId>
        [DispId(1001)]
        mshtml.IHTMLElement srcElement {
            // IHTMLElement declares no members here, so callers must cast the result to a richer
            // interface such as HTMLAnchorElement, which asks the COM object for that interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>The property <c>returnValue</c>.</summary>
        /// <dispId>1007</dispId>
        [DispId(1007)]
        object returnValue {
            // Struct marshaling of an object carries it as a VARIANT, so any COM value type can
            // come back.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1007)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            // Whatever managed value is set is likewise sent to COM as a VARIANT.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1007)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    /// <summary>The interface <c>IHTMLElement</c>.</summary>
    [ComImport()]
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface IHTMLElement
    {
    }

    /// <summary>The interface <c>HTMLAnchorElement</c>.</summary>
    [ComImport()]
    [Guid("3050F502-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface HTMLAnchorElement
    {
        /// <summary>The property <c>outerHTML</c>.</summary>
        /// <dispId>-2147417084</dispId>
        [DispId(-2147417084)]
        string outerHTML {
            // Read-only here: only a getter is declared.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(-2147417084)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>The property <c>href</c>.</summary>
        /// <dispId>0</dispId>
        [DispId(0)]
        string href {
            // DispId 0 is the IDispatch default-member id, so href is the element's default value.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>The property <c>target</c>.</summary>
        /// <dispId>1003</dispId>
        [DispId(1003)]
        string target {
            // Read-only here, returned as a BStr converted to a managed string.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

}
