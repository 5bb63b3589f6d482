/*
 * Contract for a frame that fills itself from one activity config entry.
 */
namespace garderel
{
    public interface IActivityFrame
    {
        void Display(garderel.cfg.activity activity);
    }
}
