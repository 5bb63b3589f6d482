using System;
using System.Collections.Generic;
using Net;
using Util;

namespace garderel.pps
{
    /// <summary>
    /// The message factory NetHelper uses. On the wire a message is its Int32 PID followed by the
    /// message's own Write. The newest instance is manager; messages are made new (the cache parameter
    /// is not used, so Free does nothing).
    /// </summary>
    public class Protos : IProtoFactory
    {
        public static Protos manager;

        private Dictionary<int, Func<object>> m_news = new Dictionary<int, Func<object>>();
        private Dictionary<Type, int> m_ids = new Dictionary<Type, int>();

        public Protos(IProtoCacheAlloc cache)
        {
            manager = this;
        }

        public void Register(int pId, Type type, Func<object> create)
        {
            m_news.Add(pId, create);
            m_ids.Add(type, pId);
        }

        public object Alloc(int pId)
        {
            return m_news[pId]();
        }

        public void Free(object proto)
        {
        }

        public object Decode(IStream ms)
        {
            object proto = Alloc(ms.ReadInt32());
            ((ISerializable)proto).Read(ms);
            return proto;
        }

        public void Encode(object proto, IStream ms)
        {
            ms.WriteInt32(m_ids[proto.GetType()]);
            ((ISerializable)proto).Write(ms);
        }
    }

    /// <summary>
    /// Registers the rank messages with Protos.manager under their PIDs.
    /// </summary>
    public class ProtoReg
    {
        public static void Register()
        {
            var protos = Protos.manager;
            protos.Register(PID.UploadScoreRequest, typeof(UploadScoreRequest), () => new UploadScoreRequest());
            protos.Register(PID.UploadScoreResponse, typeof(UploadScoreResponse), () => new UploadScoreResponse());
            protos.Register(PID.GetRankRequest, typeof(GetRankRequest), () => new GetRankRequest());
            protos.Register(PID.GetRankResponse, typeof(GetRankResponse), () => new GetRankResponse());
        }
    }
}
