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
}
