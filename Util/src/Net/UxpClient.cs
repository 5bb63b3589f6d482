/*
 * Runs one UXP session over UDP as a client. Start sets up the UxpOnUdp with a sync value, gives
 * it this object as its send and receive handlers, and opens a UDP socket connected to the server.
 * Update must be called periodically: it reads pending datagrams and passes those whose sync
 * matches to the session. It then advances the session's clock and returns the messages decoded in
 * __OnReceive. A link close reaches the callback given to Start, and Stop closes both the socket
 * and the session.
 */
using System.Net.Sockets;
using System.Net;
using Util;
using System;
using System.IO;
using System.Collections.Generic;

namespace Net
{
    public class UxpClient : UdpWorker, ISendImpl, IRecvImpl
    {
        /// <summary>
        /// uxp下send socket地址
        /// </summary>
        AddressFamily m_family;
        /// <summary>
        /// uxp实现
        /// </summary>
        UxpOnUdp m_uxp = new UxpOnUdp();
        /// <summary>
        /// 接收的消息
        /// </summary>
        DoubleBuffer<object> m_data = new DoubleBuffer<object>();
        /// <summary>
        /// send socket
        /// </summary>
        Socket m_socket;
        /// <summary>
        /// Datagrams gathered by the inherited Receive in Update; cleared on each Start.
        /// </summary>
        List<DagramPackage> m_totalReceive = new List<DagramPackage>();

        /// <summary>
        /// 获取uxp的连接信息
        /// </summary>
        public HelpInfo helpInfo { get { return m_uxp.GetUxp().help; } }

        /// <summary>
        /// uxp的连接超过关闭执行
        /// </summary>
        Action<ReasonType> m_closeWhenExcept;

        /// <summary>
        /// The family is used for the socket created in Start; it defaults to IPv4.
        /// </summary>
        public UxpClient(AddressFamily family = AddressFamily.InterNetwork)
        {
            m_family = family;
        }

        /// <summary>
        /// 连接到服务器
        /// </summary>
        /// <param name="endport">服务器地址</param>
        /// <param name="closeWhenExcept">连接异常回调</param>
        /// <param name="analyze"></param>
        public void Start(uint sync, IPEndPoint endport, Action<ReasonType> closeWhenExcept,
            bool analyze = false)
        {
            m_closeWhenExcept = closeWhenExcept;

            // Drops messages and datagrams left over from an earlier session.
            m_data.Clear();
            m_totalReceive.Clear();
            //作为客户端使用 后面两个参数毫无例外保持一致
            m_uxp.Initialize(sync, -1, 15, analyze);
            m_uxp.Start(endport, this, this);

            //关闭原有的socket
            Close();
            m_socket = new Socket(m_family, SocketType.Dgram, ProtocolType.Udp);
            // Connecting the UDP socket fixes the server as its default peer, so __Send can call
            // Send without an address.
            m_socket.Connect(endport);
        }
        /// <summary>
        /// 检测连接与解除uxp的实现
        /// </summary>
        public void Stop()
        {
            Close();
            m_uxp.Close(false, ReasonType.Norm);
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        void Close()
        {
            if (m_socket != null)
            {
                m_socket.Close();
                m_socket = null;
            }
        }

        #region ISendImpl, IRevcImpl
        public void __Send(byte[] data, int size, object user)
        {
            try
            {
                // A short send is logged; if called after Stop, m_socket is null and the exception
                // is caught and logged.
                if (m_socket.Send(data, size, SocketFlags.None) != size)
                {
                    Logger.Instance.Error("SEND DATA ERROR !!!!!!!!!!!!", null);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e.Message, e);
            }
        }

        public void __SendTtsOut(object user)
        {
            // The user object is cast to the session, which is closed with the Timeout reason.
            var uxp = (user as UxpOnUdp);
            uxp.Close(false, ReasonType.Timeout);
        }

        void IRecvImpl.__OnReceive(UxpOnUdp token, Stream stream)
        {
            // The payload is decoded through NetHelper, and a null result is not queued.
            using (CodeStream code = new CodeStream(stream))
            {
                var proto = NetHelper.Decode(code);
                if (proto != null)
                {
                    m_data.Add(proto);
                }
            }
        }

        void IRecvImpl.__OnLinkClose(UxpOnUdp session, ReasonType reason)
        {
            if (m_closeWhenExcept != null) m_closeWhenExcept(reason);
        }
        #endregion

        public void Send(byte[] data, int offset, int size)
        {
            m_uxp.Send(data, offset, size);
        }

        public void Send(BlockStream bs)
        {
            m_uxp.Send(bs);
        }

        public IList<object> Update(long currentTimeMs)
        {
            Receive(m_socket, m_totalReceive);

            for (int i = 0; i < m_totalReceive.Count; i++)
            {
                DagramPackage data = m_totalReceive[i];
                // For Start(7, ...), datagrams whose sync decodes to 7 go to Input; any other
                // datagram is disposed.
                var sync = Uxp.DecodeSync(data.mtu.buffer);
                if (sync == m_uxp.SYNC)
                {
                    m_uxp.Input(data.mtu);
                }
                else
                {
                    data.mtu.Dispose();
                }
            }

            // The session advances with the caller's time in milliseconds, after this call's
            // datagrams are fed in.
            m_uxp.Update(currentTimeMs);

            return m_data.GetAndSwap();
        }

        public void ResetHelpInfo()
        {
            // Resets the statistics exposed through helpInfo.
            m_uxp.GetUxp().ResetHelpInfo();
        }
    }
}
