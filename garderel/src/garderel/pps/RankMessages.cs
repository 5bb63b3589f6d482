/*
 * Message classes for uploading a score and fetching a rank list, all serialized with the same
 * tagged layout. Every field is written as an int tag followed by its value, and a 0 tag ends the
 * message. Read loops until it meets a tag of 0 or less and fills the field that matches each
 * known tag. Nested players are written inline with their own 0 terminator, so the outer reader
 * resumes once the inner Read returns.
 */
using System.Collections.Generic;
using Util;

namespace garderel.pps
{
	public class ProtoRankPlayer : Util.ISerializable
	{
		public string playerId = null;			//playerid
		public string name = null;				//nickname
		public int avatar;				//headicon
		public int score;				//score

		/// <summary>
		/// Tags 1 to 4 stand for playerId, name, avatar and score, and Read must use the same
		/// numbers.
		/// </summary>
		public void Write(IStream os)
		{
			os.WriteInt32(1);
			os.WriteString(playerId);
			os.WriteInt32(2);
			os.WriteString(name);
			os.WriteInt32(3);
			os.WriteInt32(avatar);
			os.WriteInt32(4);
			os.WriteInt32(score);
			os.WriteInt32(0);
			
		}
		
		public void Read(IStream os)
		{
			int tag;
			// Fields whose tag never appears keep their current values, so a reused object can
			// still carry data from an earlier message.
			while ((tag = os.ReadInt32()) > 0)
			{
				switch (tag)
				{
					case 1:
						playerId = os.ReadString();
						break;
					case 2:
						name = os.ReadString();
						break;
					case 3:
						avatar = os.ReadInt32();
						break;
					case 4:
						score = os.ReadInt32();
						break;
					default:
						break;
				}
			}
			
		}
		
	}
	
	public class UploadScoreRequest : Util.ISerializable
	{
		public int mapId;		//挑战的关卡
		public ProtoRankPlayer player = null;		//玩家

		public void Write(IStream os)
		{
			os.WriteInt32(1);
			os.WriteInt32(mapId);
			// A null player is left out entirely, and the reader then leaves its own player
			// unchanged.
			if(player != null)
			{
				os.WriteInt32(2);
				player.Write(os);
			}		
			os.WriteInt32(0);
			
		}
		
		public void Read(IStream os)
		{
			int tag;
			while ((tag = os.ReadInt32()) > 0)
			{
				switch (tag)
				{
					case 1:
						mapId = os.ReadInt32();
						break;
					case 2:
						// Reuses an existing player and overwrites only the tags present in the
						// stream.
						if(player == null)
						{
							player = new ProtoRankPlayer();
						}
						player.Read(os);
						break;
					default:
						break;
				}
			}
			
		}
		
	}
	
	public class UploadScoreResponse : Util.ISerializable
	{
		public int ret;				//上传结果
		public string playerId = null;		//handle id

		public void Write(IStream os)
		{
			os.WriteInt32(1);
			os.WriteInt32(ret);
			os.WriteInt32(2);
			os.WriteString(playerId);
			os.WriteInt32(0);
			
		}
		
		public void Read(IStream os)
		{
			int tag;
			while ((tag = os.ReadInt32()) > 0)
			{
				switch (tag)
				{
					case 1:
						ret = os.ReadInt32();
						break;
					case 2:
						playerId = os.ReadString();
						break;
					default:
						break;
				}
			}
			
		}
		
	}
	
	public class GetRankRequest : Util.ISerializable
	{
		public ProtoRankType type;		//排序类型
		public int mId;		//挑战的关卡
		public string playerId = null;		//playerid

		public void Write(IStream os)
		{
			os.WriteInt32(1);
			// The enum travels as its int value and is cast back to the enum on read.
			os.WriteInt32((int)type);
			os.WriteInt32(2);
			os.WriteInt32(mId);
			os.WriteInt32(3);
			os.WriteString(playerId);
			os.WriteInt32(0);
			
		}
		
		public void Read(IStream os)
		{
			int tag;
			while ((tag = os.ReadInt32()) > 0)
			{
				switch (tag)
				{
					case 1:
						type = (ProtoRankType)os.ReadInt32();
						break;
					case 2:
						mId = os.ReadInt32();
						break;
					case 3:
						playerId = os.ReadString();
						break;
					default:
						break;
				}
			}
			
		}
		
	}
	
	/// <summary>
	/// Reply to GetRankRequest: the top players of one rank and the asker's zero-based place in it
	/// (negative when unranked). players travels as a count followed by each player.
	/// </summary>
	public class GetRankResponse : Util.ISerializable
	{
		public int ret;
		public ProtoRankType type;
		public int mId;
		public List<ProtoRankPlayer> players = new List<ProtoRankPlayer>();
		public int myRank;

		public void Write(IStream os)
		{
			os.WriteInt32(1);
			os.WriteInt32(ret);
			os.WriteInt32(2);
			os.WriteInt32((int)type);
			os.WriteInt32(3);
			os.WriteInt32(mId);
			os.WriteInt32(4);
			// Tag 4 is followed by the count and then by the tagged block of each player, each
			// ending in its own 0. Read rebuilds the list in that order.
			os.WriteInt32(players.Count);
			for (int i = 0; i < players.Count; ++i)
			{
				players[i].Write(os);
			}
			os.WriteInt32(5);
			os.WriteInt32(myRank);
			os.WriteInt32(0);
		}

		public void Read(IStream os)
		{
			int tag;
			while ((tag = os.ReadInt32()) > 0)
			{
				switch (tag)
				{
					case 1:
						ret = os.ReadInt32();
						break;
					case 2:
						type = (ProtoRankType)os.ReadInt32();
						break;
					case 3:
						mId = os.ReadInt32();
						break;
					case 4:
						int count = os.ReadInt32();
						// The list is replaced rather than appended to, so a reused response holds
						// only the players just read.
						players = new List<ProtoRankPlayer>(count);
						for (int i = 0; i < count; ++i)
						{
							ProtoRankPlayer player = new ProtoRankPlayer();
							player.Read(os);
							players.Add(player);
						}
						break;
					case 5:
						myRank = os.ReadInt32();
						break;
					default:
						break;
				}
			}
		}
	}
	
}
