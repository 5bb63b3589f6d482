/*
 * Checks the table and text layer, the rank message codec and JavaRandom without starting the
 * game. The parser cases run under UnderCommaDecimals, so cells must be read and written with '.'
 * whatever the device culture. Table data comes from the built tables.bytes, through
 * CSVTableManager into CSingleton tables, or from rows given in memory. RoundTrip encodes and
 * decodes through NetHelper, which needs Protos.manager registered and set as NetHelper.factory
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using config;
using garderel;
using garderel.pps;
using garderel.tab;
using Net;
using Util;
using Xunit;

// Sets Protos.manager and NetHelper.factory, as RankTests does: not run beside it.
[Collection("Protos statics")]
public class CfgTests
{
    public class TextAt
    {
        public int pvalue;
        public string txt;
    }

    public class Row
    {
        public int id;
        public float rate;
        public string note;
        public Dictionary<int, string> texts;
    }

    // Runs a case where the current culture writes decimals with a comma, as on a German device.
    static void UnderCommaDecimals(Action test)
    {
        // The previous culture is kept so the finally block can restore it even when an assertion
        // throws.
        var culture = CultureInfo.CurrentCulture;
        // InvariantCulture is read-only, so a clone is needed before its separators can be
        // changed.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        try
        {
            // The test runs with a culture where "1.5" would not parse as one and a half.
            CultureInfo.CurrentCulture = comma;
            test();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ParserReadsDictionaryAndDotDecimalCells() => UnderCommaDecimals(() =>
    {
        // The header row names the Row fields. In a dictionary cell, entries are split on ';' and
        // each key from its value on '|'.
        var rows = UserDefineFormatParser.CsvUnmarsh<Row>(new List<List<string>> {
            new List<string> { "id", "rate", "note", "texts" },
            new List<string> { "1", "1.5", "a", "3|three;4|four" },
            new List<string> { "2", "0.25", "", "" } }, 1);
        Assert.Equal(1.5f, rows[0].rate);
        Assert.Equal("four", rows[0].texts[4]);
        Assert.Equal(0.25f, rows[1].rate);
        // A blank dictionary cell gives an empty dictionary, not null.
        Assert.Empty(rows[1].texts);
        // An entry without '|' is a key with a blank value.
        Assert.Equal("", ((Dictionary<int, string>)UserDefineFormatParser.ConvertToDict(typeof(Dictionary<int, string>), "5"))[5]);
    });

    [Fact]
    public void CsvMarshWritesUnsetFieldsBlankAndDecimalsWithADot() => UnderCommaDecimals(() =>
    {
        // A fixed "\n" keeps the expected text the same on every platform.
        var os = new StringWriter { NewLine = "\n" };
        UserDefineFormatParser.CsvMarsh(new List<Row> { new Row { id = 2, rate = 0.25f } }, os);
        // The header comes from Row's fields in order. The unset note and the null texts become
        // empty cells, and 0.25 keeps its dot under the comma culture.
        Assert.Equal("id\trate\tnote\ttexts\n2\t0.25\t\t\n", os.ToString());
    });

    static byte[] BuiltTableZip()
    {
        // The file comes from a build under out/Resources; the test fails on the read if it has
        // not been produced.
        return File.ReadAllBytes(Path.Combine(GamePlayer.RepoRoot(), "out", "Resources", "tables.bytes"));
    }

    [Fact]
    public void ShippedTablesLoadFromTheBuiltZip()
    {
        // Loading fills the CSingleton tables read below.
        new CSVTableManager().LoadBinaryZipFile(BuiltTableZip(), null, false);
        var maps = CSingleton<map>.Inst();
        // Each of these ten frames must be named by at least one map row.
        foreach (var frame in new[] { "CrossStreetFrame", "CutTreeFrame", "FlappyManFrame", "FlyCutterFrame", "ChopMonsterFrame",
            "JumpManFrame", "PassCircleFrame", "SwerveFrame", "TripleJumpFrame", "LevelUpFrame" })
            Assert.NotNull(maps.Find(it => it.uiFrame == frame));
        var cross = maps.Find(1);
        Assert.Equal("CrossStreet", cross.mapRes);
        // Drops must be listed in this order of score.
        Assert.Equal(new[] { 10, 20, 40 }, Array.ConvertAll(cross.drops, it => it.score));

        var activity = CSingleton<activity>.Inst().RecordList[0];
        Assert.Equal("PvpRankFrame", activity.uiFrame);
        Assert.NotNull(maps.Find(activity.mapId));
        Assert.NotEmpty(activity.ranks);
        // Every rank reward must point at a row of the item table.
        Assert.All(activity.ranks, it => Assert.NotNull(CSingleton<item>.Inst().Find(it.itemId)));
        Assert.Equal(6, CSingleton<lvl>.Inst().Last().id);

        // The texts whose parts callers index or parse.
        Assert.True(CSingleton<name>.Inst().RecordList.Count >= CodeStr.StrValue(20601).Split('|').Length);
        Assert.True(CodeStr.StrValue(50001).Split('|').Length >= 7);
        // For every map, both texts need at least one more part than the map's drops.
        // MiniGamesTests.Result indexes the titles by tier + 1.
        Assert.All(maps.RecordList, it => Assert.True(CodeStr.StrValue(20102).Split('|').Length > it.drops.Length
            && CodeStr.StrValue(20103).Split('|').Length > it.drops.Length));
        // The text is parsed as a TextAt array with the same cell rules as the tables.
        var talks = (TextAt[])UserDefineFormatParser.ConvertToArray(typeof(TextAt[]), CodeStr.StrValue(20301));
        Assert.Equal(0, talks[talks.Length - 1].pvalue);
    }

    [Fact]
    public void CodeStrFillsArgumentsFromMessageTip()
    {
        // Only messageTip is filled here, from two rows given in memory. Nothing is loaded from
        // the zip.
        new CSVTableManager();
        CSingleton<messageTip>.Inst().UnMarsh(new List<List<string>> {
            new List<string> { "id", "des" }, new List<string> { "7", "{0} of {1}" }, new List<string> { "8", "{0} season" } }, 1);
        Assert.Equal("3 of 8", CodeStr.StrValue(7, 3, 8));
        // Without arguments the text is not formatted: callers format it themselves.
        Assert.Equal("{0} season", CodeStr.StrValue(8));
        // An id with no row gives back its own number as the text.
        Assert.Equal("9", CodeStr.StrValue(9));
    }

    static object RoundTrip(object proto, int pid)
    {
        // Encode writes the message id and then the fields.
        var os = new CodeStream(new MemoryStream());
        NetHelper.Encode(proto, os);
        // The stream is rewound twice: once to check the id, and again because Decode reads the id
        // itself to pick the type.
        os.Seek(0, SeekOrigin.Begin);
        Assert.Equal(pid, os.ReadInt32());
        os.Seek(0, SeekOrigin.Begin);
        object back = NetHelper.Decode(os);
        Assert.IsType(proto.GetType(), back);
        return back;
    }

    [Fact]
    public void EachRankMessageRoundTripsThroughProtos()
    {
        new Protos(null);
        ProtoReg.Register();
        // Decode resolves ids through this factory, so it must be set after Register and before
        // any RoundTrip.
        NetHelper.factory = Protos.manager;
        // The non-ASCII name checks that strings survive the codec.
        var player = new ProtoRankPlayer { playerId = "p1", name = "王明", avatar = 3, score = 42 };

        var upload = (UploadScoreRequest)RoundTrip(new UploadScoreRequest { mapId = 7, player = player }, 101);
        Assert.Equal(7, upload.mapId);
        Assert.Equal("王明", upload.player.name);
        Assert.Equal(42, upload.player.score);
        var uploaded = (UploadScoreResponse)RoundTrip(new UploadScoreResponse { ret = 5, playerId = "p1" }, 102);
        Assert.Equal(5, uploaded.ret);
        Assert.Equal("p1", uploaded.playerId);
        var ask = (GetRankRequest)RoundTrip(new GetRankRequest { type = ProtoRankType.Pvp, mId = 3, playerId = "p1" }, 103);
        Assert.Equal(ProtoRankType.Season, ask.type);
        Assert.Equal(3, ask.mId);
        // players = { ... } calls Add on the list the message already holds rather than replacing
        // it.
        var tops = (GetRankResponse)RoundTrip(new GetRankResponse { ret = 0, type = ProtoRankType.Target, mId = 3,
            players = { player, new ProtoRankPlayer { playerId = "p2", score = 7 } }, myRank = -1 }, 104);
        Assert.Equal(ProtoRankType.Challenge, tops.type);
        Assert.Equal(new[] { "p1", "p2" }, tops.players.ConvertAll(it => it.playerId));
        Assert.Equal(7, tops.players[1].score);
        // A negative rank must survive decoding.
        Assert.Equal(-1, tops.myRank);

        // A message id nobody registered cannot be decoded.
        var unknown = new CodeStream(new MemoryStream());
        // Only an id is written: decoding fails on the id lookup before reading any body.
        unknown.WriteInt32(999);
        unknown.Seek(0, SeekOrigin.Begin);
        Assert.Throws<KeyNotFoundException>(() => NetHelper.Decode(unknown));
    }

    [Fact]
    public void JavaRandomGivesJavaUtilRandomSequence()
    {
        // Values printed by java.util.Random(42) with the same calls.
        var random = new JavaRandom(42);
        // Each call advances the seed, so reordering these lines changes every later value.
        Assert.Equal(-1170105035, random.Next());
        Assert.Equal(63, random.Next(100));
        Assert.Equal(-5843495416241995736L, random.NextLong());
        Assert.False(random.NextBool());
        // A power-of-two bound takes java.util.Random's separate high-bits path, unlike the bound
        // 100.
        Assert.Equal(987835, random.Next(1 << 20));
        Assert.Equal(0.27707849007413665, random.NextDouble());
        Assert.Equal(6, random.Next(7));
        // The seed read after the draws replays the run from its start.
        Assert.Equal(-1170105035, new JavaRandom(random.persudoSeed).Next());
    }
}
