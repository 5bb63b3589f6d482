/*
 * Shared game constants: enums and integer codes that tag activities, chat messages, drops,
 * effects, NPC functions, object kinds, passive triggers, player states and other categories.
 * Every member carries an explicit number, so stored or sent codes keep their meaning if members
 * are reordered. Obj3DType, PlayerState and RangeType give each nonzero member its own bit, so
 * their values can be combined and tested with bitwise operators.
 */
namespace garderel
{
    /// <summary>
    /// The codes run one apart, from 1001 to 1007.
    /// </summary>
    public enum ActivityType
    {
        Days9 = 1001,
        NewTerm = 1002,
        CrayBuy = 1003,
        CrayDraw = 1004,
        PetCollect = 1005,
        Online = 1006,
        Study = 1007,
    }
    /// <summary>
    /// Unknown is 0, so an unset field of this type reads as Unknown.
    /// </summary>
    public enum ChatMessageType
    {
        Unknown = 0,
        Text = 1,
        Emotion = 2,
        Audio = 3,
    }
    /// <summary>
    /// Numbering starts at 1, so default(DropType), which is 0, matches no member.
    /// </summary>
    public enum DropType
    {
        Itm = 1,
        Obj = 2,
        Ski = 3,
        Mine = 4,
    }

    /// <summary>
    /// Codes are grouped by hundreds: 101–122, 201–210, 301–305, 401–406 and 501–518. Declaration
    /// order differs from numeric order, so the number, not the position, identifies a member.
    /// Several names also appear in PlayerState with different values (Silent is 303 here but 1
    /// there), so casting between the two enums does not map names.
    /// </summary>
    public enum EffectType
    {
        HpMax = 101,
        /// <summary>
        /// HpCur, HpLost and HpAttack take 119–121 after the run that ends at FinalReduceAsCaster
        /// 118, even though they are declared beside HpMax.
        /// </summary>
        HpCur = 119,
        HpLost = 120,
        HpAttack = 121,
        Shield = 102,
        Attack = 103,
        Defense = 104,
        CritRate = 105,
        CritValue = 106,
        HitRate = 107,
        DoggleRate = 108,
        MoveSpeed = 109,
        AttackSpeed = 110,
        SkillCD = 111,
        ReflectDamage = 112,
        BloodSuck = 113,
        Sputter = 114,
        DebuffResist = 115,
        DamageBlock = 116,
        FinalReduceAsTarget = 117,
        FinalReduceAsCaster = 118,
        HpOverflow = 122,
        CureAlter = 201,
        ShieldPenetrate = 202,
        /// <summary>
        /// DefensePenetrate is 208 but is declared before 203–207, so its position does not match
        /// its value.
        /// </summary>
        DefensePenetrate = 208,
        SummonLifeTime = 203,
        SummonAttrAppend = 204,
        WeakAttack = 205,
        SkillDamageConst = 206,
        SkillSpeed = 207,
        SkillDistance = 209,
        SkillReplace = 210,
        Dizz = 301,
        Freeze = 302,
        Silent = 303,
        Chaos = 304,
        Dot = 305,
        Holy = 401,
        Immune = 402,
        Sneak = 403,
        Unreal = 404,
        Wudi = 405,
        HideModel = 406,
        Dispel = 501,
        Morph = 502,
        Summon = 503,
        FlashInto = 504,
        Ligtening = 505,
        SoulChain = 506,
        Reborn = 507,
        LifeCut = 508,
        Jeer = 509,
        Pull = 510,
        Swallow = 511,
        Robbery = 512,
        Rush = 513,
        Back2City = 514,
        PhysicKillExplode = 515,
        GroupBack2City = 516,
        DoubleMoney = 517,
        Jump = 518,
    }
    
    /// <summary>
    /// GroundSky is 3, which equals Ground | Sky (1 | 2), so a bit test against Ground or Sky also
    /// matches GroundSky.
    /// </summary>
    public enum GroundFly
    {
        Ground = 1,
        Sky = 2,
        GroundSky = 3,
    }
    
