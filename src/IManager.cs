/*
 * Joins callers to managers: the caller hands an IManInput to a manager, a sink stores itself in
 * the input's Sink property, and the caller then sends requests through that sink. BaseMan states
 * what each manager must provide and keeps a list of added sinks.
 */
using System.Collections.Generic;

namespace CommonLib.IManager
{
    public delegate void DeleOnResponse(RequestObj ResObj);

    /// <summary>
    /// Handed in by the caller. The manager joins a sink to it, and the caller sends requests through
    /// that sink.
    /// </summary>
    public interface IManInput
    {
        MAN_TYPE ManType { get; }
        IManInputSink Sink { get; set; }
    }

    public abstract class IManInputSink
    {
        protected MAN_TYPE m_nManType;
        protected MAN_TYPE m_nDestManType;
        protected BaseMan m_BaseMan;

        public abstract int Request(ref RequestObj ReqObj);

        public int AcceptInput(IManInput Input)
        {
            // Replaces any sink already set, so an input points at one sink at a time.
            Input.Sink = this;
            return (int)RES_CODE.RES_SUCCESS;
        }
    }

    public abstract class BaseMan
    {
        /// <summary>
        /// Every added sink is kept, duplicates included; nothing here removes one.
        /// </summary>
        private List<IManInputSink> m_lstInputSink = new List<IManInputSink>();

        public abstract int StartService();
        public abstract int StopService();
        public abstract int AcceptInput(IManInput Input);
        public abstract int Request(ref RequestObj ReqObj);
        public abstract int OnResponse(RequestObj ResObj);
        public abstract int OnEvent(EventObj EvtObj);
        public abstract int OnMedia(MediaObj MedObj);

        public void AddInputSink(IManInputSink sink)
        {
            m_lstInputSink.Add(sink);
        }
    }
}
