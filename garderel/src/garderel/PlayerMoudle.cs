/*
 * Keeps the local player's persistent data in static state that the static constructor loads once
 * through PrefsManager: the profile, the best score per map, per-activity seasons, rank lists and
 * ad dates. Every setter or update writes the object it changed straight back through
 * PrefsManager. A season links a map that appears in the activity table to a best score. It
 * expires once a day outside the rank upload days has passed, and it gates a season reward whose
 * drops can add coin. Rank lists from the server replace the entry with the same type and id, and
 * fire onTops.
 */
using garderel.cfg;
using garderel.pps;
using Util;

using System;
using System.Collections.Generic;
using DeJson;

namespace garderel {
    /// <summary>
    /// Plain holder filled by GetName with copies of the three name parts.
    /// </summary>
    public class Name
    {
        public string Area;
        public string FirstName;
        public string LastName;
    }
	class PlayerModule : HSingleton<PlayerModule>, IModule {

		static public readonly int WeekDays = 7;
		/// <summary>
		/// The values follow DayOfWeek numbering, with Sunday as 0. Season.Expire treats any passed
		/// day not in this list as ending a season, which with 1 to 6 means a Sunday.
		/// </summary>
		static public readonly int[] RankUploadDay = new int[]{1,2,3,4,5,6};
		static public readonly int RankAwardDay = 0;
        

        //-------------------------------------------------
        // 变量
        //-------------------------------------------------

        // 玩家ID

        class Player {
			public string playerId;
            public string addr;
            public string firstName;
            public string lastName;
			public int lv;
			public int avatar;
			public int coin;

			/// <summary>
			/// Stores the whole profile under the key "Player" (the type name).
			/// </summary>
			public void Save() {
				PrefsManager.Save (typeof(Player).Name, this);
			}
		}
		static Player m_player = new Player();


        /// <summary>
        /// Each assignment saves the whole profile at once.
        /// </summary>
        public string playerId {
			get { return m_player.playerId; }
			set {
                m_player.playerId = value;
                m_player.Save();
			}
		}

        /// <summary>
        /// The parts are joined with no separator, and string concatenation treats a null part as
        /// empty.
        /// </summary>
        public string FullName() {
            return addr + firstName + lastName;
        }

        public string addr {
            get { return m_player.addr; }
        }

        public string firstName {
            get { return m_player.firstName; }
        }

        public string lastName {
            get { return m_player.lastName; }
        }

        /// <summary>
        /// When the stored text fails to parse, including when it is null, the result is
        /// DateTime.MinValue. The setter keeps only the date in yyyy/MM/dd form, so the time of day
        /// is lost.
        /// </summary>
        public DateTime pfAd {
			get {
				DateTime d;
				DateTime.TryParse (m_ad.pfAd, out d);
				return d;
			}
			set {
				m_ad.pfAd = value.ToString ("yyyy/MM/dd");
				m_ad.Save ();
			}
		}
        public DateTime rankHero {
            get {
                DateTime d;
                DateTime.TryParse(m_ad.rankHero, out d);
                return d;
            }
            set {
                m_ad.rankHero = value.ToString("yyyy/MM/dd");
                m_ad.Save();
            }
        }

        // 等级相关

        public void Name(string addr, string firstName, string lastName) {
			// All three parts are set before a single save.
			m_player.addr = addr;
            m_player.firstName = firstName;
            m_player.lastName = lastName;
			m_player.Save();
		}

		public int lv {
			get { return m_player.lv; }
		}

		public int coin {
			get { return m_player.coin; }
			set {
				m_player.coin = value;
				m_player.Save ();
			}
		}

		/// <summary>
		/// Level and coin are written together with one save.
		/// </summary>
		public void SetLevelUp(int lv, int coin) {
			m_player.lv = lv;
			m_player.coin = coin;
			m_player.Save ();
		}

		/// <summary>
		/// The body runs after the field initializers, so every loaded value replaces the empty
		/// default. Any key that Load returns null for falls back to a new empty object.
		/// </summary>
		static PlayerModule() {
			m_player = (Player)PrefsManager.Load (typeof(Player).Name, typeof(Player));
			if (m_player == null) m_player = new Player ();
			m_bests = (Dictionary<int,int>)PrefsManager.Load ("bests", typeof(Dictionary<int,int>));
			if (m_bests == null) m_bests = new Dictionary<int,int> ();
			m_seasons = (List<Season>)PrefsManager.Load ("seasons", typeof(List<Season>));
			if (m_seasons == null) m_seasons = new List<Season> ();
			m_tops = (List<Rank>)PrefsManager.Load (typeof(Rank).Name, typeof(List<Rank>));
			if (m_tops == null) m_tops = new List<Rank> ();
			m_ad = (AD)PrefsManager.Load (typeof(AD).Name, typeof(AD));
			if (m_ad == null) m_ad = new AD ();
		}

		//----------------------------------------------------------------

