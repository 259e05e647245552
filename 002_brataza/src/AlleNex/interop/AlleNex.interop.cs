using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace AlleNex.interop {
    /// <summary>시스템에서 사용중이던 클래스 <c>UpdateStatus</c>입니다.</summary>
    [TypeIdentifier("D90D4F5E-F2A0-47C5-82EB-C46F89D1BFC5", "AlleNex.interop.UpdateStatus")]
    public enum UpdateStatus
    {
        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_IDLE</c>입니다.</summary>
        UPDATESTATUS_IDLE = 0,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_DOWNLOAD_PENDING</c>입니다.</summary>
        UPDATESTATUS_DOWNLOAD_PENDING = 1,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_DOWNLOADING</c>입니다.</summary>
        UPDATESTATUS_DOWNLOADING = 2,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_INSTALL_PENDING</c>입니다.</summary>
        UPDATESTATUS_INSTALL_PENDING = 3,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_INSTALLING</c>입니다.</summary>
        UPDATESTATUS_INSTALLING = 4,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_REBOOT_PENDING</c>입니다.</summary>
        UPDATESTATUS_REBOOT_PENDING = 5,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_CHECK_FOR_UPDATES</c>입니다.</summary>
        UPDATESTATUS_CHECK_FOR_UPDATES = 6,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_DM_DOWN</c>입니다.</summary>
        UPDATESTATUS_DM_DOWN = 7,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_IM_DOWN</c>입니다.</summary>
        UPDATESTATUS_IM_DOWN = 8,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_DMIM_DOWN</c>입니다.</summary>
        UPDATESTATUS_DMIM_DOWN = 9,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_DM_ERROR</c>입니다.</summary>
        UPDATESTATUS_DM_ERROR = 10,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_IM_ERROR</c>입니다.</summary>
        UPDATESTATUS_IM_ERROR = 11,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_DMIM_ERROR</c>입니다.</summary>
        UPDATESTATUS_DMIM_ERROR = 12,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_SELF_UPDATE</c>입니다.</summary>
        UPDATESTATUS_SELF_UPDATE = 13,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_SELF_UPDATE_PENDING</c>입니다.</summary>
        UPDATESTATUS_SELF_UPDATE_PENDING = 14,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_MAINTENANCE</c>입니다.</summary>
        UPDATESTATUS_MAINTENANCE = 15,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_INITIALIZING</c>입니다.</summary>
        UPDATESTATUS_INITIALIZING = 16,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_TERMINATING</c>입니다.</summary>
        UPDATESTATUS_TERMINATING = 17,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_TERMINATED</c>입니다.</summary>
        UPDATESTATUS_TERMINATED = 18,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_DOWNLOADING_SELF_UPDATE</c>입니다.</summary>
        UPDATESTATUS_DOWNLOADING_SELF_UPDATE = 19,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_NONE</c>입니다.</summary>
        UPDATESTATUS_NONE = 20,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_USERMODEINSTALL_PENDING</c>입니다.</summary>
        UPDATESTATUS_USERMODEINSTALL_PENDING = 21,

        /// <summary>시스템에서 사용중이던 상수 <c>UPDATESTATUS_USERMODEINSTALL_INSTALLING</c>입니다.</summary>
        UPDATESTATUS_USERMODEINSTALL_INSTALLING = 22,

    }

    // The updater's interface ids are not known here: the Guids below only name the types. With no
    // updater COM server, creating AutoUpdate fails and AlleNex logs it and reports no update.

    /// <summary>The interface <c>AutoUpdate</c> of the updater (CLSID 88847533-3EF4-4661-BCF5-86D88A025AC5).</summary>
    [ComImport()]
    [Guid("0873DAB5-C7D0-4ED6-9184-215BB625828F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier()]
    public interface AutoUpdate
    {
        void SetClientContext([In] uint clientId, [In] uint clientContext);
        void GetLastCheckForUpdate(out ulong lastCheckTime);
        void GetState(out uint status, out uint subStatus, out uint selfStatus);
        void EnumerateUpdates([In] uint flags, [MarshalAs(UnmanagedType.Interface)] out EnumUpdates enumerator);
    }

    /// <summary>The interface <c>EnumUpdates</c>: walks the updates one by one, null after the last.</summary>
    [ComImport()]
    [Guid("3AE3B9E1-BD3D-4B41-92C3-CC9DEB0FC10C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier()]
    public interface EnumUpdates
    {
        void Next([In] uint count, [MarshalAs(UnmanagedType.Interface)] out Update update, out uint fetched);
    }

    /// <summary>The interface <c>Update</c>: one available update of an application.</summary>
    [ComImport()]
    [Guid("C24F1C00-EE3F-4A42-9B57-6F34FAE0F3F3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier()]
    public interface Update
    {
        void GetName([MarshalAs(UnmanagedType.BStr)] out string name);
        void GetUpdateInfo(out uint appId, ref System.Guid updateNr, ref System.Guid updateRv, ref uint recNr, ref uint release, ref uint version, ref uint size, ref uint downloadSize);
    }
}
