/*
 * Names the cooldown phases, effect kinds and unit states as enums. StateType holds int constants
 * for screen states.
 */
namespace garderel
{
    public enum CdTime
    {
        None = 0,
        CdUsing = 1,
        CdOver = 2,
    }

    public enum Effect
    {
        None = 0,
        RestoreBloodOnce = 1,
        AttackOnce = 2,
        ShieldTimes = 3,
        RestoreBloodTimes = 4,
        AttackTimes = 5,
        Special_StopMove = 6,
        Special_Benumb = 7,
    }

    public enum State
    {
        Unknown = 0,
        Wait = 1,
        Attack = 2,
        Die = 3,
        GuideReturn = 4,
    }

    /// <summary>
    /// Login, Cg and Main are 65536, 131072 and 262144, one bit each above the low 16 bits, while
    /// the sub values 1 and 2 fit below them. So Main | Main_SubFight gives 262146, and either part
    /// can be masked back out.
    /// </summary>
    public struct StateType
    {
        public const int Unknown = 0;
        public const int Login = 65536;
        public const int Cg = 131072;
        public const int Main = 262144;
        public const int Main_SubHome = 1;
        public const int Main_SubFight = 2;
    }
}

namespace garderel.LSharpScript
{
    /// <summary>
    /// Sits in the LSharpScript namespace, not in garderel like the enums above, so users need that
    /// namespace to name it.
    /// </summary>
    public enum ShowLittleTime
    {
        None = 0,
        recoverMask = 1,
        Hurt = 2,
    }
}
