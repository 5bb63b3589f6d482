/*
 * Runs one request at a time. A proto is either in flight, waiting, or a guide proto is pending.
 * Once StartGame has subscribed OnFrameUpdate to the timer, each frame either starts sending
 * through the subclass's Send or, while a request is in flight, checks a 5 second client timeout
 * and otherwise polls CheckReceive. The subclass calls OnRecv when a reply arrives, which frees
 * the slot and fires onGetReponse, and then calls Process to run the handler registered for the
 * decoded proto. StopGame drops the queued protos and unsubscribes.
 */
using System;
using Net;
using Util;
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace garderel {

	//------------------------------------------------------------
	// 网络管理
	// 网络数据收发
	//------------------------------------------------------------
	public abstract class IHttpNetwork {

		//--------------------------------------------
		// 外部接口
		//--------------------------------------------
		static public Param1Actions<object> onGetReponse = new Param1Actions<object> ();

		//--------------------------------------------
		// 状态信息
		//--------------------------------------------
		protected Action<ReasonType, int> m_closeWhenExcept;

		//--------------------------------------------
		// 操作
		//--------------------------------------------
		protected BlockStream m_sendBs = new BlockStream (1024);
        /// <summary>
        /// Receive buffer; m_recvOs wraps it, and the subclass writes each reply here before
        /// decoding.
        /// </summary>
        protected System.IO.MemoryStream m_recvBs = new System.IO.MemoryStream();
		protected CodeStream  m_sendOs;
		protected CodeStream  m_recvOs;
		protected CoroutineHelper coroutineHelper = new CoroutineHelper();

		//--------------------------------------------
		// 接受的待响应数据
		//--------------------------------------------
		public object Rpc {get; protected set;}

		//--------------------------------------------
		// 收发协议
		//--------------------------------------------
		private object m_protoSending, m_protoWaiting, m_guideProto;
		/// <summary>
		/// Real time at which the current request started; 0 means no request is being timed.
		/// </summary>
		private float m_sendAt = 0f;
		protected abstract void Send(object proto, object guideProto);
		protected abstract void CheckReceive();

		//--------------------------------------------
		public IHttpNetwork () {
			// The code streams wrap the raw buffers, so data written through m_sendOs ends up in
			// m_sendBs.
			m_sendOs = new CodeStream (m_sendBs);
			m_recvOs = new CodeStream (m_recvBs);
		}

		//--------------------------------------------
		// 控制网络
		//--------------------------------------------
		protected void StartGame(Action<ReasonType, int> closeWhenExcept)
		{
			m_protoSending   = null;
			m_protoWaiting   = null;
			m_guideProto     = null;
			m_closeWhenExcept = closeWhenExcept;
			TimerManager.Inst().onFrameUpdate.Add (OnFrameUpdate);
		}

		public virtual void StopGame()
		{
			m_protoSending  = null;
			m_protoWaiting  = null;
			m_guideProto    = null;
			TimerManager.Inst().onFrameUpdate.Rmv (OnFrameUpdate);
		}

		//--------------------------------------------
		// 发送协议
		//--------------------------------------------
		public void Communicate (object proto)
		{
			// A proto given while anything is in flight, waiting or pending as a guide is dropped
			// without notice, so callers need IsSending to know whether it was taken.
			if (!IsSending ()) {
				m_protoWaiting = proto;
			}
		}

		public void GuidePatch (object guideProto)
		{
			// Any pending guide proto is replaced. The frame update runs at once, so when nothing
			// is in flight the send starts now instead of on the next frame.
			m_guideProto = guideProto;
			OnFrameUpdate ();
		}

		public bool IsGuidePatch () {
			return m_guideProto != null;
		}

		public bool IsSending ()
		{
			return m_protoSending != null || m_protoWaiting != null || m_guideProto != null;
		}

		//--------------------------------------------
		// 当前发送收到响应
		//--------------------------------------------
		protected void OnRecv ()
		{
			// Clearing m_guideProto here means a guide proto sent along with a waiting proto, or
			// sent on its own, finishes with this reply and is not sent again.
			Rpc = m_protoSending;
			m_sendAt = 0;
			m_protoSending = null;
			m_guideProto = null;
			onGetReponse.Fire (Rpc);
		}

		//--------------------------------------------
		// 发送和接收协议
		//--------------------------------------------
		protected virtual void OnFrameUpdate ()
		{
			// A waiting proto goes first and carries any pending guide proto with it. A guide
			// proto alone is sent as the request itself, with no guide attached.
			if (m_protoSending == null) {
				if (m_protoWaiting != null) {
					m_sendAt = Time.realtimeSinceStartup;
					// The assignment inside the call marks the proto as in flight before Send
					// runs.
					Send (m_protoSending = m_protoWaiting, m_guideProto);
					m_protoWaiting = null;
				}
				else if (m_guideProto != null) {
					m_sendAt = Time.realtimeSinceStartup;
					Send (m_protoSending = m_guideProto, null);
				}
			} else {
				// 首先判断是否前端导致的超时
				if (m_sendAt > 0 && Time.realtimeSinceStartup - m_sendAt > 5) {
					OnRecv ();
					m_closeWhenExcept (ReasonType.TIMEOUT, 0);
				} else {
					CheckReceive ();
				}
			}
		}

		//----------------------------------------------------------------
		protected int UnZip(byte[] data, byte[] temp) {
			// Inflates a gzip body into temp, starting at index 0, and returns how many bytes were
			// written there.
			GZipInputStream inputStream = new GZipInputStream (new MemoryStream(data));
			int cnt = 0, read;
			// Available stays 1 at the end of the stream (it may hold another member): a read of 0 ends it too.
			while (inputStream.Available > 0 && (read = inputStream.Read (temp, cnt, temp.Length - cnt)) > 0) {
				cnt += read;
			}
			return cnt;
		}

		//----------------------------------------------------------------
		// 执行
		//----------------------------------------------------------------
		protected void Process(object proto)
		{
			Util.Logger.Instance.Info ("Execute protocol : " + proto.ToString ());
			// Looks up the handler registered for this proto with the manager and runs it.
			var impl = pps.ProtoImpls.manager.GetImpl (proto, 0L);
			impl.Process ();
		}
	}
}
