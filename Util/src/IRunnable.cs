/// <summary>
/// Contract for objects that are advanced by an integer millisecond step.
/// </summary>
public interface IRunnable
{
    void Run(int deltaMs);
}
