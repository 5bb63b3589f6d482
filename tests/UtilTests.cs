/*
 * Checks the Util library one utility per test. Each test builds the object, drives it through a
 * short scripted sequence and asserts the exact values, orders or identities it must yield.
 * Scrambled feeds the two tree tests their keys out of order, so inserts land all over the tree.
 * No thread serves the TCP test's socket; Pump calls TcpSelector.Receive in a polling loop until
 * the event log reaches a given count. The coroutine test steps the static Coroutine.manager by
 * hand and puts Coroutine.custom back when it ends, since both outlive the test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Util;
using Xunit;

// Shares Util.Coroutine.manager and Coroutine.custom with MonsterFightTests (its TimerManager): not run beside it.
[Collection("Util statics")]
public class UtilTests
{
    [Fact]
    public void RawStreamRoundTrip()
    {
        var ms = new MemoryStream();
        var os = new RawStream(ms);
        os.WriteInt32(-5);
        os.WriteInt64(1L << 40);
        os.WriteString("héllo");
        os.WriteU32BigEdian(0x01020304);
        os.WriteDouble(2.5);
        // The reads go through the same RawStream and MemoryStream, so the position must be
        // rewound after writing; the reads then mirror the writes in order and type.
        ms.Position = 0;
        Assert.Equal(-5, os.ReadInt32());
        Assert.Equal(1L << 40, os.ReadInt64());
        Assert.Equal("héllo", os.ReadString());
        Assert.Equal(0x01020304u, os.ReadU32BigEdian());
        Assert.Equal(2.5, os.ReadDouble());
    }

    // 1..n in a scrambled order (n + 1 is prime).
    static IEnumerable<int> Scrambled(int n, int step)
    {
        // Because step shares no factor with n + 1, i * step % (n + 1) hits each of 1..n exactly
        // once and never 0; with n = 40 and step = 3, i = 1 gives 3, i = 14 gives 42 % 41 = 1 and
        // i = 27 gives 40.
        return Enumerable.Range(1, n).Select(i => i * step % (n + 1));
    }

    [Fact]
    public void BTreeInsertFindRangeMaxKey()
    {
        // 40 comes at step 27, when the tree is already three levels deep.
        var tree = new BTree<int, string>();
        foreach (var k in Scrambled(40, 3))
        {
            tree.Add(k, "v" + k);
        }
        Assert.True(tree.ValidCheck());
        Assert.Equal("v17", tree.Find(17));
        Assert.True(tree.Exist(40));
        Assert.False(tree.Exist(41));
        // Range(10, 10) is 10..19, so FindBetween is expected to include the lower key and exclude
        // the upper one.
        Assert.Equal(Enumerable.Range(10, 10).Select(i => "v" + i), tree.FindBetween(10, 20));
        int max;
        Assert.True(tree.MaxKey(out max));
        Assert.Equal(40, max);
    }

    [Fact]
    public void BTreePlusInsertFindRangeMaxKey()
    {
        // 1000 keys need more than 32 leaves, so the root branch splits into a third level.
        var tree = new BTreePlus<int, int>();
        // 1001 = 7 * 11 * 13 and 337 is prime, so the scramble is still a permutation of 1..1000;
        // the largest product, 337000, fits an int.
        foreach (var k in Scrambled(1000, 337))
        {
            tree.Add(k, k * 10);
        }
        Assert.True(tree.ValidCheck());
        Assert.Equal(1000, tree.Count);
        Assert.Equal(5000, tree.Find(500));
        Assert.Equal(Enumerable.Range(1, 1000), tree.Keys());
        // Half-open like BTree.FindBetween: keys 99, 100 and 101, each stored times ten.
        Assert.Equal(new[] { 990, 1000, 1010 }, tree.FindBetween(99, 102));
        Assert.Equal(1000, tree.MaxKey());
        // The indexer takes a zero-based position in key order, so position 699 holds key 700.
        Assert.Equal(700, tree[699].Key);
    }

    [Fact]
    public void MapVectorKeepsInsertionOrder()
    {
        var map = new MapVector<string, int>();
        Assert.True(map.Add("c", 3));
        Assert.True(map.Add("a", 1));
        Assert.True(map.Add("b", 2));
        // Adding an existing key reports false rather than adding a second entry.
        Assert.False(map.Add("a", 9));
        // Update changes the value in place: b keeps its slot after c, as the ForEach order c3,
        // b20 shows.
        Assert.True(map.Update("b", 20));
        Assert.Equal(1, map.Remove("a"));
        var order = new List<string>();
        map.ForEach(n => order.Add(n.Key + n.Value));
        Assert.Equal(new[] { "c3", "b20" }, order);
        // PopLast and PopFirst return the values at the two ends of the insertion order.
        Assert.Equal(20, map.PopLast());
        Assert.Equal(3, map.PopFirst());
        Assert.Equal(0, map.count);
        Assert.Null(map.First);
    }

    [Fact]
    public void LRUCacheEvictsLeastRecentlyUsed()
    {
        var cache = new LRUCache<int, string>(2);
        var evicted = new List<string>();
        cache.onRmv.Add(evicted.Add);
        cache.Insert(1, "one");
        cache.Insert(2, "two");
        // Reading 1 makes it the most recent, so inserting 3 into the full two-slot cache evicts 2
        // and hands its value to onRmv.
        Assert.Equal("one", cache.Get(1));
        cache.Insert(3, "three");
        Assert.Equal(new[] { "two" }, evicted);
        Assert.False(cache.ContainsKey(2));
        // GetAll lists the most recent first: three was inserted last, and one was read before
        // that.
        Assert.Equal(new[] { "three", "one" }, cache.GetAll());
    }

    [Fact]
    public void LoopQueueGrowsWhenFullAndWrapped()
    {
        // With capacity 3, dequeuing 1 frees the front slot, so enqueuing 3 and 4 wraps the tail
        // round to the start and fills all three slots.
        var q = new LoopQueue<int>(3);
        q.Enqueue(1);
        q.Enqueue(2);
        Assert.Equal(1, q.Dequeue());
        q.Enqueue(3);
        q.Enqueue(4);
        Assert.True(q.Full());
        // Plain Enqueue on a full queue throws instead of growing.
        Assert.Throws<OutOfMemoryException>(() => q.Enqueue(5));
        q.EnqueueAndGrowIfFull(5);
        // EnqueueAndGrowIfFull takes the capacity from 3 to 7 and keeps the wrapped items in FIFO
        // order ahead of 5.
        Assert.Equal(7, q.Capcity);
        Assert.Equal(4, q.Count);
        // Array elements are evaluated left to right, so three dequeues return 2, 3 and 4 before
        // q[0] reads the remaining head, 5; the indexer counts from the head, not from the storage
        // start.
        Assert.Equal(new[] { 2, 3, 4, 5 }, new[] { q.Dequeue(), q.Dequeue(), q.Dequeue(), q[0] });
    }

    [Fact]
    public void BinaryStackStaysOrderedAfterRemove()
    {
        // Left subtree large, right subtree small: removing 101 moves the last value (7) under
        // 100, so it has to climb.
        var heap = new BinaryStack<int>((a, b) => a.CompareTo(b));
        foreach (var v in new[] { 0, 100, 1, 101, 102, 2, 3, 103, 104, 105, 106, 4, 5, 6, 7 })
        {
            heap.Add(v);
        }
        // Find returns the handle that Remove takes, and Remove returns the value it removed.
        Assert.Equal(101, heap.Remove(heap.Find(v => v == 101)));
        var popped = new List<int>();
        while (heap.count > 0)
        {
            popped.Add(heap.Pop());
        }
        // Popping to empty must give every remaining value in ascending order with 101 gone, which
        // fails if 7 is left below 100.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 100, 102, 103, 104, 105, 106 }, popped);
    }

    [Fact]
    public void TcpSelectorServesLoopbackClient()
    {
        // Binding port 0 makes the OS choose a free loopback port; the probe is stopped so
        // TcpSelector can bind the same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var server = new TcpSelector();
        var events = new List<string>();
        server.onConnect.Add(id => events.Add("connect" + id));
        server.onDataReceive.Add((id, data) =>
        {
            events.Add("data" + id + ":" + Encoding.ASCII.GetString(data));
            server.Send(id, Encoding.ASCII.GetBytes("pong"));
        });
        server.onDisconnect.Add(id => events.Add("disconnect" + id));
        server.onShutDown.Add(() => events.Add("shutdown"));
        server.Start(port);
        try
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                // Bounds the blocking Read below to five seconds in case the server never answers.
                client.ReceiveTimeout = 5000;
                client.GetStream().Write(Encoding.ASCII.GetBytes("ping"));
                // Two events means connect and data have both arrived, and the data handler has
                // queued "pong" by then.
                Pump(server, () => events.Count >= 2);
                var reply = new byte[4];
                Assert.Equal(4, client.GetStream().Read(reply, 0, 4));
                Assert.Equal("pong", Encoding.ASCII.GetString(reply));
            }
            // Leaving the using block closes the client, which the server sees on a later Receive
            // as the third event, disconnect.
            Pump(server, () => events.Count >= 3);
        }
        finally
        {
            // Disposing the server fires onShutDown, the fourth event; the finally runs it even
            // when an assertion fails.
            server.Dispose();
        }
        // The first accepted connection is expected to get id 1.
        Assert.Equal(new[] { "connect1", "data1:ping", "disconnect1", "shutdown" }, events);
    }

    static void Pump(TcpSelector server, Func<bool> done)
    {
        // Receive is called repeatedly with a 1 ms sleep until the condition holds or five seconds
        // pass; a timeout returns silently and leaves the failure to the assertion that follows.
        var until = DateTime.UtcNow.AddSeconds(5);
        while (!done() && DateTime.UtcNow < until)
        {
            server.Receive();
            System.Threading.Thread.Sleep(1);
        }
    }

    [Fact]
    public void CryptDesRoundTripAndMd5()
    {
        // Expected cipher texts from `openssl enc -des-cbc` with the key and the reversed key as IV.
        var plain = Encoding.ASCII.GetBytes("hello world!");
        var byDefault = new Crypt();
        var cipher = byDefault.Encrypt(plain);
        Assert.Equal("ee54f1fafeb3e9f265a5da9ead08a1ed", Convert.ToHexString(cipher).ToLowerInvariant());
        Assert.Equal(plain, byDefault.Decrypt(cipher));
        var keyed = new Crypt(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 });
        cipher = keyed.Encrypt(plain);
        Assert.Equal("76fe5cb13a7d1adc08f90b22f98dae86", Convert.ToHexString(cipher).ToLowerInvariant());
        Assert.Equal(plain, keyed.Decrypt(cipher));

        // Offset 2 and count 3 hash only "abc" inside "xxabcxx", so both overloads must give the
        // MD5 of "abc".
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypt.GetMD5_32(Encoding.ASCII.GetBytes("xxabcxx"), 2, 3));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypt.GetMD5_32(new MemoryStream(Encoding.ASCII.GetBytes("abc"))));
        // The 16-character form is the middle 16 hex digits, positions 8 to 23, of that digest,
        // uppercased.
        Assert.Equal("3CD24FB0D6963F7D", Crypt.GetMd5_16("abc"));
    }

    class Flag : IYieldInstruction
    {
        /// <summary>
        /// A yield instruction whose done flag the test sets by hand to release a waiting
        /// coroutine.
        /// </summary>
        public bool done { get; set; }
    }

    static IEnumerator Steps(List<string> log, string name, int count)
    {
        for (int i = 0; i < count; i++)
        {
            log.Add(name + i);
            yield return null;
        }
    }

    static IEnumerator Outer(List<string> log, Flag flag)
    {
        log.Add("start");
        // Yielding an enumerator runs it as a nested coroutine, so Outer resumes only after a0 and
        // a1.
        yield return Steps(log, "a", 2);
        var all = new LinkedList<IEnumerator>();
        all.AddLast(Steps(log, "b", 1));
        all.AddLast(Steps(log, "c", 2));
        // A list of enumerators runs its members side by side: b0 and c0 log in the same pass, c1
        // comes after, and Outer goes on once both end.
        yield return all;
        log.Add("wait");
        // Outer waits on flag until done is true, which the test sets after checking the log.
        yield return flag;
        log.Add("end");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CoroutineRunsNestedAndWaitingWhenPumped(bool gameTimer)
    {
        // As the game's timer does, and with no handler set: a plain yielded value (null here) is done after one frame.
        var old = Coroutine.custom;
        // The cast gives the conditional a delegate type that the lambda can convert to; both
        // settings are expected to behave the same.
        Coroutine.custom = gameTimer ? e => true : (Coroutine.CustomDone)null;
        try
        {
            var log = new List<string>();
            var flag = new Flag();
            var owner = new CoroutineHelper();
            bool finished = false;
            owner.StartCoroutine(Outer(log, flag), () => finished = true);
            // StartCoroutine runs Outer up to its first yield at once; the nested Steps starts
            // only on the first Update.
            Assert.Equal(new[] { "start" }, log);
            for (int i = 0; i < 10; i++)
            {
                // Ten updates are more than enough to reach the flag wait; the extra ones show
                // that the coroutine stays parked there.
                Coroutine.manager.Update();
            }
            Assert.Equal(new[] { "start", "a0", "a1", "b0", "c0", "c1", "wait" }, log);
            Assert.False(finished);
            Assert.True(owner.HasRunning());
            flag.done = true;
            Coroutine.manager.Update();
            Assert.True(finished);
            Assert.Equal("end", log[log.Count - 1]);
            Assert.False(owner.HasRunning());
            owner.StartCoroutine(Steps(log, "d", 3));
            Assert.True(owner.HasRunning());
            // StopAll ends the running d coroutine before any Update, so HasRunning drops to
            // false.
            owner.StopAll();
            Assert.False(owner.HasRunning());
        }
        finally
        {
            // Restored in finally because custom is static and shared across tests.
            Coroutine.custom = old;
        }
    }

    [Fact]
    public void TDelegateRemovesDuringFire()
    {
        var actions = new Param1Actions<int>();
        var calls = new List<string>();
        Action<int> b = x => calls.Add("b" + x);
        Action<int> a = null;
        // a removes b and itself during the fire: b, not yet reached in the first fire, is
        // skipped, and a never runs again.
        a = x => { calls.Add("a" + x); actions.Rmv(b); actions.Rmv(a); };
        Action<int> c = x => calls.Add("c" + x);
        actions.Add(a);
        actions.Add(b);
        actions.Add(c);
        // Adding c a second time has no effect, so each fire logs c once.
        actions.Add(c);
        actions.Fire(1);
        actions.Fire(2);
        actions.Add(b);
        actions.Fire(3);
        // b was dropped from the list during the second fire, so adding it again puts it last.
        Assert.Equal(new[] { "a1", "c1", "c2", "c3", "b3" }, calls);
    }

    [Fact]
    public void XMLNodeTreeSelectsByPath()
    {
        var doc = new XMLNode();
        var page = new XMLNode("PAGE");
        var root = new XMLNode("root") { Text = "body" };
        root.AddAttribute("id", "7");
        // The second value for the same name does not replace the first, so GetAttribute returns
        // 7.
        root.AddAttribute("id", "8");
        // Push returns the parent's child count after adding.
        Assert.Equal(1, doc.Push(page));
        page.Push(new XMLNode("other"));
        Assert.Equal(2, page.Push(root));
        Assert.Same(root, doc.SelectSingleNode("PAGE/root"));
        // A leading slash resolves to the same node as the relative path.
        Assert.Same(root, doc.SelectSingleNode("/PAGE/root"));
        Assert.Null(doc.SelectSingleNode("PAGE/none"));
        Assert.Equal("7", doc.SelectSingleNode("PAGE/root").GetAttribute("id"));
        Assert.Null(root.GetAttribute("name"));
        // Pop removes and returns the last child pushed, leaving only other.
        Assert.Same(root, page.Pop());
        Assert.Equal(1, page.count);
    }

    [Fact]
    public void PoolByteArrayAllocReusesSizeClasses()
    {
        var buf = PoolByteArrayAlloc.Alloc(100);
        // A request for 100 bytes gets a 128-byte array, the power-of-two size class above it.
        Assert.Equal(128, buf.Length);
        PoolByteArrayAlloc.Free(buf);
        // 65 rounds up to the same 128 class, so the freed array comes straight back.
        Assert.Same(buf, PoolByteArrayAlloc.Alloc(65));
        // Zero-length requests all share the single Empty array.
        Assert.Same(PoolByteArrayAlloc.Empty, PoolByteArrayAlloc.Alloc(0));
        var big = PoolByteArrayAlloc.Alloc(5000);
        Assert.Equal(5000, big.Length);
        PoolByteArrayAlloc.Free(big);
        // 5000 is allocated at its exact length and not pooled on Free, so a new array comes back.
        Assert.NotSame(big, PoolByteArrayAlloc.Alloc(5000));
    }

    [Fact]
    public void FastRandomMatchesJavaRandom()
    {
        // Expected values printed by java.util.Random(42).
        var r = new FastRandom(42);
        // Matching java.util.Random's outputs for seed 42 shows that FastRandom steps the same
        // 48-bit linear congruential generator.
        Assert.Equal(new[] { -1170105035, 234785527, -1360544799 }, new[] { r.Next(), r.Next(), r.Next() });
        Assert.Equal(884324181205335268L, r.NextLong());
        Assert.Equal(new[] { true, false, true }, new[] { r.NextBool(), r.NextBool(), r.NextBool() });
        Assert.Equal(0.6655489f, r.NextFloat());
        Assert.Equal(0.09132461105841794, r.NextDouble());
        // Compared to 15 decimal places rather than exactly.
        Assert.Equal(-0.8890108504574524, r.NextGaussian(), 15);
        // Next(bound) folds Next() into [0, bound): Math.floorMod(nextInt(), 10) in Java.
        Assert.Equal(new[] { 8, 3 }, new[] { r.Next(10), r.Next(10) });
        // The seed read after the draws replays the run from its start.
        Assert.Equal(-1170105035, new FastRandom(r.persudoSeed).Next());
    }
}
