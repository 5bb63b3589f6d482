/*
 * Keeps one reliable connection to one remote endpoint on top of the Uxp engine. Arriving
 * datagrams are queued by Input and fed to Uxp on the next Update. Update then joins delivered
 * fragments into one BlockStream and passes each full message to the IRecvImpl listener, and it
 * pushes queued outgoing fragments into Uxp. Send cuts payloads into pieces of at most 1464 bytes
 * behind an 8-byte header. State moves from Norm to Closing to Closed, and Initialize must run
 * before Start, because Initialize calls Clear, which sets the state to Closed, while Start sets
 * it to Norm.
 */
using System;
using Util;
using physic;
using System.Net;
using System.IO;

namespace Net
{
	/// <summary>
	/// uxp 部分用~
	/// </summary>
	class UxpOnUdp
	{
		/// <summary>
		/// Silence limit in milliseconds; zero or less turns off the timeout close in Update, and
		/// Initialize then passes 1000 instead of 0 to Uxp.
		/// </summary>
		long m_serverKeepConnectMs;

		/// <summary>
		/// Set to -1 by Start, so the first Update's time becomes the base of the relative clock
		/// given to Uxp.
		/// </summary>
		long m_creatTimeMs;
		/// <summary>
		/// Also -1 after Start, so the timeout window opens at the first Update rather than at time
		/// zero.
		/// </summary>
		long m_lastRecvTime;

		IRecvImpl m_listerner;


		State m_state;
		EndPoint m_remote;

		public INetUserToken token {
			get { return m_token; }
		}

		Uxp m_uxp = new Uxp ();
		_Token m_token;

		/// <summary>
		/// Both queues start with capacity 31, (1 &lt;&lt; 5) - 1, and grow through
		/// EnqueueAndGrowIfFull instead of dropping packets.
		/// </summary>
		LoopQueue<Uxp.MTU> m_receives = new LoopQueue<Uxp.MTU> ((1 << 5) - 1);
		LoopQueue<Uxp.MTU> m_sendings = new LoopQueue<Uxp.MTU> ((1<<5) - 1);
		/// <summary>
		/// Collects fragment payloads until a single or last fragment completes a message.
		/// </summary>
		BlockStream m_bs = new BlockStream (1024);


		public int recvQueueSize {
			get { return m_receives.Count; }
		}



		// serverKeepConnectMs 小于等于0的话，服务端不会主动把连接杀掉
		public void Initialize(uint sync, int serverKeepConnectMs, int ttsRetry = 15, bool analyze = false){
			// Clear comes first so a pooled instance drops old queued MTUs and Uxp state, and it
			// also detaches the old token, so handles from the previous use become no-ops.
			Clear ();
			m_token = new _Token (this);

			m_serverKeepConnectMs = serverKeepConnectMs;

			m_uxp.Initialize(sync, this, ttsRetry,
				serverKeepConnectMs <= 0 ? 1000 : 0,
				analyze);
		}


		public void Start(EndPoint remote, ISendImpl sendImpl, IRecvImpl recvImpl){
			m_remote = remote;
			m_listerner = recvImpl;
			m_uxp.SetOutput (sendImpl);

			m_creatTimeMs = -1;
			m_lastRecvTime = -1;

			m_state = State.Norm;
		}


		/// <summary>
		/// Disposes every queued MTU and releases Uxp. The token Clear nulls the token's
		/// back-reference, so later Send or Close calls on it do nothing.
		/// </summary>
		void Clear(){
			m_state = State.Closed;
			m_bs.SetLength (0);

			while(!m_sendings.Empty()) {
				m_sendings.Dequeue().Dispose();
			}

			while(!m_receives.Empty()) {
				m_receives.Dequeue().Dispose();
			}

			m_uxp.Release ();

			if (m_token != null)
				m_token.Clear ();
		}


		/// <summary>
		/// With safe=true, only a Norm link is marked Closing, and Update finishes it with
		/// ReasonType.Norm once Uxp has nothing left to send. With safe=false, the link is torn
		/// down at once and the listener gets the reason.
		/// </summary>
		public void Close(bool safe, ReasonType reason){
			if (!safe) {
				Clear ();

				if (m_listerner != null)
					m_listerner.__OnLinkClose (this, reason);

			} else if (m_state == State.Norm) {
				m_state = State.Closing;
			}
		}


		/// <summary>
		/// Ceiling division into 1464-byte pieces. For example, length 3000 gives total 3 and sizes
		/// 1464, 1464 and 72. Length 0 gives total 0, so nothing is queued.
		/// </summary>
		public void Send(byte[] buffer, int offset, int length){
			if (m_state == State.Norm) {
				int total = (length + 1464 - 1) / 1464;
				for (int i = 0; i < total; i++) {
					int size = i == total - 1 ? length - (total - 1) * 1464 : 1464;
					Send (total, i, buffer, offset + (i)*1464, size);
				} // for
			}
		}

		/// <summary>
		/// Each block must fit one fragment; page.max and page.current serve as the fragment count
		/// and index.
		/// </summary>
		public void Send(BlockStream bs) {
			if (
				State.Norm == m_state
				&& bs.BlockSize < 1464
			) {
				bs.Visit ((byte[] buffer, int count, RangeValue page) => {
					Send (page.max, page.current, buffer, 0, count);
				});
			}
		}

