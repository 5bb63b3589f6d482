using System.IO;
namespace Net
{
    /// <summary>
    /// Internal, so these hooks are reachable only inside this assembly.
    /// </summary>
    internal interface ISendImpl
    {
        void __Send(byte[] data, int size, object user);

        void __SendTtsOut(object user);
    }

    internal interface IRecvImpl
    {
        void __OnReceive(UxpOnUdp session, Stream stream);

        void __OnLinkClose(UxpOnUdp session, ReasonType reason);
    }
}
