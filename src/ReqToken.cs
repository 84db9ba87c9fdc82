/*
 * Keeps the pending requests of the control session. Each token is stamped with a tick count when
 * it is created. PopRequest removes and returns the token whose sequence id and command match, and
 * on the way it drops older tokens that have outlived their timeout. PeekRequest collects pending
 * requests of one command, and every operation locks the list itself.
 */
using System.Collections.Generic;

using LogLib;
using CommonLib;

namespace DllMediaMan
{
    public class ReqToken
    {
        public uint m_nSeqID;
        public REQ_TYPE m_nCommand;
        public CommonLib.RequestObj m_ReqObj;
        /// <summary>
        /// The initializer runs when the token is built, so a token's age counts from just before
        /// its request is sent.
        /// </summary>
        public uint m_tRegTick = Win32API.GetTickCount();
    }

    class RequestQueue
    {        
        public int Count
        {
            get { return m_lstToken.Count; }
        }

        private List<ReqToken> m_lstToken = new List<ReqToken>();

        public RequestQueue()
        {
            
        }

        ~RequestQueue()
        {
            Clear();
        }

        public void Clear()
        {
            lock (m_lstToken)
            {
                m_lstToken.Clear();
            }
        }

        public void PushRequest(ReqToken token)
        {
            lock (m_lstToken)
            {
                m_lstToken.Add(token);
            }
        }

        /// <summary>
        /// Returns a new list holding the request objects, in queue order; the list is empty when
        /// nothing matches.
        /// </summary>
        public List<RequestObj> PeekRequest(REQ_TYPE nReqType)
        {
            List<RequestObj> lstReqList = new List<RequestObj>();

            lock (m_lstToken)
            {
                for (int i = 0; i < m_lstToken.Count; i++)
                {
                    ReqToken token = m_lstToken[i];
                    if (token.m_nCommand == nReqType)
                    {
                        lstReqList.Add(token.m_ReqObj);
                    }
                }
            }
            return lstReqList;
        }

        public ReqToken PopRequest(uint nSeqID, REQ_TYPE nCommand)
        {
            uint tCurTick = Win32API.GetTickCount();
            lock (m_lstToken)
            {
                for (int i = 0; i < m_lstToken.Count; i++)
                {
                    ReqToken reqToken = m_lstToken[i];
                    // A match is removed and returned before its age is checked, so a late reply
                    // still finds its token.
                    if (reqToken.m_nSeqID == nSeqID && reqToken.m_nCommand == nCommand)
                    {
                        m_lstToken.RemoveAt(i);
                        return reqToken;
                    }
                    
                    // The age limits are in milliseconds: 140 seconds by default. For example, a
                    // token stamped at tick 1000 and checked at tick 150000 is 149000 ms old,
                    // which exceeds 140000, so it is dropped.
                    int nTimeOut = 140 * 1000;
                    switch (reqToken.m_nCommand)
                    {
                        case REQ_TYPE.PLAYBACK_DOWNLOAD:        // 다운로드
                        case REQ_TYPE.PLAYBACK_EXPORT:          // 내보내기
                            nTimeOut = 600 * 1000;
                            break;
                        case REQ_TYPE.CONFIG:           // 환경설정. 외장HDD 검색
                            // 40 minutes, or 2,400,000 ms.
                            nTimeOut = 40 * 60 * 1000;
                            break;
                        case REQ_TYPE.FWUPDATE_RX:
                            // Only these three subcommands get the 10-minute limit; other firmware
                            // subcommands keep the default.
                            if (reqToken.m_ReqObj.m_nSubCommand == (ushort)FWUPDATE_RX_TYPE.SET_REQUEST_UPGRADE ||
                                reqToken.m_ReqObj.m_nSubCommand == (ushort)FWUPDATE_RX_TYPE.SET_NOTIFY_UPGRADE_STATE ||
                                reqToken.m_ReqObj.m_nSubCommand == (ushort)FWUPDATE_RX_TYPE.SET_REQUEST_UPLOAD)
                            {
                                nTimeOut = 10 * 60 * 1000;                                
                            }
                            break;
                    }
                    
                    // The unsigned difference of the ticks is the age, right across a wrap of
                    // the tick counter.
                    if (tCurTick - reqToken.m_tRegTick > nTimeOut)
                    {
                        m_lstToken.RemoveAt(i);
                        // Stepping back keeps the element that shifted into slot i from being
                        // skipped.
                        i--;
                    }
                }
            }
            // Reached only when nothing matches; tokens after a match are not checked for age
            // during that call.
            return null;
        }
    }
}
