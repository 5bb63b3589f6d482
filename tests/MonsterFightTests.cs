using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using garderel;
using UnityEngine;
using Util;
using Xunit;
using static GamePlayer;

/// <summary>
/// The monster fight (BeatMonsterFrame, BeatMonsterFightFrame and BeatMonsterFightTwice, BeatMonsterResultFrame):
/// played through the start class under the Unity player stand-in (CUA mode); the effect rules of its fighters
/// (Monster, ImmortalGameParent) run natively (the hot code is referenced as an assembly) on their frame clock.
/// </summary>
[Collection("Util statics")]
public class MonsterFightTests
{
    const string Fight = "BeatMonsterFightFrame/";

    [Fact]
    public void AFightIsPlayedFromAnAreaToItsResult()
    {
        InTempPrefs(prefs =>
        {
            using (var game = new GamePlayer(prefs))
            {
                game.CreatePlayer("明");
                game.Send("click HomePageFrame/@ShowUI/@JumpBeat");
                // The first area (8 monsters, text 20601) asks for 3 of them; a third of 3 wins.
                Assert.Equal("Monsters of 北京: beat 3 of 8", Text(game.Send("screens"), "BeatMonsterFrame/@choice/@beatmonster/BeatmonsterItemPanel(Clone)/@Text"));
                const string area = "BeatMonsterFrame/@choice/@beatmonster/BeatmonsterItemPanel(Clone)[0]";
                game.Send("click " + area);
                var screens = game.Send("screens");
                Assert.Equal("0/3", Text(screens, Fight + "@outBtn/@KillNumText"));
                Assert.Equal(3, screens.Count(l => l == "screen beatmonster_monster"));

                // Walk with the joystick toward the nearest monster's place on the mini-map (4 map units a unit). The
                // monsters are dropped anywhere on the map, so the area is left and opened again until the nearest
                // starts 10 or more units away, out of its chase reach (8), and the others 9 units further, out of
                // reach of the player's way (a second one joining the fight can kill the player). A second passes
                // at home, as the fight's "进入战斗" shows for a second and the frame is shown again as it was.
                Func<List<Vector2>> places = () =>
                {
                    var map = game.Send("tree " + Fight + "@minimap");
                    var start = Position(map.First(l => l.Contains("@minimap/@player ")));
                    return map.Where(l => l.Contains("beatMonster_miniMapM")).Select(l => (Position(l) - start) * 0.25f).OrderBy(p => p.magnitude).ToList();
                };
                var monsters = places();
                for (int i = 0; i < 30 && (monsters[0].magnitude < 10 || monsters[1].magnitude < monsters[0].magnitude + 9); ++i)
                {
                    game.Send("click " + Fight + "@outBtn");
                    game.Send("click " + Fight + "@HintUI/@jumpHome");
                    game.Send("wait 1.1");
                    game.Send("click HomePageFrame/@ShowUI/@JumpBeat");
                    game.Send("click " + area);
                    monsters = places();
                }
                var target = monsters[0];
                var knob = new Vector2(300, 300) + target.normalized * 50;
                game.Send("down 300 300");
                game.Send(string.Format(CultureInfo.InvariantCulture, "move {0} {1}", knob.x, knob.y));
                for (int i = 0; i < 200 && Text(game.Send("screens"), Fight + "@getThingsShow") != "进入战斗"; ++i)
                    game.Send("wait 0.25");
                game.Send("up 300 300");
                var at = Position(game.Send("tree beatmonster_player")[0]);
                Assert.True((target - at).magnitude < target.magnitude - 2, "the player walked toward the monster");

                // Strike (healing when low) until the monster dies: the kill shows the win button.
                for (int i = 0; i < 12 && Text(game.Send("screens"), Fight + "@outBtn/@KillNumText") == "0/3"; ++i)
                {
                    game.Send("click " + Fight + (Blood(game)[0] <= 4 ? "@recover_click" : "@hurt_click"));
                    game.Send("wait 2.2");
                }
                screens = game.Send("screens");
                Assert.Equal("1/3", Text(screens, Fight + "@outBtn/@KillNumText"));
                Assert.Contains("  button " + Fight + "@outBtn/@WinShow/@winBtn", screens);

                var hurt = Blood(game);
                game.Send("click " + Fight + "@recover_click");
                game.Send("wait 2.1");
                var healed = Blood(game);
                Assert.True(healed[0] >= Math.Min(hurt[1], hurt[0] + 7) && healed[0] <= Math.Min(hurt[1], hurt[0] + 14), hurt[0] + " healed to " + healed[0]);

                game.Send("click " + Fight + "@outBtn/@WinShow/@winBtn");
                screens = game.Send("screens");
                Assert.DoesNotContain("screen beatmonster_monster", screens);
                Assert.Equal("恭喜获得10灵气", Text(screens, "BeatMonsterResultFrame/background/npc_man/Speak/@ResulText"));
                Assert.Equal("10", Text(screens, "BeatMonsterResultFrame/@currency"));
                game.Send("click BeatMonsterResultFrame/option/@leave");
                Assert.Contains("screen HomePageFrame", game.Send("screens"));
            }
        });
    }

    // The fight's hp bar text "now/max".
    static float[] Blood(GamePlayer game)
    {
        return Text(game.Send("screens"), Fight + "@BloodText").Split('/').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    }

