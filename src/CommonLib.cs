using System;

namespace CommonLib
{
    public enum RES_CODE
    {
        RES_SUCCESS = 0,
        RES_FAIL
    }

    public enum MODEL_TYPE
    {
        TERMINAL
    }

    public enum STREAM_TYPE
    {
        HEAD
    }

    public enum MAN_TYPE
    {
        SYSTEM,
        IT_SYSTEM
    }

    public enum CHANNEL_TYPE
    {
        INVALID
    }

    public enum REQ_TYPE
    {
        CONFIG,
        PLAYBACK_DOWNLOAD,
        PLAYBACK_EXPORT,
        FWUPDATE_RX
    }

    public enum FWUPDATE_RX_TYPE : ushort
    {
        SET_REQUEST_UPGRADE = 1,
        SET_NOTIFY_UPGRADE_STATE,
        SET_REQUEST_UPLOAD
    }

    /// <summary>
    /// What the terminal and the gateway exchange, each with one data payload.
    /// </summary>
    public class BaseObj
    {
        public string m_strData;
    }

    public class RequestObj : BaseObj
    {
        public REQ_TYPE m_nCommand;
        public ushort m_nSubCommand;
        public uint m_nSeqID;
        public int m_nParam;
        public RES_CODE m_nResCode;
    }

    public class EventObj : BaseObj
    {
    }

    public class MediaObj : BaseObj
    {
    }

    public static class CommUtil
    {
        private static MODEL_TYPE m_nModelType;

        public static void SetModelType(MODEL_TYPE nModelType)
        {
            m_nModelType = nModelType;
        }
    }

    public static class Win32API
    {
        /// <summary>
        /// Milliseconds since the system started, wrapping after about 49.7 days as the Win32 call does.
        /// </summary>
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount64;
        }
    }
}
