using System;
using System.Collections.Generic;
using System.Reflection;
using garderel;
using UnityEngine;
using Util;
using Xunit;

/// <summary>
/// The monster fight (BeatMonsterFightTwice, Monster, ImmortalGameParent). The effect rules run natively here
/// (the hot code is referenced as an assembly), on their frame clock TimerManager.
/// </summary>
public class MonsterFightTests
{
    static TimerManager Timer()
    {
        if (Singleton<GameObjPool>.Inst() == null) new GameObjPool();
        return Singleton<TimerManager>.Inst() ?? new TimerManager();
    }

    [Fact]
    public void DamageMakesAnAttackEffectAndAHealARestoreEffect()
    {
        // Callers pass damage negative (Monster.cs:182, Player's strikes) and heals positive.
        Assert.Equal(Effect.AttackOnce, new BeAddEffect(-8).effect);
        Assert.Equal(Effect.RestoreBloodOnce, new BeAddEffect(7).effect);
        Assert.Equal(Effect.AttackTimes, new BeAddEffect(3f, 1f, -2f).effect);
        Assert.Equal(Effect.RestoreBloodTimes, new BeAddEffect(3f, 1f, 2f).effect);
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
