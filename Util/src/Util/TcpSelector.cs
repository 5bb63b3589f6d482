/*
 * Runs a TCP server polled from one thread: Start opens IPv4 and IPv6 listeners on one port, and
 * each Receive call waits briefly with Socket.Select, accepts pending connections and reads ready
 * clients. Callers know clients only by integer session ids, which count up from 1 after each
 * Start and are reported through onConnect, onDataReceive and onDisconnect. Send and Broadcast
 * write to sessions by id, and Dispose closes every socket, fires onShutDown, then clears all
 * handler lists. Start must run before Receive or Dispose, since both use the listener list it
 * creates.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Util
{
    public class TcpSelector : System.IDisposable
    {
        const int MAX_BUFFER_LENGTH = 64 * 1024;
        List<Session> m_sessions = new List<Session>();
        List<Socket> m_listenSockets;
        /// <summary>
        /// One buffer serves every read; each read is copied into a new array before handlers see
        /// it, so handlers may keep what they receive.
        /// </summary>
        byte[] m_readBuffer = new byte[MAX_BUFFER_LENGTH];
        int m_uniqueId = 0;

        public Param2Actions<int, byte[]> onDataReceive = new Param2Actions<int, byte[]>();
        public Param1Actions<int> onConnect = new Param1Actions<int>();
        public Param1Actions<int> onDisconnect = new Param1Actions<int>();
        public ParamActions onShutDown = new ParamActions();

        public void Start(int port)
        {
            m_listenSockets = new List<Socket>();

            var listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_listenSockets.Add(listenSocket);
            listenSocket.Bind(new IPEndPoint(IPAddress.Any, port));
            listenSocket.Listen(10);

            var listenSocketV6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
            m_listenSockets.Add(listenSocketV6);
            listenSocketV6.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
            listenSocketV6.Listen(10);

            m_uniqueId = 0;
        }

        public void Dispose()
        {
            for (int i = 0; i < m_sessions.Count; i++)
            {
                m_sessions[i].socket.Close();
            }
            m_sessions.Clear();
            for (int i = 0; i < m_listenSockets.Count; i++)
            {
                m_listenSockets[i].Close();
            }
            m_listenSockets.Clear();

            onShutDown.Fire();
            onDataReceive.Clear();
            onConnect.Clear();
            onDisconnect.Clear();
            onShutDown.Clear();
        }

        public void Receive()
        {
            if (m_listenSockets.Count <= 0) return;
            List<Socket> readset = new List<Socket>(m_sessions.Count + m_listenSockets.Count);
            readset.AddRange(m_listenSockets);
            m_sessions.ForEach(it => readset.Add(it.socket));

            // Select trims the list to sockets ready to read; its timeout is in microseconds, so
            // the call returns almost at once when nothing is pending.
            Socket.Select(readset, null, null, 30);

            for (int i = 0; i < readset.Count; i++)
            {
                Socket dataSocket = readset[i];
                // A readable listener signals a pending connection.
                if (m_listenSockets.Contains(dataSocket))
                {
                    var session = new Session
                    {
                        socket = dataSocket.Accept(),
                        uniqueId = ++m_uniqueId
                    };
                    m_sessions.Add(session);
                    onConnect.Fire(session.uniqueId);
                }
                else
                {
                    try
                    {
                        // TCP delivers a byte stream, so one callback may carry part of a message
                        // or several messages.
                        int received = dataSocket.Receive(m_readBuffer);
                        if (received > 0)
                        {
                            var newdata = new byte[received];
                            Array.Copy(m_readBuffer, newdata, received);
                            var session = m_sessions.Find(it => it.socket == dataSocket);
                            if (session != null)
                            {
                                onDataReceive.Fire(session.uniqueId, newdata);
                            }
                        }
                        else
                        {
                            // Zero bytes means the peer closed the connection.
                            Disconnect(dataSocket);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any receive failure is written to the console and handled as a
                        // disconnect.
                        Console.WriteLine(ex.Message);
                        Disconnect(dataSocket);
                    }
                }
            }
        }

        void Disconnect(Socket dataSocket)
        {
            // onDisconnect fires before the socket closes, and the socket is closed even when no
            // session matches.
            var index = m_sessions.FindIndex(it => it.socket == dataSocket);
            if (index >= 0)
            {
                Session session = m_sessions[index];
                m_sessions.RemoveAt(index);
                onDisconnect.Fire(session.uniqueId);
            }
            dataSocket.Close();
        }

        public void Broadcast(Byte[] data, params int[] exceptSessions)
        {
            for (int i = 0; i < m_sessions.Count; i++)
            {
                // Sessions whose id appears in exceptSessions are skipped.
                if (Array.Exists(exceptSessions, it => it == m_sessions[i].uniqueId) == false)
                {
                    m_sessions[i].socket.Send(data);
                }
            }
        }

        public void Send(int session, byte[] data)
        {
            // An unknown session id is ignored.
            var index = m_sessions.FindIndex(it => it.uniqueId == session);
            if (index >= 0)
            {
                m_sessions[index].socket.Send(data);
            }
        }

        class Session
        {
            public int uniqueId;
            public Socket socket;
        }
    }
}
