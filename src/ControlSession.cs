/*
 * Runs the JSON-lines control link to the media gateway. Connect opens the link on a background
 * task and reports through the connected callback. Request stamps each request with a new sequence
 * id, queues a token and sends the serialized object. OnReceive parses each incoming line and
 * routes it by its Type field, and unmatched replies are looked up in the queue. m_nStat is
 * written both by callers and by the background and receive paths, and SetSessionEvent must run
 * before Connect because both callbacks are invoked without a null check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LogLib;
using CommonLib;
using CommonLib.IManager;
using NetworkLib;

namespace DllMediaMan
{
    /// <summary>
    /// Receives the outcome of a connect attempt; an nErrCode of 0 means Open succeeded, and any
    /// other value leaves the session disconnected.
    /// </summary>
    delegate void DeleOnConnected(int nErrCode, BaseSession session);
    delegate void DeleOnDisConnected(BaseSession session);


    /// <summary>
    /// Each value is a distinct power of two.
    /// </summary>
    enum SESSION_TYPE : ushort
    {
        CONTROL = 1,
        LIVE = 2,
        PLAYBACK = 4,
        BACKUP = 16,
        LIVE_MULTICAST = 32,
        LIVE_MULTICAST2 = 64
    }

    /// <summary>
    /// A new session stays at STAT_INIT, the default, until Connect moves it to STAT_CONNECTING.
    /// </summary>
    enum SESSION_STAT
    {        
        STAT_INIT = 0,
        STAT_CONNECTING,
        STAT_CONNECTED,
        STAT_DISCONNECTING,
        STAT_DISCONNECTED
    }
    
    /// <summary>
    /// The control connection to the media gateway, one JSON object a line each way. A line whose Type
    /// is EventObj or MediaObj goes to that callback; any other is a reply, matched to its pending
    /// request by sequence id and command.
    /// </summary>
    class ControlSession : BaseSession
    {
        private Func<RequestObj, int> m_OnResponse;
        private Func<EventObj, int> m_OnEvent;
        private Func<MediaObj, int> m_OnMedia;
        private DeleOnConnected m_OnConnected;
        private DeleOnDisConnected m_OnDisConnected;

        private RequestQueue m_reqQueue = new RequestQueue();
        private SESSION_STAT m_nStat;
        private string m_strAddress;
        private ushort m_nPort;
        /// <summary>
        /// Starts at 0, so the first request gets sequence id 1; the counter is unsigned and wraps
        /// on overflow.
        /// </summary>
        private uint m_nLastSeqID;

        public bool IsConnected
        {
            get { return m_nStat == SESSION_STAT.STAT_CONNECTED; }
        }

        /// <summary>
        /// Only the three message callbacks are kept; OnReceive calls one of them for every parsed
        /// line.
        /// </summary>
        public ControlSession(STREAM_TYPE nStreamType, Guid guidFirst, Guid guidSecond, Func<RequestObj, int> onResponse, Func<EventObj, int> onEvent, Func<MediaObj, int> onMedia)
        {
            m_OnResponse = onResponse;
            m_OnEvent = onEvent;
            m_OnMedia = onMedia;
        }

        public void SetSessionEvent(DeleOnConnected onConnected, DeleOnDisConnected onDisConnected)
        {
            m_OnConnected = onConnected;
            m_OnDisConnected = onDisConnected;
        }

        /// <summary>
        /// bUseHostName picks which of the two strings is kept as the target.
        /// </summary>
        public void SetConnectionInfo(string strAddress, string strHostName, ushort nPort, bool bUseHostName)
        {
            m_strAddress = bUseHostName ? strHostName : strAddress;
            m_nPort = nPort;
        }

        /// <summary>
        /// Connects in the background and reports the result through DeleOnConnected.
        /// </summary>
        public void Connect(string strAddress, ushort nPort)
        {
            // These values replace whatever SetConnectionInfo stored.
            m_strAddress = strAddress;
            m_nPort = nPort;
            // The state is set before the task starts, so IsConnected reads false for the whole
            // attempt.
            m_nStat = SESSION_STAT.STAT_CONNECTING;

            // Open runs on a pool thread, so Connect returns at once and the result arrives only
            // through m_OnConnected.
            Task.Run(() =>
            {
                int nErrCode = Open(m_strAddress, m_nPort);
                m_nStat = nErrCode == 0 ? SESSION_STAT.STAT_CONNECTED : SESSION_STAT.STAT_DISCONNECTED;
                m_OnConnected(nErrCode, this);
            });
        }

        public void DisConnect(bool bWait)
        {
            // Only a connected session moves to STAT_DISCONNECTING, but Close is called in every
            // state.
            if (m_nStat == SESSION_STAT.STAT_CONNECTED)
            {
                m_nStat = SESSION_STAT.STAT_DISCONNECTING;
            }
            Close(bWait);
        }

        public int Request(RequestObj ReqObj)
        {
            // Nothing is queued or sent unless the session is connected.
            if (!IsConnected)
            {
                return (int)RES_CODE.RES_FAIL;
            }

            // Interlocked keeps ids unique when several threads send at once.
            ReqObj.m_nSeqID = Interlocked.Increment(ref m_nLastSeqID);
            // The token is queued before Send so that a fast reply still finds its pending entry.
            m_reqQueue.PushRequest(new ReqToken { m_nSeqID = ReqObj.m_nSeqID, m_nCommand = ReqObj.m_nCommand, m_ReqObj = ReqObj });
            Send(JsonConvert.SerializeObject(ReqObj));
            return (int)RES_CODE.RES_SUCCESS;
        }

        protected override void OnReceive(string strLine)
        {
            JObject jMessage = JObject.Parse(strLine);
            // A line without a Type field yields null and falls to the default branch as a reply.
            switch ((string)jMessage["Type"])
            {
                case nameof(EventObj):
                    m_OnEvent(jMessage.ToObject<EventObj>());
                    break;
                case nameof(MediaObj):
                    m_OnMedia(jMessage.ToObject<MediaObj>());
                    break;
                default:
                    RequestObj ResObj = jMessage.ToObject<RequestObj>();
                    // Matches on both sequence id and command; the lookup also drops expired
                    // tokens it passes.
                    ReqToken token = m_reqQueue.PopRequest(ResObj.m_nSeqID, ResObj.m_nCommand);
                    if (token == null)
                    {
                        LogManager.OutputDebugString(ETraceLevel.LogError, this, string.Format("[{0}] No pending request", ResObj.m_nSeqID));
                        break;
                    }
                    // The result is copied onto the caller's own request object, so anyone holding
                    // that reference sees the reply.
                    token.m_ReqObj.m_nResCode = ResObj.m_nResCode;
                    token.m_ReqObj.m_strData = ResObj.m_strData;
                    m_OnResponse(token.m_ReqObj);
                    break;
            }
        }

        protected override void OnClosed()
        {
            m_nStat = SESSION_STAT.STAT_DISCONNECTED;
            m_OnDisConnected(this);
        }
    }
}