		static Dictionary<int,int> m_bests = new Dictionary<int,int>();
		static List<Season> m_seasons = new List<Season>();
		static List<Rank> m_tops = new List<Rank>();

		public Param1Actions<Rank> onTops = new Param1Actions<Rank> ();

        /// <summary>
        /// Best score for one activity map, the time of that record in seconds from
        /// TimerManager.twepoch, and when its reward was last taken.
        /// </summary>
        class Season {
            public int mapId;
            public int best;
            public long timeSec;
            public DateTime dateReward;

            /// <summary>
            /// Checks each day from the record day up to, but not including, today. For example, a
            /// record on Wednesday (3) checked the following Monday gives days = 5 and weekdays 3,
            /// 4, 5, 6, 0; Sunday (0) is not an upload day, so it has expired. Checked on the
            /// Friday of the same week, only 3 and 4 are tested, so it has not. On the same day,
            /// days is 0 and the result is false.
            /// </summary>
            public bool Expire(long nowSec) {
                var dt = TimerManager.twepoch.AddSeconds(timeSec);
                var nowDt = TimerManager.twepoch.AddSeconds(nowSec);
                var dtDay = new DateTime(dt.Year, dt.Month, dt.Day);
                var nowDtDay = new DateTime(nowDt.Year, nowDt.Month, nowDt.Day);
                var weekday = (int)dtDay.DayOfWeek;

                var days = (nowDtDay - dtDay).Days;
                for (int i=0; i<days; ++i) {
                    if (Array.IndexOf(RankUploadDay, (weekday + i)%WeekDays) < 0) {
                        return true;
                    }
                }
                return false;
            }

        }
		/// <summary>
		/// One leaderboard, identified by its type and mId, with the player's own rank.
		/// </summary>
		public class Rank {
			public ProtoRankType type;
			public int mId;
			public List<ProtoRankPlayer> players;
			public int myRank;
		}
		/// <summary>
		/// Ids handled by Drop; only PlayerCoin changes any state.
		/// </summary>
		public const int PlayerExp = 1;
		public const int PlayerCoin = 2;

		static AD m_ad = new AD();
		public class AD {
			public string pfAd;
            public string rankHero;

			public void Save() {
                PrefsManager.Save (typeof(AD).Name, this);
			}
		}

		public struct UResult {
			public int now, old;
		}

		public void OnLogin() {
        }
        public void OnLogout()
        {
        }

        public void OnMainEnter() {
		}
		public void OnMainExit() {
		}

        /// <summary>
        /// A map with no record counts as best 0, and only a strictly higher value is stored and
        /// saved. For example, with best 120, a value of 150 gives now 150 and old 120, while 100
        /// gives 120 and 120.
        /// </summary>
        public UResult ChallengeUpdate(int mapId, int value = 0)
        {
            int best;
            m_bests.TryGetValue(mapId, out best);
            if (value > best)
            {
                m_bests[mapId] = value;
                PrefsManager.Save("bests", m_bests);
                return new UResult { now = value, old = best };
            }
            else
            {
                return new UResult { now = best, old = best };
            }
        }

        //----------------------------------------------------------------
        //  活动
        //----------------------------------------------------------------
        private Season TryGetSeason(int mapId) {
            // Returns null when the map has no activity row. The loop then removes this map's
            // season if it has expired, and removes seasons whose maps are no longer in the
            // activity table. It walks backwards so RemoveAt does not skip entries. A missing
            // season is recreated with best 0, stamped with the current server time, and the list
            // is saved once if anything changed.
            var activity = CSingleton<tab.activity>.Inst().Find(it => it.mapId == mapId);
            if (activity == null) {
                return null;
            }else {
                var bSave = false;
                // Integer division turns server milliseconds into whole seconds, the same unit as
                // timeSec.
                var nowSec = TimerManager.Inst().serverTimeMs / 1000;
                for (var i=m_seasons.Count-1;i>=0;--i) {
                    var it = m_seasons[i];
                    if (mapId == it.mapId) {
                        if (it.Expire(nowSec)) {
                            bSave = true;
                            m_seasons.RemoveAt(i);
                        }
                    }
                    else if (CSingleton<tab.activity>.Inst().Find(act => act.mapId == it.mapId) == null) {
                        bSave = true;
                        m_seasons.RemoveAt(i);
                    }
                }
                var season = m_seasons.Find(it => it.mapId == mapId);
                if (season == null) {

                    bSave = true;
                    m_seasons.Add(season = new Season { mapId = mapId, best = 0, timeSec = nowSec });
                }

                if (bSave) {
                    PrefsManager.Save("seasons", m_seasons);
                }

                return season;
            }
        }
        // 更新活动数据
        public UResult SeasonUpdate(int mapId, int value) {

            // Without an activity, the value is returned as both now and old and nothing is
            // stored. A higher value also restamps timeSec, so expiry is counted from the latest
            // record.
            var season = TryGetSeason(mapId);


            if (season == null) {
                return new UResult { now = value, old = value };
            } else {
                // update
                var bSave = false;
                var res = new UResult();
                if (value > season.best) {
                    res = new UResult { now = value, old = season.best };
                    bSave = true;
                    season.best = value; 
                    season.timeSec = TimerManager.Inst().serverTimeMs / 1000;
                }
                else {
                    res = new UResult { now = season.best, old = season.best };
                }
                if (bSave) PrefsManager.Save("seasons", m_seasons);
                return res;
            }
        }

