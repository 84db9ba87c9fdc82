using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace NetworkLib
{
    /// <summary>
    /// TCP client session carrying text lines. A receive thread hands each line to OnReceive and calls
    /// OnClosed when the connection ends.
    /// </summary>
    public abstract class BaseSession : IDisposable
    {
        private TcpClient m_tcpClient;
        private StreamWriter m_streamWriter;
        private Thread m_threadRecv;

        protected abstract void OnReceive(string strLine);
        protected abstract void OnClosed();

        /// <summary>
        /// Returns 0, or the socket error code when the connection fails.
        /// </summary>
        protected int Open(string strAddress, ushort nPort)
        {
            TcpClient tcpClient = new TcpClient();
            try
            {
                tcpClient.Connect(strAddress, nPort);
            }
            catch (SocketException ex)
            {
                tcpClient.Dispose();
                return ex.ErrorCode;
            }

            m_tcpClient = tcpClient;
            m_streamWriter = new StreamWriter(tcpClient.GetStream()) { AutoFlush = true };
            m_threadRecv = new Thread(Receive) { IsBackground = true };
            m_threadRecv.Start(new StreamReader(tcpClient.GetStream()));
            return 0;
        }

        private void Receive(object reader)
        {
            try
            {
                string strLine;
                while ((strLine = ((StreamReader)reader).ReadLine()) != null)
                {
                    OnReceive(strLine);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            OnClosed();
        }

        protected void Send(string strLine)
        {
            lock (m_streamWriter)
            {
                m_streamWriter.WriteLine(strLine);
            }
        }

        /// <summary>
        /// Closes the connection; with bWait, returns only after the receive thread has ended, so a
        /// call from that thread must pass false.
        /// </summary>
        protected void Close(bool bWait)
        {
            if (m_tcpClient == null)
            {
                return;
            }
            m_tcpClient.Close();
            m_tcpClient = null;

            if (bWait)
            {
                m_threadRecv.Join();
            }
        }

        public void Dispose()
        {
            Close(true);
        }
    }
}
