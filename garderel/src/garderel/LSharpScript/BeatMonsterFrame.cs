/*
 * Shows the area selection list for the monster fight and a button back to the home page. At setup
 * it pairs each '|'-separated monster count from one code string with the record at the same index
 * in the name table, and hands the filled entries to the list container.
 */
using garderel.cfg;
using garderel.LSharpScript;
using garderel.tab;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace garderel.LSharpScript
{
    /// <summary>
    /// One list row: the formatted area label and its monster count.
    /// </summary>
    public class BestMonsterNum
    {
        public string AreaStr;
        public int Num;
    }

    public class BeatMonsterFrame : ILSharpScript
    {
        public Button setting;
        public RectTransform choice;
        public LSharpListContainer choice_beatmonster;

        void __LoadComponet(Transform transform)
        {
            setting = transform.Find("@setting").GetComponent<Button>();
            choice = transform.Find("@choice").GetComponent<RectTransform>();
            choice_beatmonster = transform.Find("@choice/@beatmonster").GetComponent<LSharpListContainer>();
        }
        void __DoInit()
        {
            choice_beatmonster.OnInitialize();
        }
        void __DoUninit()
        {
            choice_beatmonster.OnUnInitialize();
        }
        void __DoShow()
        {
            choice_beatmonster.OnShow();
        }
        void __DoHide()
        {
            choice_beatmonster.OnHide();
        }

        /// <summary>
        /// Filled only by PushNameInChoiceList during OnInitialize, and never cleared.
        /// </summary>
        List<BestMonsterNum> m_bestMonsterNum = new List<BestMonsterNum>();

        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);

            __DoInit();

            base.OnInitialize(api);

            PushNameInChoiceList();

            #region event
            //按下结束游戏button
            setting.onClick.AddListener(delegate ()
            {
                Singleton<GuiManager>.Inst().ReplaceAll(typeof(HomePageFrame).Name, false);
            }); 
            #endregion
        }

        private void PushNameInChoiceList()
        {
            // Count i belongs to name record i, so the name table must have at least as many
            // records as there are counts, and each count must parse as an int.
            string[] monsterCounts = CodeStr.StrValue(ClientErrorCode.BeatMonsterNum).Split(new char[] { '|' });
            for (int i = 0; i < monsterCounts.Length; i++)
            {
                cfg.name record = CSingleton<tab.name>.Inst().RecordList[i];
                // Records with an empty area are skipped but keep their index. With counts
                // "10|20|30" and record 1 empty, the list gets two rows, with counts 10 and 30.
                if (!string.IsNullOrEmpty(record.area))
                {
                    BestMonsterNum entry = new BestMonsterNum();
                    entry.AreaStr = CodeStr.StrValue(ClientErrorCode.BeatMonsterAreaShow, record.area);
                    entry.Num = int.Parse(monsterCounts[i]);
                    m_bestMonsterNum.Add(entry);
                }
            }
            choice_beatmonster.SetValues(m_bestMonsterNum.ToArray());
        }
    }
}
