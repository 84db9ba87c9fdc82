/*
 * Holds a result code and a list of BaseObj items from a gateway reply.
 */
using System.Collections.Generic;
using CommonLib;

namespace DllMediaMan
{
    public class MGHttpResponse
    {
        private RES_CODE m_nResCode;

        public RES_CODE ResCode
        {
            get { return m_nResCode; }
            set { m_nResCode = value; }
        }

        /// <summary>
        /// Reads the list's count, so it throws if Data has been set to null.
        /// </summary>
        public int DataCount
        {
            get { return m_lstData.Count; }
        }
        public List<BaseObj> Data
        {
            get { return m_lstData; }
            set { m_lstData = value; }
        }

        private List<BaseObj> m_lstData = new List<BaseObj>();

        public MGHttpResponse()
        {
            
        }
    }
}
