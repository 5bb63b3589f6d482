// Stand-in for the game's rank server. It listens on http://127.0.0.1:<port>/ (port from the setting
// GARDEREL_RANK_PORT, default 8642; the game finds it through GARDEREL_RANK_URL) and speaks the game's own
// protocol: each POST body is one message as the game's Protos/NetHelper encode it (Int32 PID, then the
// message), and the reply body is one such message, plain (no gzip, no CONTENT header).
//   UploadScoreRequest -> UploadScoreResponse: keeps the player's best score for the map; a player
//                         without an id gets a new one, sent back in playerId.
//   GetRankRequest     -> GetRankResponse: the map's players by score, highest first (the first 99), and
//                         myRank = the asker's zero-based place, -1 when unranked.
// An upload names no rank type, so both types of a map (Pve/Challenge, Pvp/Season) answer from the same
// scores; the reply echoes the type and map asked. Scores are kept in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using garderel.pps;
using Net;
using Util;

namespace RankServer
{
    class Program
    {
        const int Top = 99;

        // map id -> players, sorted by score descending (equal scores keep the earlier one first)
        static Dictionary<int, List<ProtoRankPlayer>> m_maps = new Dictionary<int, List<ProtoRankPlayer>>();

        static void Main(string[] args)
        {
            new Protos(null);
            ProtoReg.Register();
            NetHelper.factory = Protos.manager;

            var port = Environment.GetEnvironmentVariable("GARDEREL_RANK_PORT");
            var url = "http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "8642" : port) + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("listening on " + url);

            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    var ins = new CodeStream(body);
                    ins.Seek(0, SeekOrigin.Begin);
                    var reply = Answer(NetHelper.Decode(ins));
                    var sent = new MemoryStream();
                    NetHelper.Encode(reply, new CodeStream(sent));
                    var bytes = sent.ToArray();
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    Console.WriteLine("bad request: " + e.Message);
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        static object Answer(object proto)
        {
            var upload = proto as UploadScoreRequest;
            if (upload != null)
            {
                var player = upload.player;
                if (string.IsNullOrEmpty(player.playerId))
                    player.playerId = Guid.NewGuid().ToString("N");
                List<ProtoRankPlayer> players;
                if (!m_maps.TryGetValue(upload.mapId, out players))
                    m_maps.Add(upload.mapId, players = new List<ProtoRankPlayer>());
                int old = players.FindIndex(it => it.playerId == player.playerId);
                if (old < 0 || players[old].score < player.score)
                {
                    if (old >= 0) players.RemoveAt(old);
                    int at = players.FindIndex(it => it.score < player.score);
                    players.Insert(at < 0 ? players.Count : at, player);
                }
                return new UploadScoreResponse { ret = 0, playerId = player.playerId };
            }
            var ask = (GetRankRequest)proto;
            List<ProtoRankPlayer> ranked;
            m_maps.TryGetValue(ask.mId, out ranked);
            ranked = ranked ?? new List<ProtoRankPlayer>();
            return new GetRankResponse
            {
                ret = 0, type = ask.type, mId = ask.mId,
                players = ranked.GetRange(0, Math.Min(Top, ranked.Count)),
                myRank = string.IsNullOrEmpty(ask.playerId) ? -1 : ranked.FindIndex(it => it.playerId == ask.playerId),
            };
        }
    }
}
