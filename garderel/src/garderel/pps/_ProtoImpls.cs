/*
 * Maps each received message type to a factory that wraps the message in a handler.
 * _ProtoImpls.Register fills the shared manager with two response types. GetImpl then builds a
 * handler from the message's runtime type, and each handler's Process acts only when ret is 0.
 * Rank responses update the player's top lists, and upload-score responses set the player id and
 * the analytics account.
 */
using System;
using System.Collections.Generic;
using Net;

namespace garderel.pps
{ 
    public class ProtoImpls
    {
        public static readonly ProtoImpls manager = new ProtoImpls();

        private Dictionary<Type, Func<object, object, IProto>> m_factories = new Dictionary<Type, Func<object, object, IProto>>();
        public void Register(Type type, Func<object, object, IProto> impl)
        { 
            // Dictionary.Add throws ArgumentException when the same type is registered twice, so
            // registration can run only once unless Unregister clears the map first.
            m_factories.Add(type, impl);
        }

        public void Unregister()
        {
            m_factories.Clear();
        }

        public IProto GetImpl(object proto, object arg)
        {  
            // For an unregistered type, TryGetValue leaves impl null and the call throws
            // NullReferenceException. A null proto throws at GetType.
            Type type = proto.GetType(); m_factories.TryGetValue(type, out Func<object, object, IProto> impl);
            return impl(proto, arg);
        }
    }

    public class GetRankResponseImpl : IProtoTokenIdImpl<GetRankResponse>
    {   
        public int     PId()           { return 104;}
        /// <summary>
        /// value must be a boxed long; unboxing a boxed int with (long) throws
        /// InvalidCastException.
        /// </summary>
        public GetRankResponseImpl(object proto, object value) : base(proto, (long)value) { }
        public override void Process()
        {
            if (proto.ret == 0){
                HSingleton<PlayerModule>.Inst().TopsSync(proto.type, proto.mId, proto.players, proto.myRank);
            }
        }
    }

    public class UploadScoreResponseImpl : IProtoTokenIdImpl<UploadScoreResponse>
    {   
        public int     PId()           { return 102;}
        public UploadScoreResponseImpl(object proto, object value) : base(proto, (long)value) { }
        public override void Process()
        {
            if (proto.ret == 0){
                if (!string.IsNullOrEmpty(proto.playerId))
                {
                    // The id is adopted when none is stored yet or when it matches the stored one.
                    // A different id is only logged as an error.
                    if (string.IsNullOrEmpty(HSingleton<PlayerModule>.Inst().playerId)
                        || proto.playerId == HSingleton<PlayerModule>.Inst().playerId)
                    {
                        HSingleton<PlayerModule>.Inst().playerId = proto.playerId;
                        // The analytics account is keyed by the id and filled with the player's
                        // full name, an anonymous type and level 1.
                        var account = TDGAAccount.SetAccount(proto.playerId);
                        account.SetAccountName(HSingleton<PlayerModule>.Inst().FullName());
                        account.SetAccountType(AccountType.ANONYMOUS);
                        account.SetLevel(1);
                    } else
                    {
                        UnityEngine.Debug.LogError(proto.playerId);
                    }

                }
            }
        }
    }
    
    public class _ProtoImpls
    {
		public static void Register()
        {
            // The first failure, such as a repeated registration, is written to the console, and
            // the registrations after it in this block are skipped.
            try {
                var manager = ProtoImpls.manager;
                manager.Register(typeof(UploadScoreResponse), (proto, arg)=>new UploadScoreResponseImpl(proto, arg));
                manager.Register(typeof(GetRankResponse), (proto, arg)=>new GetRankResponseImpl(proto, arg));
            } catch (Exception e) {
                System.Console.Write(e.Message);
            }
        }
    }
}
