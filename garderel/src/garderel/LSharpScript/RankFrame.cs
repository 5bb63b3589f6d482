/*
 * Shows the top players of one map's target ranking in a list. Display stores the map, requests
 * the ranking, and draws whatever PlayerModule has cached. While the frame is shown, OnTop99Sync
 * also redraws on each onTops update that matches the target type and this map id. The close
 * button only hides the frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Util;
using garderel;
using garderel.cfg;

namespace garderel.LSharpScript
{
    public class RankFrame : ILSharpScript
    {
        public Button close;
        public LSharpListSuper clip_list;

        private void __LoadComponet(Transform transform)
        {
            close = transform.Find("@close").GetComponent<Button>();
            clip_list = transform.Find("clip/@list").GetComponent<LSharpListSuper>();
        }

        private void __DoInit()
        {
            clip_list.OnInitialize();
        }

        private void __DoUninit()
        {
            clip_list.OnUnInitialize();
        }

        private void __DoShow()
        {
            clip_list.OnShow();
        }

        private void __DoHide()
        {
            clip_list.OnHide();
        }

        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            clip_list.listItem = ILSharpWrapper.load(typeof(PvpRankItemPanel).Name);
            __DoInit();
            base.OnInitialize(api);

            close.onClick.AddListener(delegate() {
                GuiManager.Inst().HideFrame(api.name);
            });
        }

        public override void OnShow()
        {
            base.OnShow();

            // Subscribed only while shown, and OnHide removes it, so a hidden frame ignores rank
            // updates.
            HSingleton<PlayerModule>.Inst().onTops.Add(OnTop99Sync);
        }
        public override void OnHide()
        {
            HSingleton<PlayerModule>.Inst().onTops.Rmv(OnTop99Sync);
            base.OnHide();
        }

        cfg.map m_map;
        void OnTop99Sync(PlayerModule.Rank rank)
        {
            // A cached rank may be null before the first reply arrives, so it is checked before
            // the rank type and map id are compared.
            if (rank != null && rank.type == pps.ProtoRankType.Target && rank.mId == m_map.id)
            {
                clip_list.SetValues(rank.players.ToArray());
            }
        }

        public void Display(cfg.map map)
        {
            m_map = map;
            pps.GetRankRequest request = new pps.GetRankRequest() { type = pps.ProtoRankType.Target, mId = m_map.id, playerId = HSingleton<PlayerModule>.Inst().playerId};
            HttpNetwork.http.Communicate(request);
            
            // Draws the cached ranking straight away instead of waiting for the reply to the
            // request just sent.
            OnTop99Sync(HSingleton<PlayerModule>.Inst().GetTops(pps.ProtoRankType.Target, m_map.id));
        }
    }
}