    /// <summary>
    /// Values 13–19, 25 and 30 are unused. The Chaos-prefixed members take the contiguous run
    /// 31–39.
    /// </summary>
    public enum LiveEffectType
    {
        Coin = 1,
        BastionRecover = 2,
        BastionTech2 = 3,
        ShopItem = 4,
        ShopOpen = 5,
        ShopRefresh = 6,
        ShopSpecSki = 7,
        RaxExp = 8,
        RaxRefreshFree = 9,
        RaxRand = 10,
        RaxLockUp = 11,
        RaxGet = 12,
        RoundCoin = 20,
        RoundInterest = 21,
        Popular = 22,
        SkiDefProf = 23,
        ShopBuyOff = 24,
        RaxRefreshOff = 26,
        RaxBuyOff = 27,
        BastionUpOff = 28,
        BastionRate = 29,
		ChaosBastionMaxHurt = 31,
        ChaosBastionResist = 32,
        ChaosBastionShield = 33,
        ChaosBastionDefense = 34,
        ChaosBastionBloodSuck = 35,
        ChaosBastionRecoverWhenKill = 36,
        ChaosWinnerCoin = 37,
        ChaosWinnerHp = 38,
        ChaosBastionDieGetSki = 39,
    }

    /// <summary>
    /// The codes are plain int constants in a struct rather than an enum, so they compare directly
    /// with any int without a cast. For the shared suffixes from Sign through 1V1Win_Hero, each AB_
    /// code is the NF_ code plus 100 (Sign is 1 and 101). Later names break this pattern: Rax_Merge
    /// is 23 and 134.
    /// </summary>
    public struct ClueType
    {
        public const int NF_Sign = 1;
        public const int NF_Online = 2;
        public const int NF_HangUp = 3;
        public const int NF_LuckyDraw = 4;
        public const int NF_ShopBuy = 5;
        public const int NF_TokenGet = 6;
        public const int NF_TokenUse = 7;
        /// <summary>
        /// NF_ codes 8 and 9 are unused.
        /// </summary>
        public const int NF_RaxPlace = 10;
        public const int NF_Kill = 11;
        public const int NF_HeroKill = 12;
        public const int NF_Emotion = 13;
        public const int NF_CastSki = 14;
        public const int NF_ChaosTop3 = 15;
        public const int NF_GMapDef = 16;
        public const int NF_GMapDefWin = 17;
        public const int NF_1V1Win_Hero = 18;
        public const int NF_1V1_Hero = 19;
        public const int NF_WorldChat = 20;
        public const int NF_ExpGet = 21;
        public const int NF_ExpLv = 22;
        public const int NF_Rax_Merge = 23;
        public const int NF_Rax_LvUp = 24;

        public const int AB_Sign = 101;
        public const int AB_Online = 102;
        public const int AB_HangUp = 103;
        /// <summary>
        /// AB_HangUpEvent is 139, the highest AB_ code, even though it is declared among the low
        /// ones.
        /// </summary>
        public const int AB_HangUpEvent = 139;
        public const int AB_LuckyDraw = 104;
        public const int AB_ShopBuy = 105;
        public const int AB_TokenGet = 106;
        public const int AB_TokenUse = 107;
        public const int AB_RaxPlace = 110;
        public const int AB_Kill = 111;
        public const int AB_HeroKill = 112;
        public const int AB_Emotion = 113;
        public const int AB_CastSki = 114;
        public const int AB_Chaos_Top3 = 115;
        public const int AB_GMapDef = 116;
        public const int AB_GMapDefWin = 117;
        public const int AB_1V1Win_Hero = 118;
        public const int AB_1V1Win_NoHero = 119;
        public const int AB_1V1Win_Combo = 120;
        public const int AB_1V1Win_Quick = 121;
        public const int AB_1V1Win_HpG = 122;
        public const int AB_1V1Win_HpL = 123;
        public const int AB_1V1Win_OnlyProf = 124;
        public const int AB_1V1Win_MAXPower = 125;
        public const int AB_1V1Win_Rich = 126;
        public const int AB_Ad = 127;
        public const int AB_Passport_SeniorBuy = 128;
        public const int AB_PvpLv = 129;
        public const int AB_Hero_Master = 130;
        public const int AB_HeroId = 131;
        public const int AB_HeroUnlock = 132;
        public const int AB_Hero_LvMax = 133;
        public const int AB_Rax_Merge = 134;
        public const int AB_RaxUnlock = 135;
        public const int AB_Rax_LvMax = 136;
        public const int AB_Rax_LvAccum = 137;
        public const int AB_Rax_Quality = 138;
    }

