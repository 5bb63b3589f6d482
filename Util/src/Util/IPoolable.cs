/*
 * Contract for pooled objects, exposing a single UnInitialize method.
 */
namespace Util
{
    public interface IPoolable
    {
        void UnInitialize();
    }
}
