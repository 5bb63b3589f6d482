/*
 * Named int constants grouped by prefix into Pvp_, D3_ and UI_ entries. The struct has only const
 * members, so callers use the values directly and never need an instance. A const is copied into
 * each caller when that caller is compiled, so code that uses these names must be rebuilt after a
 * value changes. No two names here share a value.
 */
namespace res
{
	public struct FX
	{
		/// <summary>
		/// The two Pvp_ values are the only ones in the 100xxx range.
		/// </summary>
		public const int Pvp_Finish = 100053;
		public const int Pvp_Replaced = 100054;
		/// <summary>
		/// The D3_ block runs from 102003 to 102010 and then from 102017 to 102049. No names here
		/// use 102011 to 102016.
		/// </summary>
		public const int D3_SelectValid = 102003;
		public const int D3_SelectInvalid = 102004;
		public const int D3_SkillGet = 102005;
		public const int D3_SkillHave = 102006;
		public const int D3_SkillNone = 102007;
		public const int D3_SkillMove = 102008;
		public const int D3_Prepared = 102009;
		public const int D3_SkillArrow = 102010;
		public const int D3_SplashGo = 102017;
		public const int D3_SplashRet = 102018;
		public const int D3_MapHasTask = 102019;
		public const int D3_MapDoing = 102020;
		public const int D3_MapDrop = 102021;
		public const int D3_PvpShopNotBuy = 102022;
		public const int D3_NdjChange = 102023;
		public const int D3_ValidSkiArea = 102024;
		public const int D3_PlaceAnswerWrong = 102025;
		public const int D3_CampBlue = 102026;
		public const int D3_CampRed = 102027;
		public const int D3_Camp = 102028;
		public const int D3_RaxAdd = 102029;
		public const int D3_RaxRmv = 102030;
		public const int D3_RaxLvUpTip = 102031;
		public const int D3_RaxLvUp = 102032;
		public const int D3_HeroLvUp = 102033;
		public const int D3_PassGate = 102034;
		public const int D3_RaxGridTip = 102035;
		public const int D3_RaxGridValidTip = 102036;
		public const int D3_Shield = 102037;
		public const int D3_Reborn = 102038;
		public const int D3_Recom = 102039;
		public const int D3_Rax_Lv = 102040;
		public const int D3_Transport = 102041;
		public const int D3_BreakThrough = 102042;
		public const int D3_BreakThroughCarrot = 102043;
		public const int D3_Transport_Green = 102044;
		public const int D3_Transport_Blue = 102045;
		public const int D3_Transport_Red = 102046;
		public const int D3_Transport_Chao = 102047;
		public const int D3_BastionLvUp = 102048;
		public const int D3_RaxLocked = 102049;
		/// <summary>
		/// The UI_ values are spread over the 101xxx, 103xxx and 104xxx ranges, and they are not
		/// listed in numeric order. Look a value up by its name rather than by its place in the
		/// list.
		/// </summary>
		public const int UI_FirstLayer = 101001;
		public const int UI_Ink = 101002;
		public const int UI_Spell_Suit = 101003;
		public const int UI_Spell_Select = 101004;
		public const int UI_Spell_Strength = 101005;
		public const int UI_ChapterAward = 101006;
		public const int UI_ChapterQuick = 101007;
		public const int UI_d3LevelUp = 101008;
		public const int UI_uiLevelUp = 101009;
		public const int UI_d3StepUp = 101010;
		public const int UI_uiStepUp = 101011;
		/// <summary>
		/// The active cool-down value, 101014, is listed before the passive one, 101013.
		/// </summary>
		public const int UI_uiSkillActiveCoolDown = 101014;
		public const int UI_uiSkillPassiveCoolDown = 101013;
		public const int UI_uiLevelUp1 = 101019;
		public const int UI_uiStepUp1 = 101020;
		public const int UI_levelUp = 101021;
		public const int UI_Dieing = 101022;
		public const int UI_SpellStrength = 101030;
		public const int UI_SmallLight = 101032;
		/// <summary>
		/// BigLight, 101035, is listed above LineLight, 101034.
		/// </summary>
		public const int UI_BigLight = 101035;
		public const int UI_LineLight = 101034;
		public const int UI_NdjDian = 101036;
		public const int UI_ShopItem = 101044;
		public const int UI_Osd = 101048;
		public const int UI_Fight = 101055;
		/// <summary>
		/// The Fly names below sit in the 104xxx range, with no names at 104004 or 104005.
		/// </summary>
		public const int UI_Token_Fly = 104001;
		public const int UI_Box_Fly = 104002;
		public const int UI_Skill_Fly = 104003;
		public const int UI_Question_Fly = 104006;
		public const int UI_Chaos_NpcAttackFly = 104007;
		public const int UI_Chaos_PlayHurt = 104008;
		/// <summary>
		/// These three values start the 103xxx group. More 103xxx values follow after the two
		/// 101xxx entries below.
		/// </summary>
		public const int UI_HangUpDrop = 103006;
		public const int UI_Divini = 103007;
		public const int UI_Ev = 103008;
		/// <summary>
		/// The list returns to the 101xxx range here after the 104xxx and 103xxx entries.
		/// </summary>
		public const int UI_SpellReplace = 101061;
		public const int UI_Countdown = 101076;
		/// <summary>
		/// From here to the end every value is in the 103xxx range, with no names at 103013 or
		/// 103014.
		/// </summary>
		public const int UI_CardFlayBack = 103009;
		public const int UI_CardAdd = 103010;
		public const int UI_CardRmv = 103011;
		public const int UI_CardSel = 103012;
		public const int UI_Loading = 103015;
		public const int UI_Recom = 103016;
		public const int UI_FightHp = 103017;
		public const int UI_ChaoClick = 103018;
		public const int UI_ChaoHeroDisplay = 103019;
	}

}
