/*
 * HttpWWW carries the base network's requests over HTTP POST with UnityWebRequest. Send encodes
 * the proto and starts a POST with a 5 second timeout. CheckReceive, polled from the base's frame
 * update, waits for the request to finish, releases the in-flight slot through OnRecv and then
 * decodes the reply. Receive can gunzip the body and check an MD5 header before handing the
 * decoded proto to Process. A request error is reported as a timeout, and a checksum mismatch or
 * any exception as a protocol error. HttpNetwork holds one shared instance.
 */
using System;
using Net;
using Util;
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace garderel {

	public class HttpWWW : IHttpNetwork {

		private string m_addr;
		private UnityEngine.Networking.UnityWebRequest www;

		//--------------------------------------------
		// 控制网络
		//--------------------------------------------
		public void StartGame(string addr, Action<ReasonType, int> closeWhenExcept) {
			// The base call clears any queued protos, stores the failure callback and subscribes
			// to frame updates.
			StartGame (closeWhenExcept);
			m_addr = addr;
		}

		//--------------------------------------------
		// 发送数据
		//--------------------------------------------
		protected override void Send(object proto, object guideProto) {
			// The send stream is reused across requests, so it is truncated first to keep bytes of
			// the previous request out of this body.
			m_sendOs.SetLength (0);
			NetHelper.Encode (proto, m_sendOs);
			// m_sendOs writes into m_sendBs, so the body is the freshly encoded proto. Only one
			// request is held in www, and each Send replaces the reference.
			www = new UnityEngine.Networking.UnityWebRequest (m_addr, "POST") {
				timeout = 5,
				uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(m_sendBs.ToArray()),
				downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer(),
			};
			www.SetRequestHeader ("Content-Type", "application/json;charset=utf-8");
			www.SendWebRequest ();
		}

		//----------------------------------------------------------------
		// 检查是否收到数据
		//----------------------------------------------------------------
		protected override void CheckReceive () {
			if (www != null) {
				if (www.isDone) {
					// OnRecv runs before the reply is processed, so Rpc already names the sent
					// proto and IsSending reports false unless another proto is pending. A handler
					// run by Process can therefore queue its next request with Communicate.
					OnRecv ();
					Receive (www);
					// Disposing the request and clearing the field stops later frames from
					// handling the same reply again.
					www.Dispose();
					www = null;
				}
			}
		}

		//------------------------------------------------------------
		// 接收数据
		//------------------------------------------------------------
		private void Receive(UnityEngine.Networking.UnityWebRequest www) {
			// Any transport error, including the 5 second request timeout, is reported as TIMEOUT.
			if (www.error != null) {
				m_closeWhenExcept (ReasonType.TIMEOUT, 0);
				return;
			}
			// 解析
			try {
				byte[] data = www.downloadHandler.data;
				int start = 0;
				int count = data.Length;
				var contentEncoding = www.GetResponseHeader("CONTENT-ENCODING");
				if (!string.IsNullOrEmpty(contentEncoding)) {
					if (contentEncoding.ToUpper () == "GZIP") {
						// The body is inflated into the shared Zip.dangers_4M buffer. From here
						// data points at that buffer, and only its first count bytes are valid.
						count = UnZip (data, Zip.dangers_4M);
						data = Zip.dangers_4M;
					}
				}
				var contentMd5 = www.GetResponseHeader ("CONTENT");
				// A missing or empty header skips the check. Otherwise the MD5 of the first count
				// bytes must equal the header value exactly.
				if (string.IsNullOrEmpty (contentMd5) || contentMd5 == Crypt.GetMD5_32 (data, start, count)) {
					m_recvOs.SetLength (0);
					m_recvOs.Write (data, start, count);
					// The stream is rewound so Decode reads from the first byte just written.
					m_recvOs.Seek (0, SeekOrigin.Begin);
					object proto = NetHelper.Decode (m_recvOs);
					// 执行协议
					Process (proto);
				} else {
					m_closeWhenExcept (ReasonType.PROTOERROR, 0);
				}
			} catch {
				// This also catches exceptions thrown while the protocol handler runs in Process,
				// and reports them as PROTOERROR too.
				m_closeWhenExcept (ReasonType.PROTOERROR, 0);
			}
		}
	}

	public class HttpNetwork {
		static public HttpWWW http = new HttpWWW ();
	}
}
