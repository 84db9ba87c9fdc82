/*
 * Carries per-request options: a channel type, a flag to skip the response and a delay before the
 * next request; both constructors start the channel type at INVALID.
 */
using CommonLib;

namespace DllMediaMan
{
    public class ReqParam
    {
        public CHANNEL_TYPE m_nReqChannelType;

        public bool m_bSkipResponse;
        public int m_nNextReqDelay;

        public ReqParam()
        {
            m_bSkipResponse = false;
            m_nNextReqDelay = 0;

            m_nReqChannelType = CHANNEL_TYPE.INVALID;
        }

        public ReqParam(bool bSkipResponse, int nNextReqDelay)
        {
            m_bSkipResponse = bSkipResponse;
            m_nNextReqDelay = nNextReqDelay;

            m_nReqChannelType = CHANNEL_TYPE.INVALID;
        }
    }
}