        // 排行榜数据
        public void TopsSync(ProtoRankType type, int mId, List<ProtoRankPlayer> players, int myRank) {
			// An existing entry with the same type and mId is replaced, not merged. Listeners are
			// notified before the list is saved.
			Rank r = new Rank{ type=type, mId=mId, players=players, myRank=myRank};
			int i = m_tops.FindIndex (it => it.type == type && it.mId == mId);
			if (i >= 0) {
				m_tops [i] = r;
			} else {
				m_tops.Add (r);
			}
			onTops.Fire (r);
            PrefsManager.Save(typeof(Rank).Name, m_tops);
        }

		/// <summary>
		/// Returns null when no list has been synced for that type and mId.
		/// </summary>
		public Rank GetTops(ProtoRankType type, int mId) {
			return m_tops.Find (it => it.type == type && it.mId == mId);
		}

		//----------------------------------------------------------------
		// 赛季奖励
		//----------------------------------------------------------------
		public Param1Actions<int> onSeasonReward = new Param1Actions<int>();

		/// <summary>
		/// TryGetSeason may create or prune seasons as a side effect. The reward is available only
		/// when more than one whole day has passed since dateReward: 1 day 23 hours gives Days = 1,
		/// which is not enough. A new season keeps the default dateReward, so it passes.
		/// </summary>
		public bool HasSeasonReward(cfg.activity activity, Rank rank) {
			Season s = TryGetSeason (activity.mapId);
			return s != null ? (DateTime.Now - s.dateReward).Days > 1 : false;
		}

		/// <summary>
		/// Starts from the last row. For myRank 0 or more, it takes the first row whose rank is
		/// greater than myRank, and falls back to the last row when none is. For example, with
		/// ranks 1, 10, 100 in that order, myRank 5 gives the row with rank 10.
		/// </summary>
		static public cfg.activity._rank GetRankAward(cfg.activity activity, int myRank) {
			var award = activity.ranks[activity.ranks.Length - 1];
			if (myRank >= 0) {
				award = Array.Find (activity.ranks, it => it.rank > myRank);
			}
			if (award == null) {
				award = activity.ranks [activity.ranks.Length - 1];
			}
			return award;
		}

		/// <summary>
		/// Uses the same more-than-one-day gate as HasSeasonReward. It stamps dateReward and saves
		/// before giving anything, so further calls inside the window do nothing. An item with
		/// drops gives each drop, and otherwise the item itself is given once. When the gate
		/// passes, rank must be non-null because its myRank is read.
		/// </summary>
		public void TryGetSeasonReward(cfg.activity activity, Rank rank, bool ad = false) {
			// check expire
			Season season = TryGetSeason (activity.mapId);
			DateTime nowTime = DateTime.Now;
			if (season != null && (nowTime - season.dateReward).Days > 1) {

				season.dateReward = nowTime;
				PrefsManager.Save ("seasons", m_seasons);
				var award = GetRankAward (activity, rank.myRank);
				var item = CSingleton<tab.item>.Inst().Find (award.itemId);

				if (item.drops.Length > 0) {
					for(int i=0;i<item.drops.Length;++i) {
						Drop (item.drops [i].id, item.drops [i].count);
					}
				} else {
					Drop (item.id, 1);
				}
				onSeasonReward.Fire (activity.id);
			}
		}

		/// <summary>
		/// A coin drop goes through the coin setter, which saves. PlayerExp and any other id are
		/// ignored.
		/// </summary>
		public void Drop(int mId, int count) {
			switch (mId) {
			case PlayerExp:
				break;
			case PlayerCoin:
				coin += count;
				break;
			}
		}

		//----------------------------------------------------------------
		// 获得地图里的最好星战绩
		//----------------------------------------------------------------
		public int GetMyBestStars(int mapId) {
			// Stars are 1 plus the index of the last drop whose score the best reaches. For
			// example, with drop scores 100, 200, 300 and a best of 250, index 1 gives 2 stars. A
			// best of 50 gives -1 + 1 = 0, and a map with no record gives 0.
			if (m_bests != null && m_bests.ContainsKey(mapId)) {
				var mapCfg = CSingleton<tab.map>.Inst().Find(it => it.id == mapId);
				return Array.FindLastIndex(mapCfg.drops, it => m_bests[mapId] >= it.score) + 1;
			}else {
				return 0;
			}
		}

        public Name GetName()
        {
            var name = new Name();
            name.Area = m_player.addr;
            name.FirstName = m_player.firstName;
            name.LastName = m_player.lastName;
            return name;
        }

	}
}
