/*
 * An enemy that waits at its spawn point, chases and strikes the player, and walks back when
 * pulled too far away. The base class calls the On… hooks according to GameState, which this class
 * switches between Wait, Attack, GuideReturn and Die. The constructor assembles the body and a
 * random human model from the pool, fills the health bar and shows star ratings; GetPlayer must be
 * called before OnWait runs, because the hooks read the player. Strikes go through a VolAtk
 * charge, and effects in InMeEffect change health through ChangeMonsterBlood, which clamps it and
 * redraws the bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;
using DG.Tweening;
using static Util.UnityHelper;

namespace garderel
{
    /// <summary>
    /// 怪物
    /// </summary>
    public class Monster : ImmortalGameParent<Player>
    {
        //每个值的意义
        private static int[] values_num = new int[] { 1, 1, 10 };

        /// <summary>
        /// Index shown on the mini-map for this monster; set from the constructor's miniMapId argument.
        /// </summary>
        public int MiniMapId;

        /// <summary>
        /// Human model prefabs; the constructor picks one at random.
        /// </summary>
        private readonly string[] MonsterCreateHuman = {"human_eagle","human_fox","human_pig","human_rabblt","human_wolf","human_man"};

        //0为检测玩家的距离，1为攻击距离，2为离开原位置的距离，
        private readonly float[] monsterDistances = { 8f, 4.5f, 15f };

        //是否关闭Monster的位置移动
        private bool isClose_MonsterMove = false;

        //血量
        private float monster_hp;

        //怪物初识位置
        private Vector3 monster_startPlace;

        //怪物模型
        private Transform monster_human;

        //盾
        private Transform monster_charge;

        //特效
        private Transform monster_vfx_hurt;

        //特效
        private SpriteRenderer cdFull;

        //血量条图片
        private SpriteRenderer bloodFull;

        private GameObject monster_go;

        //玩家角色
        private Player monster_player;

        //对应的数值
        private BeatValues monster_beatValues;

        //怪物的状态
        private State monster_state;

        private VolAtk volAtk;
        private bool justStruck;

        private const float VolAtkTime = 2f;

        public override Player Npc
        {
            get { return monster_player; }
        }

        public override float Hp
        {
            get { return monster_hp; }
        }

        public override GameObject go
        {
            get { return monster_go; }
        }

        public override BeatValues beatValues
        {
            get { return monster_beatValues; }
        }

        public override State GameState
        {
            get { return monster_state; }
        }

        /// <summary>
        /// Order matters: the bar and child lookups need monster_go, and hp must be set before
        /// ChangeMonsterBlood refreshes the bar.
        /// </summary>
        public Monster(string prefabName, BeatValues beat, string name, int miniMapId, Vector3 startPlace)
        {
            OnCreate();
            monster_go = GameObjPool.Inst().CreateObjSync(prefabName);

            // The int overload of Random.Range excludes its max, so any of the six models can be
            // picked.
            monster_human = GameObjPool.Inst().CreateObjSync(MonsterCreateHuman[UnityEngine.Random.Range(0, MonsterCreateHuman.Length)]).transform;
            monster_human.SetParent(monster_go.transform);
            monster_human.localPosition = Vector3.zero;

            cdFull = monster_go.transform.Find("@cd/@full").GetComponent<SpriteRenderer>();
            bloodFull = monster_go.transform.Find("@blood/@full").GetComponent<SpriteRenderer>();
            monster_charge = monster_go.transform.Find("@charge");
            monster_vfx_hurt = monster_go.transform.Find("@vfx_hurt");

            monster_beatValues = beat;
            monster_state = State.Wait;

            monster_hp = monster_beatValues.hp;
            // Adding the full hp to an hp that is already full clamps back to the maximum, so this
            // only draws the bar at full.
            ChangeMonsterBlood(monster_beatValues.hp);

            cdFull.transform.parent.Hide();
            // The spawn point is kept as the anchor for leash distance and for returning.
            monster_go.transform.position = monster_startPlace = startPlace;
            isClose_MonsterMove = false;

            volAtk = new VolAtk(1, VolAtkTime);
            MiniMapId = miniMapId;
            ShowValueStars();
        }

        //销毁
        public void Destory()
        {
            // The human model was created separately from the body, so it is returned to the pool
            // on its own.
            GameObjPool.Inst().DestroyObj(monster_go);
            GameObjPool.Inst().DestroyObj(monster_human.gameObject);
            OnDestory();
        }

        //怪物的等待阶段
        protected override void OnWait()
        {
            // Starts attacking once a living player is within 8 units.
            if (GetDistance(monster_player.go.transform.position) <= monsterDistances[0]
                && monster_player.GameState != State.Die)
            {
                monster_state = State.Attack;
            }
        }

        //怪物的攻击阶段
        protected override void OnAttack()
        {
            // Leash check first: beyond 15 units from the spawn point, the monster gives up,
            // cancels the charge and hides the cooldown bar. Otherwise it charges within 4.5 units
            // of the player and chases outside that.
            if (GetDistance(monster_startPlace) > monsterDistances[2])
            {
                monster_state = State.GuideReturn;
                volAtk.CloseVolAtk();
                cdFull.transform.parent.Hide();
            }
            else
            {
                if (GetDistance(monster_player.go.transform.position) <= monsterDistances[1])
                {
                    if (!volAtk.IsOpen)
                    {
                        volAtk.OpenVolAtk(true);
                    }
                    else
                    {
                        // The first callback runs the strike; the second reports charge progress
                        // and draws the cooldown bar filled to 1 minus that value.
                        volAtk.UseVolAtk(() =>
                        {
                            // Attack is sent as negative health; attack 3 becomes a -3 effect on
                            // the player.
                            monster_player.BeAttack(new BeAddEffect((float)monster_beatValues.attack*(-1)));
                            DoTweenMonster();
                            // Set by a strike and cleared by the next ShowEffect(None), so the
                            // shield flash plays once per strike.
                            justStruck = true;
                        }, (volue) =>
                        {
                            cdFull.transform.parent.Show(false);
                            ChangeShowBarUI(cdFull, 1 - volue, new Vector2(2.5f, 0.26f));
                            ShowEffect(Effect.None);
                        });
                    }
                }
                else
                {
                    MoveMonster(monster_player.go.transform.position);
                }
            }

        }

        //怪物死亡的阶段
        protected override void OnDieHappen()
        {
            monster_state = State.Die;
        }

        //怪物返回原位置阶段
        protected override void OnGuideReturn()
        {
            // Walks home until within 1 unit of the spawn point, then returns to Wait, from which
            // it can re-aggro.
            if (GetDistance(monster_startPlace) >= 1 && monster_state != State.Die)
            {
                MoveMonster(monster_startPlace);
            }
            else if (GetDistance(monster_startPlace) < 1)
            {
                monster_state = State.Wait;
            }
        }
        /// <summary>
        /// Walks the effect list backwards so that an entry removed at index i does not shift
        /// entries not yet visited. isStopMove is rebuilt every frame, so movement resumes once no
        /// stop or benumb effect is left.
        /// </summary>
        protected override void OnUpdateAliveHappen()
        {
            bool isStopMove = false;
            for (int i = InMeEffect.Count - 1; i >= 0; i--)
            {
                switch (InMeEffect[i].effect)
                {
                    case Effect.None:
                        break;
                    case Effect.RestoreBloodOnce:
                        OnceEffect(i, () =>
                        {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.AttackOnce:
                        OnceEffect(i, () =>
                        {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.ShieldTimes:

                        break;
                    case Effect.RestoreBloodTimes:
                        DoteEffect(InMeEffect[i], i, () =>
                        {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.AttackTimes:
                        DoteEffect(InMeEffect[i], i, () =>
                        {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.Special_StopMove:
                        isStopMove = true;
                        BuffEffect(InMeEffect[i], i);
                        break;
                    case Effect.Special_Benumb:
                        isStopMove = true;
                        // Benumb also clears any stored-up force, unlike a plain stop.
                        storeUpForce = StoreUpForce.None;
                        BuffEffect(InMeEffect[i], i);
                        break;

                }
            }
            CloseMonsterMove(isStopMove);
            DestoryEffect();
        }

        /// <summary>
        /// Positive amounts show a green bubble and zero or negative amounts a red one, 1 unit
        /// above the monster; both apply the change.
        /// </summary>
        private void ChangeOnceBlood(float blood)
        {
            if (blood > 0)
            {
                ShowThings.Inst().ShowHurtBubble(Color.green, blood.ToString(),
                    (go.transform.position + new Vector3(0, 1, 0)));
                ChangeMonsterBlood(blood);
            }
            else
            {
                ShowThings.Inst().ShowHurtBubble(Color.red, blood.ToString(),
                    (go.transform.position + new Vector3(0, 1, 0)));
                ChangeMonsterBlood(blood);
            }
        }

        /// <summary>
        /// Clamps health to 0 through max; with max 10, hp 8 plus 5 gives 10, and hp 2 minus 5
        /// gives 0. The bar is drawn at the resulting fraction.
        /// </summary>
        private void ChangeMonsterBlood(float blood)
        {
            monster_hp += blood;
            if (monster_hp > monster_beatValues.hp)
            {
                monster_hp = monster_beatValues.hp;
            }
            else if (monster_hp < 0)
            {
                monster_hp = 0;
            }
            ChangeShowBarUI(bloodFull, monster_hp / monster_beatValues.hp, new Vector2(2.5f, 0.26f));
        }

        private void CloseMonsterMove(bool isClose)
        {
            isClose_MonsterMove = isClose;
        }

        /// <summary>
        /// Steps toward the target at move_speed units per second. Nothing moves while a stop
        /// effect holds, and a zero-length direction normalizes to zero.
        /// </summary>
        public void MoveMonster(Vector3 target)
        {
            if (isClose_MonsterMove)
            {
                return;
            }
            Vector3 monsterPosition = monster_go.transform.position;
            monster_go.transform.Translate(Vector3.Normalize(target - monsterPosition) * monster_beatValues.move_speed * Time.deltaTime);
        }

        private void DoTweenMonster()
        {
            // Hops the model up 1 unit over 0.22 s, then back down after a 0.22 s delay.
            monster_human.DOLocalMove(new Vector3(0, 1, 0), 0.22f);
            monster_human.DOLocalMove(new Vector3(0,0,0), 0.22f).SetDelay(0.22f);
        }

        public void GetPlayer(Player player)
        {
            monster_player = player;
        }

        /// <summary>
        /// None flashes the shield only right after a strike. AttackOnce spawns a one-off hurt
        /// effect for 1.5 s, AttackTimes flashes the child hurt effect for 0.2 s, and other effects
        /// show nothing.
        /// </summary>
        public void ShowEffect(Effect effect)
        {
            switch (effect)
            {
                case Effect.None:
                    if (justStruck)
                    {
                        ShowThings.Inst().ShowLittleTime(monster_charge, 1.5f);
                        justStruck = false;
                    }
                    break;
                case Effect.AttackOnce:
                    ShowThings.Inst().CreateSomeThingLittleTime("vfx_hurt_special", 1.5f, monster_go.transform.position);
                    break;
                case Effect.AttackTimes:
                    ShowThings.Inst().ShowLittleTime(monster_vfx_hurt, 0.2f);
                    break;
            }
        }

        private void ShowValueStars()
        {
            ChangeShowStars(monster_go.transform.Find("starBar_attack"), monster_beatValues.attack - values_num[0]);
            ChangeShowStars(monster_go.transform.Find("starBar_move"), monster_beatValues.move_speed - values_num[1]);
            ChangeShowStars(monster_go.transform.Find("starBar_hp"), monster_beatValues.hp - values_num[2]);
        }

        private void ChangeShowStars(Transform bar, int num)
        {
            List<Transform> stars = new List<Transform>();
            Transform parentCanvas = bar.transform.Find("@stars");
            for (int i = 0; i < 5; i++)
            {
                Transform child = parentCanvas.GetChild(i);
                child.Hide();
                stars.Add(child);
            }
            for (int i = 0; i < num; i++)
            {
                stars[i].Show(true);
            }
        }
    }
}
