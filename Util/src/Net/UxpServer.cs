/*
 * Runs a UDP server that maps each sender endpoint to a pooled UxpOnUdp connection. Update reads
 * datagrams and routes each one by endpoint and by the sync value in its header, and only a packet
 * with sequence number 0 may open or replace a connection. It then ticks every connection and
 * returns the dispatches gathered since the previous call. The server is each connection's
 * ISendImpl, writing raw datagrams to the remote endpoint. It is also the IRecvImpl that decodes
 * delivered messages for IRecv, removes closed connections and pools them for TokenNew.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using physic;
using Util;
using System.IO;

namespace Net
{
	public class UxpServer : UdpWorker, ISendImpl, IRecvImpl
	{
		/// <summary>
		/// The socket is bound here already, and keepAliveMs becomes every connection's silence
		/// limit, where zero or less disables it.
		/// </summary>
		public UxpServer(int localPort, AddressFamily family, int keepAliveMs, IRecv recvImpl){
			m_localPort = localPort;
			m_family = family;
			m_keepAliveMs = keepAliveMs;

			m_tokens = new MapVector<EndPoint, UxpOnUdp> ();
			m_recvImpl = recvImpl;

			Start();
		}


		/// <summary>
		/// The IOCTL code is the Windows SIO_UDP_CONNRESET control, and the four-byte input buffer
		/// turns off reporting of ICMP port-unreachable as receive errors. The receive buffer is
		/// then raised to 10 MB.
		/// </summary>
		private void WindowsShutImcp(){
			const uint IOC_IN = 0x80000000;
			const uint IOC_VENDOR = 0x18000000;
			uint IOC_UDP_RESET = IOC_IN | IOC_VENDOR | 12;
			m_socket.IOControl ((IOControlCode)IOC_UDP_RESET, new byte[4], null);

			m_socket.ReceiveBufferSize = 10 * 1024 * 1024;
		}

		public void Start() {
			// Any earlier socket is closed first, so calling Start again rebinds.
			Close ();

			m_socket = new Socket (m_family, SocketType.Dgram, ProtocolType.Udp);
			m_socket.Bind (new IPEndPoint (
				m_family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, m_localPort));

			WindowsShutImcp ();
		}

		public void Close() {
			if (m_socket != null) {
				m_socket.Close ();
				m_socket = null;
			}
		}

		public void Send (byte[] data, int bytes)	{
			try
			{
				// A short send is logged, and exceptions are logged instead of thrown.
				if (bytes != m_socket.Send(data, bytes, SocketFlags.None))
				{
					Logger.Instance.Error("SEND DATA ERROR !!!!!!!!!!!!", null);
				}
			}
			catch(Exception e)
			{
				Logger.Instance.Error(e.Message ,e);
			}
		}




		public interface IRecv{
			/// 返回null 表示无法处理。。。
			IDispatch Proto(INetUserToken token, object proto);


			/// <summary>
			/// Called only for closes whose reason is not Norm.
			/// </summary>
			IDispatch Linkbroken(INetUserToken token, ReasonType reason);
		}


		public IList<IDispatch> Update(long currentTimeMs)
		{
			Receive (m_socket, m_totalReceive);

			for (int i = 0; i < m_totalReceive.Count; ++i) {

				DagramPackage pkg = m_totalReceive [i];
				// Datagrams shorter than 8 bytes cannot hold the header and are skipped.
				if (pkg.mtu.buffer.Length < 8)
					continue;

				uint sync = Uxp.DecodeSync (pkg.mtu.buffer);
				ushort sn = Uxp.DecodeSN (pkg.mtu.buffer);


				UxpOnUdp uxp = m_tokens.Get (pkg.sender);
				if (uxp != null) {
					// 接收
					if (sync == uxp.SYNC) {
						// The inbound queue is capped at 255 per connection, and a sender over the
						// cap is closed with Error.
						if (uxp.recvQueueSize < 255) {
							uxp.Input (pkg.mtu);
						} else {
							Logger.Instance.Error ("client attack me : " + pkg.sender.ToString (), null);
							uxp.Close (false, ReasonType.Error);
						}
					} else {
						// A new sync with sn 0 replaces the old link. Close(false) reaches
						// __OnLinkClose, which removes the entry and pools the instance, so
						// TokenNew may hand back that same object, now reinitialized.
						if (0 == sn) {
							// 新用户，曾经在这个ip+port上建立过连接，继续新的连接。
							uxp.Close (false, ReasonType.Error);


							uxp = TokenNew (sync, m_keepAliveMs);
							uxp.Start (pkg.sender, this, this);

							m_tokens.Add (pkg.sender, uxp);
							uxp.Input (pkg.mtu);
						} else {
							// 漂入的包
						}
					}
				} 

				else {
					// An unknown endpoint is accepted only with sn 0; any other packet from it is
					// ignored.
					if (0 == sn) {
						uxp = TokenNew (sync, m_keepAliveMs);
						uxp.Start (pkg.sender, this, this);
						m_tokens.Add (pkg.sender, uxp);
						uxp.Input (pkg.mtu);
					}
				}
			}

			MapVector<EndPoint, UxpOnUdp>.Node node = m_tokens.First;
			while (node != null) {
				MapVector<EndPoint, UxpOnUdp>.Node keep = node;
				// Next is read before Update because Update may close the connection and remove
				// this node from m_tokens.
				node = node.Next;
				keep.Value.Update (currentTimeMs);
			}

			// Returns the dispatches added by receive and close callbacks, which GetAndSwap takes
			// out for the caller.
			return m_impl.GetAndSwap ();
		}




		/// Implment ISendImpl ...
		public void __Send(byte[] data, int size, object user){
			// The user object is the UxpOnUdp that the connection gave to Uxp.Initialize.
			m_socket.SendTo (data, size, SocketFlags.None, ((UxpOnUdp)user).GetRemote());
		}
		public void __SendTtsOut(object user){
			// Called when Uxp gives up resending; the link closes at once with Timeout.
			UxpOnUdp uxp = user as UxpOnUdp;
			uxp.Close (false, ReasonType.Timeout);
		}






		public void Send(INetUserToken token, byte[] data, int offset, int length){
			if (token != null) {
				token.Send(data, offset, length);
			}
		}

		public void Send(INetUserToken token, BlockStream bs){
			if (token != null) {
				token.Send (bs);
			}
		}




		/// Implment IRecvImpl ...
		void IRecvImpl.__OnReceive(UxpOnUdp uudp, Stream stream){
			// Each delivered message decodes to one protocol object. A null dispatch from IRecv
			// means it is unhandled, and the link is then closed with Error.
			using (CodeStream cs = new CodeStream (stream)) {
				object proto = NetHelper.Decode (cs);


				IDispatch dispatch = m_recvImpl.Proto(uudp.token, proto);
				if (null != dispatch) {
					m_impl.Add (dispatch);
				}

				else {
					// close. not handle ...
					((IRecvImpl)this).__OnLinkClose(uudp, ReasonType.Error);
				}
			}
		}
		void IRecvImpl.__OnLinkClose(UxpOnUdp uudp, ReasonType reason){

			// Graceful closes are not reported to IRecv, but every close removes the endpoint
			// entry and pools the instance.
			if (reason != ReasonType.Norm) {
				IDispatch dispatch = m_recvImpl.Linkbroken(uudp.token, reason);
				if (dispatch != null) {
					m_impl.Add (dispatch);
				}
			}

			m_tokens.Remove (uudp.GetRemote ());
			TokenFree (uudp);
		}

		// Token ...
		UxpOnUdp TokenNew(uint sync, int keepAliveMs){
			// A pooled instance is reused when one is available, and Initialize resets it with 15
			// retries and analysis off.
			UxpOnUdp ret = m_caches.Count > 0 ? m_caches.Dequeue () : new UxpOnUdp ();
			ret.Initialize (sync, keepAliveMs, 15, false);
			return ret;
		}
		void TokenFree(UxpOnUdp t){
			m_caches.Enqueue (t);
		}

		IRecv m_recvImpl;

		int m_localPort;
		AddressFamily m_family;

		Socket m_socket;

		DoubleBuffer<IDispatch> m_impl = new DoubleBuffer<IDispatch>();

		List<DagramPackage> m_totalReceive = new List<DagramPackage> ();


		MapVector<EndPoint, UxpOnUdp> m_tokens;
		int m_keepAliveMs;

		Queue<UxpOnUdp> m_caches = new Queue<UxpOnUdp> ();
	}
}