    /// <summary>
    /// Numbering starts at 3, so the default value 0 matches no member.
    /// </summary>
    public enum MissionMsgType
    {
        KillFish = 3,
        QuestionRight = 4,
        QuestionWrong = 5
    }

    public enum NpcFuncType
    {
        /// <summary>
        /// 没有功能
        /// </summary>
        None = 0,
        /// <summary>
        /// 进传送门-下副本
        /// </summary>
        Gate = 1,
    }

    /// <summary>
    /// None is 0, so an unset shape reads as None.
    /// </summary>
    public enum Obj3DShape
    {
        None = 0,
        Circle = 1,
        Rect = 2
    }

    /// <summary>
    /// Each kind is its own bit, so a mask such as Monster | Npc equals 6 and can select several
    /// kinds at once. Unknown, at 0, is the empty mask.
    /// </summary>
    public enum Obj3DType
    {
        Unknown = 0,
        Player = 1,
        Monster = 2,
        Npc = 4,
        Rax = 8
    }

    /// <summary>
    /// Auto is 0, so an unset trigger reads as Auto. Values 15–20 are unused, and the Buf triggers
    /// start at 21.
    /// </summary>
    public enum PassiveTrigger
    {
        Auto = 0,
        Kill = 1,
        PhysicHit = 2,
        PhysicGetHit = 3,
        CritHit = 4,
        Die = 5,
        Dieing = 6,
        Born = 7,
        HpG = 8,
        HpL = 9,
        HpAccum = 10,
        PhysicTargetChanged = 11,
        Doggle = 12,
        Back2City = 13,
        ShieldBroken = 14,
        GetBufSpec = 21,
        HitBufSpec = 22,
    }

    /// <summary>
    /// None is 0, so a player with no set result reads as None.
    /// </summary>
    public enum PlayerResult
    {
        None = 0,
        Win = 1,
        Lose = 2,
        Draw = 3
    }

    /// <summary>
    /// Each state is its own bit, and Normal at 0 means no bits are set. Bits 64, 128 and 256 are
    /// unused between Holy and Speed.
    /// </summary>
    public enum PlayerState
    {
        Normal = 0,
        Silent = 1,
        Chaos = 2,
        Morph = 4,
        Dizz = 8,
        Freeze = 16,
        Holy = 32,
        Speed = 512,
        Sneak = 1024,
        Unreal = 2048,
        Reborn = 4096,
        Wudi = 8192,
        HideModel = 16384,
        /// <summary>
        /// DeadNow is bit 30 (1 &lt;&lt; 30).
        /// </summary>
        DeadNow = 1073741824,
        /// <summary>
        /// Dead is int.MinValue, the sign bit, so any combined state that includes Dead is negative
        /// as an int. For example, Dead | Silent is -2147483647.
        /// </summary>
        Dead = -2147483648
    }

    /// <summary>
    /// The three ranges are separate bits, so Front | Middle | End equals 7.
    /// </summary>
    public enum RangeType
    {
        None = 0,
        Front = 1 << 0,
        Middle = 1 << 1,
        End = 1 << 2,
    }
    /// <summary>
    /// Hide is 0, so an unset display type reads as hidden.
    /// </summary>
    public enum SkiDisplayType
    {
        Hide = 0,
        Show = 1,
        AoYi = 2,
    }

    public enum SkillType
    {
        None = 0,
        Skill = 1,
        Talent = 2,
        Glory = 3,
        Jiban = 4,
        SkiLive = 5,
    }

    /// <summary>
    /// Foot is 0, so an unset socket reads as Foot rather than as a none value.
    /// </summary>
    public enum SocketType
    {
        Foot = 0,
        Body = 1,
        Head = 2,
        Area2d = 3,
        Attack = 4,
    }

    /// <summary>
    /// None is 0, so an unset field reads as no unlock condition.
    /// </summary>
    public enum UnlockType
    {
        None = 0,
        PlayerLv = 1,
        Map = 2,
    }
}
