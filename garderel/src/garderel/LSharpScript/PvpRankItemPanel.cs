/*
 * A rank list row that shows a ranked player's name, 1-based position and score. OnInitialize
 * stores api through the base before it finds the child texts and button.
 */
using garderel.pps;
using UnityEngine;
using UnityEngine.UI;
namespace garderel.LSharpScript
{
    public class PvpRankItemPanel : ILSharpScript
    {
        public UnityEngine.UI.Button playAd;
        public UnityEngine.UI.Text rank;
        public UnityEngine.UI.Text name;
        public UnityEngine.UI.Text score;

        /// <summary>
        /// The last player passed to SetValue; the texts below are filled from it at the same time.
        /// </summary>
        ProtoRankPlayer m_player;

        private void __LoadComponet(UnityEngine.Transform transform)
        {
            playAd = transform.Find("@playAd").GetComponent<UnityEngine.UI.Button>();

rank = transform.Find("@rank").GetComponent<UnityEngine.UI.Text>();

name = transform.Find("@name").GetComponent<UnityEngine.UI.Text>();

score = transform.Find("@score").GetComponent<UnityEngine.UI.Text>();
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
        public override void OnInitialize(BehaviorWrapper api)
        {
            base.OnInitialize(api);
            __LoadComponet(api.transform);
        }

        public override void OnShow()
        {
            base.OnShow();
        }

        public override void OnHide()
        {
            base.OnHide();
        }

        /// <summary>
        /// Fills the three texts from the player. __LoadComponet must already have run so that
        /// name, rank and score point at real Text components.
        /// </summary>
        private void SetValue(ProtoRankPlayer player)
        {
            m_player = player;

            name.text = player.name;

            // The position comes from the owning LSharpItemPanel's zero-based index, so index 0
            // shows "1". If api is not an LSharpItemPanel, the as-cast gives null and reading
            // index throws.
            rank.text = ((this.api as LSharpItemPanel).index+1).ToString();

            score.text = player.score.ToString();
        }

    }
}
