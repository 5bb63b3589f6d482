/*
 * Integer codes grouped by number range, with one block of 20xxx values per screen or minigame.
 * TripleJump passes TripleJump_Score to CodeStr.StrValue and splits the returned text on '|' to
 * get its talk lines.
 */
namespace garderel {
    public class ClientErrorCode {
        public const int Retry = 10001; // 重试
        public const int PvpTitleName = 20001;
        public const int HowAwayToTuesday = 20002;
        public const int PvpJumpGame = 20003;
        public const int PvpLookTime = 20004;
        public const int PvpLookFirstName = 20005;
        public const int PvpLookAddr = 20006;
        public const int ResultTitleName = 20101;
        public const int ResultAppraise = 20102;
        public const int ResultAppraiseMusic = 20103;
        public const int CreateNativePlace = 20201;
        public const int LevelUp_TalkHp = 20301;
        public const int HomePackagePlayer = 20401; // 探险家
        public const int HomePackageOutPlayer = 20402; // 探险家
        public const int HomePackagePlayerMessage = 20403;
        public const int HomePackagePlayerOutMessage = 20404; // 探险家留言解释
        public const int HomePackageNpcSpeak = 20405;
        public const int HomePackageCanEnterGame = 20406; // 进入游戏解释
        public const int HomePackageCannotEnterGame = 20407; // 未获得可进入游戏解释
        /// <summary>
        /// The text behind this code must hold at least three '|'-separated lines, because
        /// TripleJump reads indexes 0 to 2 directly.
        /// </summary>
        public const int TripleJump_Score = 20501; // 跳次挑战说话
        public const int BeatMonsterNum = 20601;
        public const int BeatMonsterAreaShow = 20602;
        public const int BeatMonsterPlayerShow = 20603;
        public const int BeatMonsterGameName = 20604; // 打怪游戏
        public const int BeatMonster_monsterCheckNum = 20605;
        public const int BeatMonster_playerCheckNum = 20606; // 我消灭了怪物数量
        public const int BeatMonster_PlayerName = 20607; // 我
        public const int LvRealm = 50001; // 关卡说话
    }
}
