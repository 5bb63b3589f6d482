/*
 * Base for game units of type T: OnCreate hooks _Update into the TimerManager frame list and
 * creates the effect lists, and OnDestory clears them and unhooks. Each frame _Update checks for
 * death, then calls OnUpdateAliveHappen and a per-state handler. BeAttack queues incoming effects;
 * subclasses process them with OnceEffect, BuffEffect and DoteEffect, which collect the indexes to
 * drop, and DestoryEffect removes those entries. The file also holds the stat set BeatValues, the
 * periodic trigger VolAtk and the effect record BeAddEffect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

namespace garderel {
    public abstract class ImmortalGameParent<T> {
        /// <summary>
        /// Charge state read and written by SetStoreUpForceTime and USeStoreUpForce.
        /// </summary>
        protected enum StoreUpForce {
            None,
            StoreUpForcing,
            StoreUpForceOver,
        }

        #region 数值集
        public abstract T Npc { get; }
        public abstract float Hp { get; }
        public abstract GameObject go { get; }
        public abstract BeatValues beatValues { get; }
        public abstract State GameState { get; }
        #endregion

        protected StoreUpForce storeUpForce;
        /// <summary>
        /// The absolute Time.time at which the current charge ends.
        /// </summary>
        private float StoreUpForceTime;

        protected List<BeAddEffect> InMeEffect;
        protected List<int> WillBeRemoveEffectId;


        /// <summary>
        /// Must run before BeAttack or any effect helper, because the lists are created here.
        /// </summary>
        protected virtual void OnCreate() {
            Singleton<TimerManager>.Inst().onFrameUpdate.Add(_Update);
            storeUpForce = StoreUpForce.None;
            InMeEffect = new List<BeAddEffect>();
            WillBeRemoveEffectId = new List<int>();
        }

        protected virtual void OnDestory() {
            InMeEffect.Clear();
            WillBeRemoveEffectId.Clear();
            Singleton<TimerManager>.Inst().onFrameUpdate.Rmv(_Update);
        }

        /// <summary>
        /// OnDieHappen is called on every frame where Hp is at most 0 and GameState is not yet Die,
        /// so it repeats until GameState reports Die; once it does, the same frame skips the alive
        /// update.
        /// </summary>
        protected virtual void _Update() {
            if (GameState != State.Die && Hp <= 0) {
                OnDieHappen();
            }
            if (GameState == State.Die)
                return;
            OnUpdateAliveHappen();

            switch (GameState) {
                case State.Unknown:
                    break;
                case State.Wait:
                    OnWait();
                    break;
                case State.Attack:
                    OnAttack();
                    break;
                case State.Die:
                    break;
                case State.GuideReturn:
                    OnGuideReturn();
                    break;
            }
        }

        protected virtual void OnWait() {

        }

        protected virtual void OnAttack() {

        }


        protected virtual void OnGuideReturn() {

        }

        protected virtual void OnDieHappen() {

        }

        protected virtual void OnUpdateAliveHappen() {

        }

        public virtual void BeAttack(BeAddEffect beAttack) {
            InMeEffect.Add(beAttack);
        }

        public virtual float GetDistance(Vector3 position) {
            return Vector3.Distance(go.transform.position, position);
        }

        /// <summary>
        /// Clamps progress to 0..1 and scales only the width; e.g. 0.25 with full (2, 0.3) gives
        /// (0.5, 0.3), and 1.4 gives the full (2, 0.3).
        /// </summary>
        protected virtual void ChangeShowBarUI(SpriteRenderer sprite, float progress, Vector2 full) {
            float process = progress;
            if (process <= 0) {
                process = 0;
            }
            else if (process >= 1) {
                process = 1;
            }
            sprite.size = new Vector2(process * full.x, full.y);
        }

        /// <summary>
        /// index is the effect's slot in InMeEffect; it is only queued here and removed later by
        /// DestoryEffect.
        /// </summary>
        protected virtual void OnceEffect(int index, Action action) {
            action();
            WillBeRemoveEffectId.Add(index);
        }

        protected void BuffEffect(BeAddEffect beAddEffect, int index) { BuffEffect(beAddEffect, index, () => { }, () => { }); }
        /// <summary>
        /// A BeginTime of 0 marks a buff that has not started: the first call runs BeforeAction and
        /// stamps the time. Once the absolute end time has passed, EndAction runs and the slot is
        /// queued; a buff that is already expired gets both in one call.
        /// </summary>
        protected virtual void BuffEffect(BeAddEffect beAddEffect, int index, Action BeforeAction, Action EndAction) {
            if (beAddEffect.BeginTime == 0) {
                BeforeAction();
                beAddEffect.BeginTime = Time.time;
            }
            if (beAddEffect.ContinueTime <= Time.time) {
                EndAction();
                WillBeRemoveEffectId.Add(index);
            }
        }

        /// <summary>
        /// Ticks at most once per call, and BeginTime moves by whole intervals rather than to now,
        /// so ticks stay on schedule. E.g. begin 10, interval 1, end 13: ticks at 11 and 12; at
        /// exactly 13 neither branch runs, and the first call after 13 queues the removal.
        /// </summary>
        protected virtual void DoteEffect(BeAddEffect beAddEffect, int index, Action HappenAction) {
            float _NowTime = Time.time;
            if (beAddEffect.ContinueTime > _NowTime && beAddEffect.BeginTime + beAddEffect.IntervalTime <= _NowTime) {
                beAddEffect.BeginTime += beAddEffect.IntervalTime;
                HappenAction();
            }
            else if (beAddEffect.ContinueTime < _NowTime) {
                WillBeRemoveEffectId.Add(index);
            }
        }

        protected virtual void DestoryEffect() {
            // The callers walk the effects backwards, so the ids come in falling order: removing
            // them in that order keeps the later (lower) indexes valid.
            for (int i = 0; i < WillBeRemoveEffectId.Count; i++) {
                InMeEffect.RemoveAt(WillBeRemoveEffectId[i]);
            }
            WillBeRemoveEffectId.Clear();
        }

        /// <summary>
        /// Ignored while a charge is running, so repeated calls don't push the end back.
        /// </summary>
        protected virtual void SetStoreUpForceTime(float time) {
            if (storeUpForce == StoreUpForce.None) {
                StoreUpForceTime = Time.time + time;
                storeUpForce = StoreUpForce.StoreUpForcing;
            }
        }

        /// <summary>
        /// While charging, Happen gets the seconds left; the first call at or after the end runs
        /// End and resets to None. Does nothing when not charging.
        /// </summary>
        protected virtual void USeStoreUpForce(Action<float> Happen, Action End) {
            float NowTime = Time.time;
            if (storeUpForce == StoreUpForce.StoreUpForcing && NowTime < StoreUpForceTime) {
                Happen(StoreUpForceTime - NowTime);
            }
            else if (storeUpForce == StoreUpForce.StoreUpForcing && NowTime >= StoreUpForceTime) {
                End();
                storeUpForce = StoreUpForce.None;
            }
        }
    }

    /// <summary>
    /// A plain stat set; the default constructor leaves every value at 0.
    /// </summary>
    public class BeatValues {
        // 攻击力
        public int attack { get; set; }
        // 移动速度
        public int move_speed { get; set; }
        // Hp上限
        public int hp { get; set; }
        // Mp
        public int mp { get; set; }
        // hp恢复速度
        public int restoreHp { get; set; }
        // mp恢复速度
        public int restoreMp { get; set; }

        public BeatValues() {

        }

        public BeatValues(int InAttack, int InMoveSpeed, int InHp, int InMp, int InRestoreHp, int InRestoreMp) {
            attack = InAttack;
            move_speed = InMoveSpeed;
            hp = InHp;
            mp = InMp;
            restoreHp = InRestoreHp;
            restoreMp = InRestoreMp;
        }
    }

    /// <summary>
    /// A timer that runs an action every IntervalTime seconds while it is open; callers poll
    /// UseVolAtk.
    /// </summary>
    public class VolAtk {
        public int Id;
        private bool isOpen;
        private float IntervalTime;
        private float BeginTime;

        public bool IsOpen {
            get { return isOpen; }
        }

        public VolAtk(int id, float intervalTime) {
            isOpen = false;
            Id = id;
            IntervalTime = intervalTime;
        }

        public void UseVolAtk(Action action) {
            // BeginTime moves by one interval, so after a long gap the action fires on each
            // following call until it catches up.
            if (isOpen && Time.time >= BeginTime + IntervalTime) {
                action();
                BeginTime += IntervalTime;
            }
        }

        public void UseVolAtk(Action action, bool JumpTime) {
            float NowTime = Time.time;
            if (isOpen && NowTime >= BeginTime + IntervalTime) {
                action();
                // JumpTime restarts the interval from now, dropping missed fires instead of
                // catching up.
                if (JumpTime) {
                    BeginTime = NowTime;
                }
                else {
                    BeginTime += IntervalTime;
                }
            }
        }

        public void UseVolAtk(Action action, Action<float> remaining) {
            float NowTime = Time.time;
            // Reported on every call, even when closed, and it goes negative once a fire is due.
            remaining(BeginTime + IntervalTime - NowTime);
            if (isOpen && NowTime >= BeginTime + IntervalTime) {
                action();
                BeginTime += IntervalTime;
            }
        }

        /// <summary>
        /// With IsSetTime false the old BeginTime stays, which is 0 before any start, so the first
        /// poll fires at once if Time.time is already past one interval.
        /// </summary>
        public void OpenVolAtk(bool IsSetTime = true) {
            isOpen = true;
            if (IsSetTime) {
                BeginTime = Time.time;
            }
        }

        public void CloseVolAtk() {
            isOpen = false;
        }
    }

    /// <summary>
    /// Effect record; ContinueTime is stored as an absolute Time.time end, not as a duration.
    /// </summary>
    public class BeAddEffect {
        public Effect effect;
        public float BeginTime;
        public float ContinueTime;
        public float IntervalTime;
        public float HurtOrRestore;

        public BeAddEffect(float HurtOrRestoreBlood) {
            // Positive values mean healing and zero or negative mean damage; the stored value
            // keeps its sign.
            effect = HurtOrRestoreBlood > 0 ? Effect.RestoreBloodOnce : Effect.AttackOnce;
            HurtOrRestore = HurtOrRestoreBlood;
        }

        public BeAddEffect(Effect InEffect, float InContinueTime) {
            effect = InEffect;
            // A BeginTime of 0 here is what BuffEffect reads as not started.
            ContinueTime = InContinueTime + Time.time;
            BeginTime = 0;
        }

        public BeAddEffect(float InContinueTime, float InIntervalTime, float HurtOrRestoreBlood) {
            effect = HurtOrRestoreBlood > 0 ? Effect.RestoreBloodTimes : Effect.AttackTimes;
            // Starting at now means the first DoteEffect tick comes one interval later.
            BeginTime = Time.time;
            ContinueTime = InContinueTime + Time.time;
            IntervalTime = InIntervalTime;
            HurtOrRestore = HurtOrRestoreBlood;
        }
    }
}
