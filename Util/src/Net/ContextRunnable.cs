/*
 * Runnables exposing a long uId, plus a context variant that reports whether it is running and
 * takes per-player link-broken, reconnect and teardown calls.
 */
namespace Net
{
    public interface IDispatch : IRunnable
    {
        long uId { get; }
    }

    public interface IContextRunnable : IDispatch
    {
        bool running { get; }

        void OnLinkBroken(long playerId);

        void OnReconnect(long playerId, int value);

        void UnInitialize();
    }
}
