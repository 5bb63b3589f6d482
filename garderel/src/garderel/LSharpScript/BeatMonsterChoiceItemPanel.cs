/*
 * Shows one choice entry for a monster-beating prompt. OnInitialize finds the "@Text" label and
 * makes the button click log the chosen count. SetValue then stores the entry, picks a random
 * count and writes the formatted label from the entry's area and total.
 */
using System;
using UnityEngine;
using garderel;
using UnityEngine.UI;
namespace garderel.LSharpScript
{
    public class BeatMonsterChoiceItemPanel : ILSharpScript
    {
		BestMonsterNum m_monsterNum = new BestMonsterNum();
		public Text Text;
		int Num;
		void __LoadComponet(Transform transform)
		{
			Text = transform.Find("@Text").GetComponent<Text>();
		}
		void __DoInit()
		{
		}
		void __DoUninit()
		{
		}
		void __DoShow()
		{
		}
		void __DoHide()
		{
		}
		public override void OnInitialize(BehaviorWrapper api)
		{
			__LoadComponet(api.transform);
			__DoInit();
			base.OnInitialize(api);
			api.GetComponent<Button>().onClick.AddListener(()=>{
				Debug.Log(Num);
			});
		}
		public void SetValue(BestMonsterNum entry)
		{
			m_monsterNum = entry;
			// Integer Range excludes its upper bound, so an entry.Num of 20 gives a Num from 3 to
			// 9.
			Num = UnityEngine.Random.Range(3,entry.Num/2);
			Text.text = CodeStr.StrValue(ClientErrorCode.BeatMonsterPlayerShow,entry.AreaStr,Num,entry.Num);
		}
	}
}