		void Send(int total, int index, byte[] buffer, int offset, int count){

			// The first 8 bytes hold the header written by EncodeTFS, and the payload is copied in
			// after them.
			Uxp.MTU mtu = new Uxp.MTU (count + 8);
			// The flag is 0 for a one-piece message, 32 for the last of several and 16 for a
			// middle piece. Update checks these values to know when m_bs holds a whole message.
			if (total <= 1) {
				Uxp.EncodeTFS (mtu.buffer, 64, 0, (ushort)count);

			}

			else if (index == total - 1) {
				Uxp.EncodeTFS (mtu.buffer, 64, 32, (ushort)count);

			} else {
				Uxp.EncodeTFS (mtu.buffer, 64, 16, (ushort)count);
			}

			Buffer.BlockCopy (buffer, offset, mtu.buffer, 8, count);
			m_sendings.EnqueueAndGrowIfFull(mtu);
		}



		/// <summary>
		/// The steps run in this order: timeout check, clock, drain inbound, deliver, flush
		/// outbound, then the graceful-close check.
		/// </summary>
		public void Update (long curTimeMs)
		{
			if (State.Closed == m_state)
				return;


			if (m_serverKeepConnectMs > 0) {
				if (m_lastRecvTime < 0)
					m_lastRecvTime = curTimeMs;

				// For example, with a limit of 5000 and the last receive at 1000, a tick at 6001
				// gives 5001 > 5000 and closes the link with Timeout.
				if (curTimeMs - m_lastRecvTime > m_serverKeepConnectMs) {
					Close (false, ReasonType.Timeout);
					return;
				}
			}


			if (m_creatTimeMs < 0)
				m_creatTimeMs = curTimeMs;

			m_uxp.SetCurrentTime ((uint)(curTimeMs - m_creatTimeMs));


			while (!m_receives.Empty()) {
				// The first false from Input closes the link with Error, and Clear disposes the
				// MTUs still queued.
				bool ret = m_uxp.Input (m_receives.Dequeue());
				if (ret) {
					m_lastRecvTime = curTimeMs;
				}

				else {
					Close (false, ReasonType.Error);
					return;
				}
			}


			// In Closing, inbound MTUs are still fed to Uxp above, but nothing is delivered to the
			// listener, and queued sends are not flushed.
			if (m_state == State.Norm) {
				m_uxp.Recv ((Uxp.MTU mtu, int frag, int size) => {
					m_bs.Write (mtu.buffer, 8, size);

					switch(frag) {
					case 0:
					case 32:
						{
							// The listener gets m_bs itself, and m_bs is truncated right after the
							// call, so the message must be read during __OnReceive.
							m_bs.Seek (0, SeekOrigin.Begin);
							m_listerner.__OnReceive (this, m_bs);
							m_bs.SetLength (0);
						}
						break;
					case 16:
						{
						}
						break;
					}
				});

				// 发送处理
				while(!m_sendings.Empty()) {
					m_uxp.Send(m_sendings.Dequeue());
				}
				// 更新 uxp 内存
				m_uxp.Update();
			}



			if (m_state == State.Closing) {
				// A graceful close ends with ReasonType.Norm once Uxp reports no pending data.
				if (!m_uxp.HasDataSending ()) {
					Close (false, ReasonType.Norm);
				}
			}
		}


		public Uxp GetUxp(){
			return m_uxp;
		}

		public uint SYNC{
			get{ return m_uxp.GetSync ();}
		}
		public void Input(Uxp.MTU mtu){
			// Packets for a closed link are dropped here.
			if (State.Closed != m_state) {
				m_receives.EnqueueAndGrowIfFull (mtu);
			}
		}

		public long GetTimeout(){
			return m_serverKeepConnectMs;
		}

		public EndPoint GetRemote(){
			return m_remote;
		}

		public override string ToString () {
			return " remote: " + m_remote;
		}


		/// <summary>
		/// Handle given to users. It forwards to its owner until Close or the owner's Clear nulls
		/// the reference, and every call after that is ignored. Close asks for a graceful close,
		/// not an immediate one.
		/// </summary>
		class _Token : INetUserToken, INetUserTokenMeta
		{
			public _Token(UxpOnUdp uxp) {
				m_uxp = uxp;
			}

			long m_playerId;
			public long playerId {
				get { return m_playerId; }
			}

			int m_combatId;
			public int combatId {
				get { return m_combatId; } 
			}

			public void BindPlayer(long playerId, int combatId) {
				m_playerId = playerId;
				m_combatId = combatId;
			}


			public void Send(byte[] buffer, int offset, int length) {
				if (m_uxp != null)
					m_uxp.Send (buffer, offset, length);
			}
			public void Send(BlockStream bs) {
				if (m_uxp != null)
					m_uxp.Send (bs);
			}

			public void Close(){
				if (m_uxp != null) {
					m_uxp.Close(true, ReasonType.Norm);
					m_uxp = null;
				}
			}


			public void Clear(){
				m_uxp = null;
			}

			UxpOnUdp m_uxp;
		}


		enum State : int {
			Norm	= 0,
			Closing = 1,
			Closed 	= 2
		}
	}
}
