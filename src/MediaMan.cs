/*
 * Exposes the gateway control session to the manager framework. The constructor builds one
 * ControlSession and wires its callbacks to this object. Connect and Request turn the session's
 * asynchronous calls into blocking ones: each waits up to 20 seconds on its own ManualResetEvent,
 * and a callback sets that event. A single response event is shared by every synchronous request.
 * AcceptInput registers an input sink that routes requests back into Request.
 */
using System;

using System.Threading;
using LogLib;
using CommonLib;

namespace DllMediaMan
{
    public class MediaMan : IManager.BaseMan
    {        
        private IManager.IManInputSink m_ISystemSink;
        private ControlSession m_ctrlSess = null;

        private IManager.DeleOnResponse D_OnResponse;
        private string m_strMgAddress;
        private ushort m_nMgPort;

        /// <summary>
        /// Both events start signalled, so waiting before any Reset returns at once.
        /// </summary>
        private ManualResetEvent m_ManualResetEvent_Response;
        private ManualResetEvent m_ManualResetEvent_Connect;

        public MediaMan(IManager.DeleOnResponse responseCB, string strAddress, ushort nPort)
        {
            m_ManualResetEvent_Response = new ManualResetEvent(true);
            m_ManualResetEvent_Connect = new ManualResetEvent(true);

            CommUtil.SetModelType(MODEL_TYPE.TERMINAL);

            D_OnResponse = responseCB;

            m_ctrlSess = new ControlSession(STREAM_TYPE.HEAD, Guid.Empty, Guid.Empty, OnResponse, OnEvent, OnMedia);
            m_ctrlSess.SetSessionEvent(OnConnected, OnDisConnected);
            m_ctrlSess.SetConnectionInfo(strAddress, strAddress, nPort, false); 
        }

        /// <summary>
        /// The finalizer runs the same teardown as an explicit Release.
        /// </summary>
        ~MediaMan()
        {
            Release();
        }
        
        /// <summary>
        /// Each member is nulled after disposal, so a second call does nothing; after it, the other
        /// methods dereference null members.
        /// </summary>
        public void Release()
        {
            if (m_ManualResetEvent_Response != null)
            {
                m_ManualResetEvent_Response.Dispose();
                m_ManualResetEvent_Response = null;
            }

            if (m_ManualResetEvent_Connect != null)
            {
                m_ManualResetEvent_Connect.Dispose();
                m_ManualResetEvent_Connect = null;
            }

            if (m_ctrlSess != null)
            {
                m_ctrlSess.Dispose();
                m_ctrlSess = null;
            }
        }

        public bool IsConnected()
        {
            return m_ctrlSess.IsConnected;
        }

        public int Connect(string strAddress, ushort nPort)
        {
            // The event is reset before the old link is closed and the new attempt starts, so only
            // this attempt's callback releases the wait.
            m_ManualResetEvent_Connect.Reset();

            // Closes any previous link and waits for the close to finish.
            Disconnect();

            m_strMgAddress = strAddress;
            m_nMgPort = nPort;

            m_ctrlSess.Connect(m_strMgAddress, m_nMgPort);

            // A timeout is only logged; the return value is the same either way, so IsConnected
            // tells the outcome.
            if (m_ManualResetEvent_Connect.WaitOne(20000) == false)
            {
                LogManager.OutputDebugString(ETraceLevel.LogError, this, string.Format("[{0}] TimeOut", m_ManualResetEvent_Connect));
            }
            
            return (int)RES_CODE.RES_SUCCESS;
        }

        public int Disconnect()
        {
            m_ctrlSess.DisConnect(true);

            return (int)RES_CODE.RES_SUCCESS;
        }

        /// <summary>
        /// Sets the event whatever nErrCode is, so a failed attempt also ends the wait in Connect.
        /// </summary>
        private void OnConnected(int nErrCode, NetworkLib.BaseSession session)
        {
            m_ManualResetEvent_Connect.Set();
        }
        void OnDisConnected(NetworkLib.BaseSession session)
        {
        }


        public override int StartService()
        {
            return (int)RES_CODE.RES_SUCCESS;
        }

        public override int StopService()
        {
            return (int)RES_CODE.RES_SUCCESS;
        }

        public override int AcceptInput(IManager.IManInput Input)
        {
            MAN_TYPE nManType = Input.ManType;
            switch (nManType) 
            {
                case MAN_TYPE.SYSTEM:       // SYstemInputSink가 들어 왔을 때
                    {
                        // The sink keeps a reference to this manager and forwards its requests to
                        // Request.
                        m_ISystemSink = new ISystemInputSink(this);
                        AddInputSink(m_ISystemSink);
                        m_ISystemSink.AcceptInput(Input);
                    }
                    break;
                default:
                    return (int)RES_CODE.RES_FAIL;
            }
            return (int)RES_CODE.RES_SUCCESS;
        }

        public override int Request(ref RequestObj ReqObj)
        {
            // An m_nParam of 0 makes the call synchronous; any other value sends the request
            // without waiting for its reply.
            if (ReqObj.m_nParam == 0)
            {
                // The reset happens before sending, so a reply that arrives quickly cannot be
                // missed.
                m_ManualResetEvent_Response.Reset();
            }
            m_ctrlSess.Request(ReqObj);
            if (ReqObj.m_nParam == 0)
            {
                if (m_ManualResetEvent_Response.WaitOne(20000) == false)
                {
                    LogManager.OutputDebugString(ETraceLevel.LogError, this, string.Format("[{0}] TimeOut", m_ManualResetEvent_Response));                    
                }
            }
            else
            {
                // Non-waiting requests are spaced by a 100 ms pause instead.
                Thread.Sleep(100);
            }

            return (int)RES_CODE.RES_SUCCESS;
        }

        /// <summary>
        /// Runs on the session's receive path. The response callback is invoked before the event is
        /// set, so a synchronous Request returns only after that callback has run.
        /// </summary>
        public override int OnResponse(RequestObj ResObj)
        {
            D_OnResponse.Invoke(ResObj);

            if (ResObj.m_nParam == 0)
            {
                m_ManualResetEvent_Response.Set();
            }

            return (int)RES_CODE.RES_SUCCESS;
        }

        public override int OnEvent(EventObj EvtObj)
        {
            return (int)RES_CODE.RES_SUCCESS;
        }

        public override int OnMedia(MediaObj MedObj)
        {
            return (int)RES_CODE.RES_SUCCESS;
        }
    }

    class ISystemInputSink : IManager.IManInputSink
    {
        public ISystemInputSink(IManager.BaseMan baseMan)
        {
            m_nManType = MAN_TYPE.IT_SYSTEM;
            m_nDestManType = MAN_TYPE.SYSTEM;
            m_BaseMan = baseMan;
        }
        public override int Request(ref RequestObj ReqObj)
        {
            return m_BaseMan.Request(ref ReqObj);
        }
    }
}
