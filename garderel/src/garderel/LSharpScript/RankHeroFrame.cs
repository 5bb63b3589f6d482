/*
 * A rank screen that wires four buttons to a RankHero view: left and right page through it, close
 * returns to the home page frame, and prise grants a daily coin reward. On each show the view is
 * filled with one PvE top list per map record, read from PlayerModule in the map table's order.
 * The reward button is shown only when the stored claim date differs from today's date. Hiding
 * tears the view down and stops the frame's coroutines.
 */
using garderel;
using Util;
using UnityEngine.UI;
using garderel.cfg;
using garderel.tab;
using garderel.pps;
using System;
using System.Collections.Generic;
using UnityEngine;
using static garderel.HttpNetwork;

namespace garderel.LSharpScript
{
    public class RankHeroFrame : ILSharpScript
    {
        public Button left;
        public Button right;
        public Button prise;
        public Button close;
    
    	private void __LoadComponet(Transform transform) {
    		left = transform.Find("@left").GetComponent<Button >();
    		right = transform.Find("@right").GetComponent<Button >();
    		prise = transform.Find("@prise").GetComponent<Button >();
    		close = transform.Find("@close").GetComponent<Button >();
    	}
    
    	private void __DoInit() {
    	}
    
    	private void __DoUninit() {
    	}
    
    	private void __DoShow() {
    	}
    
    	private void __DoHide() {
    	}
    
        RankHero m_rankHero = new RankHero();
        /// <summary>
        /// Coins added by one prise click. Claiming also stores the current time in PlayerModule's
        /// rankHero, which blocks another claim until the date changes.
        /// </summary>
        const int PriseCoin = 20000;
        
        public override void OnInitialize(BehaviorWrapper api)
        {
    		__LoadComponet(api.transform);
    		__DoInit();
            base.OnInitialize(api);
            left.onClick.AddListener(() =>
            {
            	m_rankHero.MoveLeft();
            });
            
            right.onClick.AddListener(() =>
            {
                m_rankHero.MoveRight();
            });
            
            close.onClick.AddListener(() =>
            {
            	GuiManager.Inst().HideFrame(api);
            	GuiManager.Inst().ShowFrame(typeof(HomePageFrame).Name);
            });
            
            prise.onClick.AddListener(() =>
            {
                var now = System.DateTime.Now;
                // The dates are compared, year included.
                if (now.Date != PlayerModule.Inst().rankHero.Date)
                {
                    PlayerModule.Inst().coin += PriseCoin;
                    PlayerModule.Inst().rankHero = now;
                    // Hiding the button after a claim stops a second press on the same day; OnShow
                    // repeats the same date test.
                    prise.Hide(false);
        		}
            });
        }

        public override void OnShow()
        {
            base.OnShow();
            
            // The test compares only the date parts, so a claim made late yesterday shows the
            // button again today.
            prise.ShowHide(System.DateTime.Now.Date != PlayerModule.Inst().rankHero.Date, false);
            m_rankHero.Initialize("rankHero");
            
            var maps = tab.map.Inst().RecordList;
            var list = new List<PlayerModule.Rank>();
            for (int i = 0; i < maps.Count; i++)
            {
                // One top list per map, in the order of tab.map's records, so the view's pages
                // follow that order.
                var rank = PlayerModule.Inst().GetTops(ProtoRankType.Pve, maps[i].id);
                list.Add(rank);
            }
            
            m_rankHero.SetValues(list);
        }

        public override void OnHide()
        {
            m_rankHero.UnInitialize();
            api.coroutineHelper.StopAll();
	        base.OnHide();
        }
    }
}
