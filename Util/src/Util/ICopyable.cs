/*
 * Contract for producing a deep copy or shallow-copying state from another instance.
 */
namespace Util
{
    public interface ICopyable<T>
    {
        T DeepCopy();

        void ShallowCopyFrom(T other);
    }
}
