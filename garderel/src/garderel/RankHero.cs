/*
 * Loads a rank scene prefab and turns each child of its "dynamic" node into a panel that shows one
 * rank entry. Paging works by sliding the whole "dynamic" root sideways so that only the current
 * panel sits at the origin. SetValues fills panels in child order and hides the panels that have
 * no rank entry.
 */
using System.Collections.Generic;
using garderel.pps;
using UnityEngine;
using Util;

namespace garderel
{
  internal class RankHero:IGameScene
  {
    /// <summary>
    /// Spacing between panels; page idx sits at x = -idx * 12, so index 2 moves the root to -24.
    /// </summary>
    private const float Width = 12f;
    private GameObject m_go;
    private Transform sceneRoot;
    private List<ListItemPanel> m_lists = new List<ListItemPanel>();
    private int m_curIndex = 0;
    public int CurIdx { get { return m_curIndex; }  }
    public override void Initialize(string mapRes, System.Action<bool> callbackEnd = null) {
      m_go = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes,true);
      m_go.transform.position = Vector3.zero;
      m_lists.Clear();
      m_curIndex = 0;
      sceneRoot = m_go.transform.Find("dynamic");
      // Panel order follows child order under "dynamic", so child i displays ranks[i].
      for(int i = 0; i < sceneRoot.childCount; i++){
        m_lists.Add(new ListItemPanel(sceneRoot.GetChild(i)));
      }
      SetPosition(0);
    }

    public override void UnInitialize() {
      m_lists.Clear();
      Singleton<GameObjPool>.Inst().DestroyObj(m_go);
    }

    public void MoveLeft(){
      if(m_curIndex > 0){
        this.m_curIndex = m_curIndex - 1;
        SetPosition(m_curIndex);
      }
    }

    public void MoveRight(){
      // Keeps the index below the panel count; with no panels neither move does anything.
      if(m_curIndex + 1 < m_lists.Count){
        this.m_curIndex = m_curIndex + 1;
        SetPosition(m_curIndex);
      }
    }

    public void SetValues(List<PlayerModule.Rank> ranks){
      for(int i = 0;i < m_lists.Count; i++){
        // Panels past ranks.Count are hidden; rank entries beyond the last panel are not shown.
        UnityHelper.ShowHide(m_lists[i].trans,i < ranks.Count,false);
        if(i < ranks.Count){
          m_lists[i].SetRankPlayer(ranks[i]);  
        }
      }
    }

    void SetPosition(int idx){
      sceneRoot.localPosition = new Vector3(-idx * Width,0,0);
    }


    private class ListItemPanel{
      public Transform trans;
      public TextMesh firstName;
      public TextMesh addr;
      public TextMesh fullName;
      public PlayerModule.Rank rank;
      public ListItemPanel(Transform trans){
        this.trans = trans;
        fullName = trans.Find("@fullName").GetComponent<TextMesh>();
      }

      public void SetRankPlayer(PlayerModule.Rank rank){
        this.rank = rank;
        if(this.rank != null){
          // Only the first player's name is written; a null rank or an empty player list leaves
          // the previous text in place.
          if(this.rank.players.Count > 0){
            ProtoRankPlayer person = this.rank.players[0];
            fullName.text = person.name;
          }
        }
      }
    }
  }
}
