/*
 * Core network contracts: a reason enum, user tokens that send raw bytes or a BlockStream and
 * close, binding a token to a player and combat id, processable protos, a factory that allocates,
 * frees, decodes and encodes protos through IStream, and RPC result callbacks.
 */
using System.IO;
namespace Net
{
    public enum ReasonType
    {
        Norm = 0,
        Timeout = 1,
        Error = 2,
        /// <summary>
        /// Nothing, TIMEOUT and PROTOERROR share the values of Norm, Timeout and Error, so a switch
        /// cannot list both names of one value.
        /// </summary>
        Nothing = Norm,
        TIMEOUT = Timeout,
        PROTOERROR = Error,
    }

    public interface INetUserToken
    {
        long playerId { get; }
        int combatId { get; }
        void Send(byte[] buffer, int offset, int length);
        void Send(Util.BlockStream bs);
        void Close();
    }

    public interface INetUserTokenMeta
    {
        void BindPlayer(long playerId, int combatId);
    }

    public interface IProto
    {
        void Process();
    }

    public interface IProtoFactory
    {
        object Alloc(int pId);

        void Free(object proto);

        object Decode(Util.IStream ms);

        void Encode(object proto, Util.IStream ms);
    }

    public interface IRpcResultImpl
    {
        void OnTimeout();

        void OnResult(object ask, object answer);
    }
}