    // x and y of a tree line "  path (x, y, z)".
    static Vector2 Position(string line)
    {
        var v = line.Substring(line.LastIndexOf('(') + 1).TrimEnd(')').Split(',');
        return new Vector2(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture));
    }

    static TimerManager Timer()
    {
        if (Singleton<GameObjPool>.Inst() == null) new GameObjPool();
        return Singleton<TimerManager>.Inst() ?? new TimerManager();
    }

    // The player's fight rules, noting each frame the effects (kind and value) it holds before it takes them.
    class NotingPlayer : Player
    {
        public readonly List<(Effect kind, float value)> held = new List<(Effect, float)>();

        public NotingPlayer() : base("beatmonster_player", new BeatValues(1, 1, 20, 100, 0, 1)) { }

        protected override void OnUpdateAliveHappen()
        {
            held.AddRange(InMeEffect.Select(e => (e.effect, e.HurtOrRestore)));
            base.OnUpdateAliveHappen();
        }
    }

    [Fact]
    public void AMonstersStrikeIsAnAttackEffectAndTheHealSkillARestoreEffect()
    {
        var timer = Timer();
        if (Singleton<MusicManager>.Inst() == null) new MusicManager();
        var player = new NotingPlayer();
        var monster = new Monster("beatmonster_monster", new BeatValues(3, 1, 10, 100, 0, 0), "m", 0, player.go.transform.position + new Vector3(2, 0, 0));
        try
        {
            player.SetPlayerCallback(ui => { }, mask => { });
            player.GetMonster(monster);
            monster.GetPlayer(player);
            player.OpenRestoreBlood();
            // 2 s on, the monster within reach strikes (minus its attack) and the heal skill's charge ends (7 to 14).
            for (int frame = 0; frame < 75; ++frame)
            {
                EngineLoop.Step(1 / 30f);
                timer.Update();
            }
            Assert.Contains((Effect.AttackOnce, -3f), player.held);
            Assert.Contains(player.held, h => h.kind == Effect.RestoreBloodOnce && h.value >= 7 && h.value <= 14);
        }
        finally
        {
            monster.Destory();
            player.Destory();
        }
    }

    [Fact]
    public void TwoEffectsEndingInOneFrameAreBothRemoved()
    {
        var timer = Timer();
        var player = new Player("beatmonster_player", new BeatValues(1, 1, 10, 100, 3, 1));
        var monster = new Monster("beatmonster_monster", new BeatValues(1, 1, 10, 100, 0, 0), "m", 0, new Vector3(30, 30, 0));
        try
        {
            monster.GetPlayer(player);
            monster.BeAttack(new BeAddEffect(-1));
            monster.BeAttack(new BeAddEffect(-2));
            timer.Update();
            Assert.Equal(7, monster.Hp);
            // Both hits were taken off the monster: the next frame strikes nothing again.
            timer.Update();
            Assert.Equal(7, monster.Hp);
        }
        finally
        {
            monster.Destory();
            player.Destory();
        }
    }

    [Fact]
    public void TheTargetIsTheNearestLiveMonsterWhenADeadOneBeforeItIsCleared()
    {
        var timer = Timer();
        var type = typeof(Monster).Assembly.GetType("garderel.BeatMonsterFightTwice");
        var fight = Activator.CreateInstance(type, true);
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var player = new Player("beatmonster_player", new BeatValues(1, 1, 10, 100, 0, 1));
        Func<float, Monster> monster = y => new Monster("beatmonster_monster", new BeatValues(1, 1, 10, 100, 0, 0), "m", 0, new Vector3(0, y, 0));
        var dead = monster(30);
        var monsters = (List<Monster>)type.GetField("m_monsters", flags).GetValue(fight);
        try
        {
            dead.GetPlayer(player);
            dead.BeAttack(new BeAddEffect(-10));
            timer.Update();
            timer.Update();
            Assert.Equal(State.Die, dead.GameState);
            // Out of chase reach (8): the dead one first, then the nearer and the farther live ones.
            monsters.AddRange(new[] { dead, monster(20), monster(40) });
            type.GetField("m_player", flags).SetValue(fight, player);
            type.GetField("DestoryMiniMapMonster", flags).SetValue(fight, (Action<int>)(id => { }));
            var near = monsters[1];
            Assert.Same(near, type.GetMethod("Check", flags).Invoke(fight, null));
            Assert.Equal(2, monsters.Count);
        }
        finally
        {
            // Check destroys the dead one as it clears it.
            foreach (var m in monsters.Count == 0 ? new List<Monster> { dead } : monsters) m.Destory();
            player.Destory();
        }
    }

    [Fact]
    public void MonsterNamesUseEveryFirstAndLastName()
    {
        var type = typeof(Monster).Assembly.GetType("garderel.BeatMonsterFightTwice");
        var fight = Activator.CreateInstance(type, true);
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        ((List<string>)type.GetField("m_firsts", flags).GetValue(fight)).AddRange(new[] { "a", "b", "c" });
        ((List<string>)type.GetField("m_lasts", flags).GetValue(fight)).AddRange(new[] { "x", "y", "z" });
        var create = type.GetMethod("CreateName", flags);
        var made = new HashSet<string>();
        for (int i = 0; i < 400; ++i) made.Add((string)create.Invoke(fight, null));
        Assert.Contains("cz", made);
    }
}
