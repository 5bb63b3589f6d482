/*
 * Builds the screen for naming a new player and four touch minigames, each hosted in its own
 * frame. Every frame binds its child widgets by path in __LoadComponet and then calls
 * base.OnInitialize. The game frames also hand those widgets to the IGameFrame base through
 * overridden properties. Their Update and OnFingerHandler overrides forward per-frame ticks and
 * touches to a game-logic object. A round ends either through OnHide, which releases that object,
 * or through a death path that waits one second, hides the frame and shows ResultFrame with the
 * map and the score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using Util;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine.EventSystems;
using garderel;
using garderel.cfg;
using garderel.tab;
using UnityEngine.SceneManagement;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
namespace garderel.LSharpScript
{
/// <summary>
/// Lets the player pick a native place and a family name from table-driven lists and type a given
/// name, then stores the three parts in PlayerModule. The two text buttons open one picker each,
/// and the confirm button validates the input before saving.
/// </summary>
public class CreatePlayerFrame:ILSharpScript
{
public UnityEngine.RectTransform addr = default(UnityEngine.RectTransform);
public UnityEngine.UI.Text addr_sureText = default(UnityEngine.UI.Text);
public UnityEngine.UI.Text addr_prev = default(UnityEngine.UI.Text);
public UnityEngine.RectTransform family = default(UnityEngine.RectTransform);
public UnityEngine.UI.Text family_sureText = default(UnityEngine.UI.Text);
public UnityEngine.UI.Text family_prev = default(UnityEngine.UI.Text);
public UnityEngine.UI.InputField name = default(UnityEngine.UI.InputField);
public UnityEngine.UI.Text name_Placeholder = default(UnityEngine.UI.Text);
public UnityEngine.UI.Text name_Text = default(UnityEngine.UI.Text);
public UnityEngine.UI.Text name_prev = default(UnityEngine.UI.Text);
public UnityEngine.UI.Button confirm = default(UnityEngine.UI.Button);
public UnityEngine.UI.Text confirm_Text = default(UnityEngine.UI.Text);
public UnityEngine.UI.Text title_Text = default(UnityEngine.UI.Text);
public UnityEngine.UI.Text hint_Text = default(UnityEngine.UI.Text);
public UnityEngine.UI.Image toSure = default(UnityEngine.UI.Image);
public UnityEngine.UI.Text toSure_title_text = default(UnityEngine.UI.Text);
public UnityEngine.UI.Text toSure_hint_text = default(UnityEngine.UI.Text);
public UnityEngine.RectTransform nativePlaceChoice = default(UnityEngine.RectTransform);
public UnityEngine.UI.Text nativePlaceChoice_bg_Text = default(UnityEngine.UI.Text);
public LSharpListSuper nativePlaceChoice_clip_list = default(LSharpListSuper);
public UnityEngine.RectTransform familyChoice = default(UnityEngine.RectTransform);
public UnityEngine.UI.Text familyChoice_bg_Text = default(UnityEngine.UI.Text);
public LSharpListSuper familyChoice_clip_list = default(LSharpListSuper);
public UnityEngine.RectTransform wrong = default(UnityEngine.RectTransform);
/// <summary>
/// Candidate native places, family names and given names taken from the name table. They are filled
/// only when the player has no full name yet, so for a saved profile all three stay empty.
/// </summary>
private System.Collections.Generic.List<string> m_areas = new System.Collections.Generic.List<string>();
private System.Collections.Generic.List<string> m_firsts = new System.Collections.Generic.List<string>();
private System.Collections.Generic.List<string> m_lasts = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Each path must exist under the frame root. Find returns null for a missing child and the
        /// GetComponent call on it then throws, so renamed layout nodes must be renamed here too.
        /// </summary>
        private void __LoadComponet(UnityEngine.Transform transform)
        {
            addr = (transform.Find("@addr")).GetComponent<UnityEngine.RectTransform>();
            addr_sureText = (transform.Find("@addr/@sureText")).GetComponent<UnityEngine.UI.Text>();
            addr_prev = (transform.Find("@addr/prev")).GetComponent<UnityEngine.UI.Text>();
            family = (transform.Find("@family")).GetComponent<UnityEngine.RectTransform>();
            family_sureText = (transform.Find("@family/@sureText")).GetComponent<UnityEngine.UI.Text>();
            family_prev = (transform.Find("@family/prev")).GetComponent<UnityEngine.UI.Text>();
            name = (transform.Find("@name")).GetComponent<UnityEngine.UI.InputField>();
            name_Placeholder = (transform.Find("@name/Placeholder")).GetComponent<UnityEngine.UI.Text>();
            name_Text = (transform.Find("@name/Text")).GetComponent<UnityEngine.UI.Text>();
            name_prev = (transform.Find("@name/prev")).GetComponent<UnityEngine.UI.Text>();
            confirm = (transform.Find("@confirm")).GetComponent<UnityEngine.UI.Button>();
            confirm_Text = (transform.Find("@confirm/Text")).GetComponent<UnityEngine.UI.Text>();
            title_Text = (transform.Find("title/Text")).GetComponent<UnityEngine.UI.Text>();
            hint_Text = (transform.Find("hint/Text")).GetComponent<UnityEngine.UI.Text>();
            toSure = (transform.Find("@toSure")).GetComponent<UnityEngine.UI.Image>();
            toSure_title_text = (transform.Find("@toSure/title_text")).GetComponent<UnityEngine.UI.Text>();
            toSure_hint_text = (transform.Find("@toSure/hint_text")).GetComponent<UnityEngine.UI.Text>();
            nativePlaceChoice = (transform.Find("@nativePlaceChoice")).GetComponent<UnityEngine.RectTransform>();
            nativePlaceChoice_bg_Text = (transform.Find("@nativePlaceChoice/bg/Text")).GetComponent<UnityEngine.UI.Text>();
            nativePlaceChoice_clip_list = (transform.Find("@nativePlaceChoice/clip/@list")).GetComponent<LSharpListSuper>();
            familyChoice = (transform.Find("@familyChoice")).GetComponent<UnityEngine.RectTransform>();
            familyChoice_bg_Text = (transform.Find("@familyChoice/bg/Text")).GetComponent<UnityEngine.UI.Text>();
            familyChoice_clip_list = (transform.Find("@familyChoice/clip/@list")).GetComponent<LSharpListSuper>();
            wrong = (transform.Find("@wrong")).GetComponent<UnityEngine.RectTransform>();
        }
        
        private void __DoInit()
        {
nativePlaceChoice_clip_list.OnInitialize();
familyChoice_clip_list.OnInitialize();
        }
        
        private void __DoUninit()
        {
nativePlaceChoice_clip_list.OnUnInitialize();
familyChoice_clip_list.OnUnInitialize();
        }
        
        private void __DoShow()
        {
nativePlaceChoice_clip_list.OnShow();
familyChoice_clip_list.OnShow();
        }
        
        private void __DoHide()
        {
nativePlaceChoice_clip_list.OnHide();
familyChoice_clip_list.OnHide();
        }
        
        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet((api).transform);
// The item templates for both pickers are loaded by type name and set here, before __DoInit
// initializes the lists.
nativePlaceChoice_clip_list.listItem = ILSharpWrapper.load(typeof(NativePlaceItemPanel).Name);
familyChoice_clip_list.listItem = ILSharpWrapper.load(typeof(FamilyItemPanel).Name);
            __DoInit();
            base.OnInitialize(api);
            confirm.onClick.AddListener(()=>
            {
// Acceptance needs a place and a family shown, a non-empty given name that passes CheckName, and a
// length of at most two characters. For example, a three-character name fails the length test even
// when every character is in range. The place passed on is the formatted text built by
// CodeStr.StrValue, not the raw table entry.
if(string.IsNullOrEmpty(addr_sureText.text)==false&&string.IsNullOrEmpty(family_sureText.text)==false&&string.IsNullOrEmpty(name.text)==false&&CheckName(name.text)==true&&name.text.Length<=2)
{
Singleton<GuiManager>.Inst().HideFrame(api);
// The home page is asked to refresh its name only after PlayerModule.Name has stored the new
// parts.
HSingleton<PlayerModule>.Inst().Name(addr_sureText.text,family_sureText.text,name.text);
T.AsUI<HomePageFrame>().ChangePlayerName();
}
else
{
// On rejection the error panel is shown and the typed given name is replaced with a random
// suggestion, so the player sees a valid example rather than the rejected text. With a saved
// profile there are no suggestions (see below) and the typed name stays.
UnityHelper.Show((wrong),true);
if(m_lasts.Count>0)
{
name.text=m_lasts[UnityEngine.Random.Range(0,m_lasts.Count)];
}
}
            });
// Table rows are scanned only for a new player. A row may supply any of the three parts, and empty
// cells are skipped, so the three lists can differ in length.
if(string.IsNullOrEmpty(HSingleton<PlayerModule>.Inst().FullName())==true)
{
for(int index=0;index<CSingleton<garderel.tab.name>.Inst().RecordList.Count;++index)
{
// Each table record is read through the name table singleton's RecordList.
garderel.cfg.name item=CSingleton<garderel.tab.name>.Inst().RecordList[index];
if(string.IsNullOrEmpty(item.area)==false)
{
m_areas.Add(item.area);
}
if(string.IsNullOrEmpty(item.first)==false)
{
m_firsts.Add(item.first);
}
if(string.IsNullOrEmpty(item.last)==false)
{
m_lasts.Add(item.last);
}
}
}
            (addr_sureText).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
            {
// Opening one picker closes the other, so at most one choice panel is visible at a time.
UnityHelper.Show((nativePlaceChoice),true);
UnityHelper.Hide((familyChoice),true);
            });
            (family_sureText).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
            {
UnityHelper.Show((familyChoice),true);
UnityHelper.Hide((nativePlaceChoice),true);
            });
            name.onValueChanged.AddListener((string text)=>
            {
// Live feedback: the typed text turns red once it passes two characters, the same limit the
// confirm handler enforces.
name_Text.color=text.Length>2?Color.red:Color.white;
            });
((IGuiList<System.Object>)nativePlaceChoice_clip_list).SetValues(m_areas.ToArray());
((IGuiList<System.Object>)familyChoice_clip_list).SetValues(m_firsts.ToArray());
// All popups start hidden and appear only through the button handlers.
UnityHelper.Hide((wrong),true);
UnityHelper.Hide((nativePlaceChoice),true);
UnityHelper.Hide((familyChoice),true);
        }
        
        /// <summary>
        /// New players get a random place, family name and given name on every show, while
        /// returning players see their stored parts. The random branch expects each list to hold at
        /// least one entry, because Random.Range(0,0) returns 0 and indexing an empty list throws.
        /// </summary>
        public override void OnShow()
        {
base.OnShow();
if(string.IsNullOrEmpty(HSingleton<PlayerModule>.Inst().FullName())==true)
{
// The place is wrapped by CodeStr.StrValue here and in ChangeAddr, so both paths show it in the
// same format.
addr_sureText.text=CodeStr.StrValue(ClientErrorCode.CreateNativePlace,m_areas[UnityEngine.Random.Range(0,m_areas.Count)]);
addr_sureText.color=Color.white;
family_sureText.text=m_firsts[UnityEngine.Random.Range(0,m_firsts.Count)];
family_sureText.color=Color.white;
name.text=m_lasts[UnityEngine.Random.Range(0,m_lasts.Count)];
}
else
{
addr_sureText.text=HSingleton<PlayerModule>.Inst().addr;
family_sureText.text=HSingleton<PlayerModule>.Inst().firstName;
name.text=HSingleton<PlayerModule>.Inst().lastName;
}
        }
        
        /// <summary>
        /// Shows the chosen place in the same formatted text as OnShow and closes the place picker.
        /// </summary>
        public void ChangeAddr(System.String str)
        {
addr_sureText.text=CodeStr.StrValue(ClientErrorCode.CreateNativePlace,str);
addr_sureText.color=Color.white;
UnityHelper.Hide((nativePlaceChoice),true);
        }
        
        /// <summary>
        /// Stores the chosen family name unchanged and closes the family picker.
        /// </summary>
        public void ChangeFirstsName(System.String str)
        {
family_sureText.text=str;
family_sureText.color=Color.white;
UnityHelper.Hide((familyChoice),true);
        }
        
        /// <summary>
        /// Returns true only if every character's code lies between 19968 and 40891 inclusive. An
        /// empty string returns true because the loop never runs, so the confirm handler rejects
        /// empty text separately.
        /// </summary>
        private bool CheckName(System.String name)
        {
bool valid=true;
char[] chars=name.ToCharArray();
if(chars.Length>2&&chars.Length==0)
{
return false;
}
for(int index=0;index<chars.Length;++index)
{
if(chars[index]<19968||chars[index]>40891)
{
valid=false;
}
}
return valid;
        }
    }

/// <summary>
/// Runs the CrossStreet game. The scene scrolls while m_CloseMove is set, and the car starts moving
/// after the first touch. Holding a finger drives fast and lifting it drives slow.
/// </summary>
public class CrossStreetFrame:IGameFrame
{
public UnityEngine.UI.Button setting = default(UnityEngine.UI.Button);
public UnityEngine.UI.Text score = default(UnityEngine.UI.Text);
public UnityEngine.UI.Button StartGameBtn = default(UnityEngine.UI.Button);
public UnityEngine.RectTransform Hide = default(UnityEngine.RectTransform);
public UnityEngine.UI.Button closeUIButton = default(UnityEngine.UI.Button);
/// <summary>
/// m_openGame turns true on the first finger down and gates car movement and scoring. m_CloseMove
/// keeps the scene scrolling until the game-end callback clears it.
/// </summary>
bool m_openGame = false;
bool m_CloseMove = false;
private garderel.CrossStreet m_crossStreet=new garderel.CrossStreet();
        private void __LoadComponet(UnityEngine.Transform transform)
        {
            setting = (transform.Find("@setting")).GetComponent<UnityEngine.UI.Button>();
            score = (transform.Find("@score")).GetComponent<UnityEngine.UI.Text>();
            StartGameBtn = (transform.Find("@StartGameBtn")).GetComponent<UnityEngine.UI.Button>();
            Hide = (transform.Find("@Hide")).GetComponent<UnityEngine.RectTransform>();
            closeUIButton = (transform.Find("@closeUIButton")).GetComponent<UnityEngine.UI.Button>();
        }
        
        private void __DoInit()
        {
        }
        
        private void __DoUninit()
        {
        }
        
        private void __DoShow()
        {
        }
        
        private void __DoHide()
        {
        }
        
        /// <summary>
        /// These overrides give the IGameFrame base the widgets bound in __LoadComponet, which it
        /// reads only through these properties.
        /// </summary>
        protected override UnityEngine.UI.Button settingButton
        {
            get {
                return setting;
            }
        }
        
        protected override UnityEngine.UI.Text scoreText
        {
            get {
                return score;
            }
        }
        
        protected override UnityEngine.UI.Button OpenGameBtn
        {
            get {
                return StartGameBtn;
            }
        }
        
        protected override UnityEngine.UI.Button TeachUICloseBtn
        {
            get {
                return closeUIButton;
            }
        }
        
        protected override UnityEngine.Transform TeachUI
        {
            get {
                return Hide;
            }
        }
        
        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet((api).transform);
            __DoInit();
            base.OnInitialize(api);
        }
        
        public override void OnUnInitialize()
        {
            base.OnUnInitialize();
        }
        
        public override void OnShow()
        {
base.OnShow();
// The callback passed to CrossStreet ends the game with the flag it reports and stops scene
// scrolling. Initialize runs before the flags are reset, so each new round starts not yet driving
// but scrolling.
m_crossStreet.Initialize(m_map.mapRes,(bool end)=>
             {
api.coroutineHelper.StartCoroutine(EndGame(end));m_CloseMove=false;
});
m_openGame=false;
m_CloseMove=true;
            OpenBeforeGame();
        }
        
        public override void OnHide()
        {
// EndGame(true) releases the CrossStreet state one frame later and then stops every coroutine of
// this frame, including itself.
api.coroutineHelper.StartCoroutine(EndGame(true));
            base.OnHide();
        }
        
        protected override void Update()
        {
// The scene moves every frame, but car movement and the score read-back from GetPlayerNum happen
// only after the first touch.
m_crossStreet.MoveScene(m_CloseMove);
if(m_openGame==true)
{
m_crossStreet.MoveCar();
m_score=m_crossStreet.GetPlayerNum();
scoreText.text=m_score.ToString();
}
        }
        
        protected override void OnPrepared()
        {
base.OnPrepared();
        }
        
        protected override void OnFingerHandler(FingerEvent eventData)
        {
// Speed changes are ignored once the car is Dead. A down event starts the game on first use and
// switches to DrivingQuick; an up event switches to DrivingSlow.
if(eventData.GetType()==typeof(FingerDownEvent)&&m_crossStreet.m_carStatus!=CrossStreet.CarStatus.Dead)
{
if(m_openGame==false)
{
m_openGame=!m_openGame;
}
m_crossStreet.m_carStatus=CrossStreet.CarStatus.DrivingQuick;
}
else if(eventData.GetType()==typeof(FingerUpEvent)&&m_crossStreet.m_carStatus!=CrossStreet.CarStatus.Dead)
{
m_crossStreet.m_carStatus=CrossStreet.CarStatus.DrivingSlow;
}
        }
        
        /// <summary>
        /// There are two endings. With DeleteNow, it waits one frame, releases the game and stops
        /// all coroutines. Otherwise it plays the death, waits one second on the FightAnimTime
        /// clock, hides the frame and gives ResultFrame the map and the score.
        /// </summary>
        private System.Collections.IEnumerator EndGame(System.Boolean DeleteNow)
        {
if(DeleteNow==true)
{
yield return null;
m_crossStreet.UnInitialize();
api.coroutineHelper.StopAll();
}
else
{
m_crossStreet.PlayerDead();
yield return WaitSeconds.Delay(1f,TimeType.FightAnimTime);
Singleton<GuiManager>.Inst().HideFrame(api);
T.AsUI<ResultFrame>().Display(m_map,m_score);
}
        }
    }

/// <summary>
/// Runs the CutTree game. A health bar drains over time, each successful punch adds score and
/// health, and the round ends when health runs out or a punch fails.
/// </summary>
public class CutTreeFrame:IGameFrame
{
public GuiBar hp = default(GuiBar);
public UnityEngine.UI.Button setting = default(UnityEngine.UI.Button);
public UnityEngine.UI.Text score = default(UnityEngine.UI.Text);
public UnityEngine.UI.Button StartGameBtn = default(UnityEngine.UI.Button);
public UnityEngine.UI.Image Hint = default(UnityEngine.UI.Image);
public UnityEngine.UI.Button HintClickAnyWhereBtn = default(UnityEngine.UI.Button);
private garderel.CutTree m_cutTree=new garderel.CutTree();
/// <summary>
/// Health state for the bar. OnShow recreates it with the same arguments, so each round starts
/// fresh. m_awardHp is the health gained per successful punch.
/// </summary>
RangeValue m_hp=new RangeValue(5000,10000);
int m_awardHp=200;
        private void __LoadComponet(UnityEngine.Transform transform)
        {
            hp = (transform.Find("@hp")).GetComponent<GuiBar>();
            setting = (transform.Find("@setting")).GetComponent<UnityEngine.UI.Button>();
            score = (transform.Find("@score")).GetComponent<UnityEngine.UI.Text>();
            StartGameBtn = (transform.Find("@StartGameBtn")).GetComponent<UnityEngine.UI.Button>();
            Hint = (transform.Find("@Hint")).GetComponent<UnityEngine.UI.Image>();
            HintClickAnyWhereBtn = (transform.Find("@HintClickAnyWhereBtn")).GetComponent<UnityEngine.UI.Button>();
        }
        
        private void __DoInit()
        {
        }
        
        private void __DoUninit()
        {
        }
        
        private void __DoShow()
        {
        }
        
        private void __DoHide()
        {
        }
        
        protected override UnityEngine.UI.Button settingButton
        {
            get {
                return setting;
            }
        }
        
        protected override UnityEngine.UI.Text scoreText
        {
            get {
                return score;
            }
        }
        
        protected override UnityEngine.UI.Button TeachUICloseBtn
        {
            get {
                return HintClickAnyWhereBtn;
            }
        }
        
        protected override UnityEngine.Transform TeachUI
        {
            get {
                // The Hint image's transform serves as the tutorial panel for the base.
                return (Hint).transform;
            }
        }
        
        protected override UnityEngine.UI.Button OpenGameBtn
        {
            get {
                return StartGameBtn;
            }
        }
        
        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet((api).transform);
            __DoInit();
            base.OnInitialize(api);
        }
        
        public override void OnShow()
        {
            base.OnShow();
m_hp=new RangeValue(5000,10000);
// The bar is set to half directly instead of from m_hp; from the first Update on, DisplayHp sets
// it from m_hp.
hp.value=0.5f;
score.text=m_score.ToString();
// CutTree gets no callback, so this frame detects death itself in Update and OnFingerHandler.
m_cutTree.Initialize(m_map.mapRes,null);
        }
        
        public override void OnHide()
        {
m_cutTree.UnInitialize();
api.coroutineHelper.StopAll();
            base.OnHide();
        }
        
        /// <summary>
        /// Drain is about 1500 health per second scaled by frame time: at a deltaTime of 0.02 the
        /// drop is RoundToInt(30) = 30 per frame. DieProc is reached once, because DisplayHp then
        /// clamps current to 0 and the outer test fails on every later frame.
        /// </summary>
        protected override void Update()
        {
if(m_hp.current>0)
{
m_hp.current-=Mathf.RoundToInt(Time.deltaTime*1500);
if(m_hp.current<=0)
{
DieProc();
}
DisplayHp();
}
        }
        
        protected override void OnFingerHandler(FingerEvent eventData)
        {
Vector2 point;
// A press on the left half of the screen punches on the left, otherwise on the right.
if(eventData.GetType()==typeof(FingerDownEvent)&&Framework.ScreenToRectangleLocal(eventData.Position,out point,null))
{
// A successful punch gives one point and m_awardHp health; any excess over max is clamped by
// DisplayHp on the next Update.
if(m_cutTree.Punch(point.x<0))
{
m_score++;
score.text=m_score.ToString();
m_hp.current+=m_awardHp;
}
else
{
// A punch into a branch stops the game; the results come after the death is shown.
m_prepared=false;
m_cutTree.PlayerDie();
api.coroutineHelper.StartCoroutine(CrashDeath());
}
}
        }
        
        /// <summary>
        /// Gives the death one second on the FightAnimTime clock before the results appear.
        /// </summary>
        private System.Collections.IEnumerator CrashDeath()
        {
            yield return WaitSeconds.Delay(1f,TimeType.FightAnimTime);
DieProc();
        }
        
        /// <summary>
        /// Clamps current into the range 0 to max and sets the bar to current/max. For example,
        /// 10200 with a max of 10000 is cut to 10000 and shows 1.0, while 2500 shows 0.25.
        /// </summary>
        private void DisplayHp()
        {
if(m_hp.current>m_hp.max)
{
m_hp.current=m_hp.max;
}
if(m_hp.current<0)
{
m_hp.current=0;
}
hp.value=m_hp.current*1f/m_hp.max;
        }
        
        /// <summary>
        /// Shared end of both death paths: it hides this frame, then shows ResultFrame with the map
        /// and the final score.
        /// </summary>
        private void DieProc()
        {
Singleton<GuiManager>.Inst().HideFrame(api);
T.AsUI<ResultFrame>().Display(m_map,m_score);
        }
    }

/// <summary>
/// Runs the FlappyMan game. Before the first tap, FlappyMan.BeforeStartGame runs every frame; the
/// first tap starts the game, and every tap adds force. FlappyMan reports scoring and the end of
/// the round through the two actions registered in OnShow.
/// </summary>
public class FlappyManFrame:IGameFrame
{
public UnityEngine.UI.Button setting = default(UnityEngine.UI.Button);
public UnityEngine.UI.Text score = default(UnityEngine.UI.Text);
public UnityEngine.UI.Image Image_number = default(UnityEngine.UI.Image);
public UnityEngine.UI.Text Image_number_Text = default(UnityEngine.UI.Text);
public UnityEngine.UI.Image Image_jock = default(UnityEngine.UI.Image);
public UnityEngine.UI.Button StartGameBtn = default(UnityEngine.UI.Button);
public UnityEngine.RectTransform Hide = default(UnityEngine.RectTransform);
public UnityEngine.UI.Button closeUIButton = default(UnityEngine.UI.Button);
private garderel.FlappyMan m_flappyMan=new garderel.FlappyMan();
/// <summary>
/// m_openGame is cleared by EndGame to stop the per-frame steps. m_openForce is set by each tap
/// until CheckForce returns true. m_btnOpenGame records whether the first tap has started the game.
/// </summary>
bool m_openGame=false;
bool m_openForce=false;
bool m_btnOpenGame=false;
        private void __LoadComponet(UnityEngine.Transform transform)
        {
            setting = (transform.Find("@setting")).GetComponent<UnityEngine.UI.Button>();
            score = (transform.Find("@score")).GetComponent<UnityEngine.UI.Text>();
            Image_number = (transform.Find("@Image_number")).GetComponent<UnityEngine.UI.Image>();
            Image_number_Text = (transform.Find("@Image_number/@Text")).GetComponent<UnityEngine.UI.Text>();
            Image_jock = (transform.Find("@Image_jock")).GetComponent<UnityEngine.UI.Image>();
            StartGameBtn = (transform.Find("@StartGameBtn")).GetComponent<UnityEngine.UI.Button>();
            Hide = (transform.Find("@Hide")).GetComponent<UnityEngine.RectTransform>();
            closeUIButton = (transform.Find("@closeUIButton")).GetComponent<UnityEngine.UI.Button>();
        }
        
        private void __DoInit()
        {
        }
        
        private void __DoUninit()
        {
        }
        
        private void __DoShow()
        {
        }
        
        private void __DoHide()
        {
        }
        
        protected override UnityEngine.UI.Button settingButton
        {
            get {
                return setting;
            }
        }
        
        protected override UnityEngine.UI.Text scoreText
        {
            get {
                return score;
            }
        }
        
        protected override UnityEngine.UI.Button OpenGameBtn
        {
            get {
                return StartGameBtn;
            }
        }
        
        protected override UnityEngine.UI.Button TeachUICloseBtn
        {
            get {
                return closeUIButton;
            }
        }
        
        protected override UnityEngine.Transform TeachUI
        {
            get {
                return Hide;
            }
        }
        
        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet((api).transform);
            __DoInit();
            base.OnInitialize(api);
        }
        
        public override void OnUnInitialize()
        {
            base.OnUnInitialize();
        }
        
        public override void OnShow()
        {
base.OnShow();
// Each show hides the penalty and number images and resets the flags, so the next first tap starts
// a new round.
UnityHelper.Hide((Image_jock),true);
UnityHelper.Hide((Image_number),true);
m_openGame=true;
m_openForce=true;
m_btnOpenGame=false;
score.text=m_score.ToString();
// The number text starts at entry 0 of ZeroToNine until the first score change.
Image_number_Text.text=garderel.PopUpWindowsUIFrame.Inst().ZeroToNine[0];
// Actions are registered before Initialize: the first sends score changes to OpenUIAndMusic, the
// second ends the game with the flag it passes.
m_flappyMan.GetAction((bool addScore)=>OpenUIAndMusic(addScore), (bool DeleteNow)=>
          {
api.coroutineHelper.StartCoroutine(EndGame(DeleteNow));
          });
m_flappyMan.Initialize(m_map.mapRes,null);
            OpenBeforeGame();
        }
        
        public override void OnHide()
        {
m_flappyMan.UnInitialize();
api.coroutineHelper.StartCoroutine(EndGame(true));
            base.OnHide();
        }
        
        protected override void OnFingerHandler(FingerEvent eventData)
        {
if(eventData.GetType()==typeof(FingerDownEvent))
{
if(m_btnOpenGame==false)
{
m_flappyMan.StartGame();
m_btnOpenGame=true;
}
m_openForce=true;
m_flappyMan.AddForce();
}
        }
        
        protected override void Update()
        {
// Game steps run only after the first tap and until EndGame clears m_openGame; CheckHigh,
// MoveScene, MoveLoops and CreateScene run in that order each frame.
if(m_btnOpenGame==true&&m_openGame==true)
{
if(m_openForce==true&&m_flappyMan.CheckForce()==true)
{
m_openForce=false;
}
m_flappyMan.CheckHigh();
m_flappyMan.MoveScene();
m_flappyMan.MoveLoops();
m_flappyMan.CreateScene();
}
else if(m_btnOpenGame==false)
{
m_flappyMan.BeforeStartGame();
}
        }
        
        private System.Collections.IEnumerator EndGame(System.Boolean DeleteNow)
        {
// m_openGame is cleared first, so Update stops stepping the game during the one-frame or
// one-second wait.
m_openGame=false;
if(DeleteNow==true)
{
yield return null;
m_flappyMan.EndGame();
api.coroutineHelper.StopAll();
}
else
{
m_flappyMan.PlayerDead();
yield return WaitSeconds.Delay(1f,TimeType.FightAnimTime);
Singleton<GuiManager>.Inst().HideFrame(api);
T.AsUI<ResultFrame>().Display(m_map,m_score);
}
        }
        
        /// <summary>
        /// A scoring event adds one point and, for scores 1 to 99, plays the number sound for it;
        /// going from 99 to 100 plays nothing. Any other event takes one point off and shows
        /// Image_jock for 1.5 seconds. In both cases the score text and the number image are
        /// refreshed.
        /// </summary>
        private void OpenUIAndMusic(System.Boolean addScore)
        {
if(addScore==true)
{
m_score+=1;
if(m_score>0&&m_score<100)
{
api.coroutineHelper.StartCoroutine(garderel.MusicFrame.Inst().OpenNumMusic(m_score));
}
}
else
{
m_score-=1;
UnityHelper.Show((Image_jock),true);
api.coroutineHelper.StartCoroutine(CloseUI());
}
score.text=m_score.ToString();
garderel.PopUpWindowsUIFrame.Inst().ChangeNumOfUI(Image_number,Image_number_Text,m_score);
        }
        
        private System.Collections.IEnumerator CloseUI()
        {
            // Hides Image_jock after 1.5 seconds on the FightAnimTime clock; each penalty starts
            // its own timer.
            yield return WaitSeconds.Delay(1.5f,TimeType.FightAnimTime);
UnityHelper.Hide((Image_jock),true);
        }
    }

/// <summary>
/// Runs the FlyCutter game. Each accepted tap throws one cut, numbered by m_num. A failure reported
/// by FlyCutter ends the round with a game-over animation.
/// </summary>
public class FlyCutterFrame:IGameFrame
{
public UnityEngine.UI.Button setting = default(UnityEngine.UI.Button);
public UnityEngine.UI.Text score = default(UnityEngine.UI.Text);
public UnityEngine.UI.Button StartGameBtn = default(UnityEngine.UI.Button);
public UnityEngine.RectTransform Hide = default(UnityEngine.RectTransform);
public UnityEngine.UI.Button closeUIButton = default(UnityEngine.UI.Button);
private garderel.FlyCutter m_flyCutter=new garderel.FlyCutter();
/// <summary>
/// Number of the next cut passed to AddCut. It is reset to 1 on each show and advanced by AddCut's
/// second callback.
/// </summary>
int m_num=0;
        private void __LoadComponet(UnityEngine.Transform transform)
        {
            setting = (transform.Find("@setting")).GetComponent<UnityEngine.UI.Button>();
            score = (transform.Find("@score")).GetComponent<UnityEngine.UI.Text>();
            StartGameBtn = (transform.Find("@StartGameBtn")).GetComponent<UnityEngine.UI.Button>();
            Hide = (transform.Find("@Hide")).GetComponent<UnityEngine.RectTransform>();
            closeUIButton = (transform.Find("@closeUIButton")).GetComponent<UnityEngine.UI.Button>();
        }
        
        private void __DoInit()
        {
        }
        
        private void __DoUninit()
        {
        }
        
        private void __DoShow()
        {
        }
        
        private void __DoHide()
        {
        }
        
        protected override UnityEngine.UI.Button settingButton
        {
            get {
                return setting;
            }
        }
        
        protected override UnityEngine.UI.Text scoreText
        {
            get {
                return score;
            }
        }
        
        protected override UnityEngine.UI.Button OpenGameBtn
        {
            get {
                return StartGameBtn;
            }
        }
        
        protected override UnityEngine.UI.Button TeachUICloseBtn
        {
            get {
                return closeUIButton;
            }
        }
        
        protected override UnityEngine.Transform TeachUI
        {
            get {
                return Hide;
            }
        }
        
        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet((api).transform);
            __DoInit();
            base.OnInitialize(api);
        }
        
        public override void OnUnInitialize()
        {
            base.OnUnInitialize();
        }
        
        public override void OnShow()
        {
base.OnShow();
m_num=1;
// The callback receives two objects that EndGame hands on to GameOverAnim.
m_flyCutter.GetCallback((UnityEngine.Transform first,UnityEngine.GameObject next)=>
                {
api.coroutineHelper.StartCoroutine(EndGame(false,first,next));
});
m_flyCutter.Initialize(m_map.mapRes,null);
            OpenBeforeGame();
        }
        
        public override void OnHide()
        {
api.coroutineHelper.StartCoroutine(EndGame(true));
            base.OnHide();
        }
        
        protected override void Update()
        {
m_flyCutter.MoveScene();
// The score text follows GetScore every frame, and m_score is overwritten with that value each
// time.
m_score=m_flyCutter.GetScore();
scoreText.text=m_score.ToString();
        }
        
        protected override void OnFingerHandler(FingerEvent eventData)
        {
// A tap is accepted only while OpenClick returns true. Setting m_openClick false right after
// starting AddCut refuses further taps while it stays false.
if(eventData.GetType()==typeof(FingerDownEvent)&&m_flyCutter.OpenClick()==true)
{
api.coroutineHelper.StartCoroutine(m_flyCutter.AddCut(m_num,()=>
                {
m_score++;
}, ()=>
                {
m_num++;
}
));
m_flyCutter.m_openClick=false;
}
        }
        
        /// <summary>
        /// first and next default to null for the hide path, which does not use them. The other
        /// path starts GameOverAnim without waiting for it, then waits one second before showing
        /// the results.
        /// </summary>
        private System.Collections.IEnumerator EndGame(System.Boolean DeleteNow, UnityEngine.Transform first = null, UnityEngine.GameObject next = null)
        {
if(DeleteNow==true)
{
yield return null;
m_flyCutter.UnInitialize();
api.coroutineHelper.StopAll();
}
else
{
api.coroutineHelper.StartCoroutine(m_flyCutter.GameOverAnim(first,next));
yield return WaitSeconds.Delay(1f,TimeType.FightAnimTime);
Singleton<GuiManager>.Inst().HideFrame(api);
T.AsUI<ResultFrame>().Display(m_map,m_score);
}
        }
    }
}
