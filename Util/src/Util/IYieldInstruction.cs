/*
 * Exposes a done flag that a caller can poll to check completion.
 */
namespace Util
{
    public interface IYieldInstruction
    {
        bool done { get; }
    }
}
