/*
 * Checks the DamageCalculator singleton's skill damage against worked numbers, using fresh
 * fighters from FighterFactory and throwaway skills. The calculator keeps its state between tests,
 * so the constructor, which xUnit runs again for each test, resets the team, state and switches.
 * Every fighter and skill takes a new id from one static counter, so per-skill records from one
 * test never mix with another's. Calc fills the other arguments of CalcSkillDamage with fixed
 * values and drops the out results the tests don't read.
 */
using System;
using System.IO;
using System.Linq;
using Game;
using Xunit;

public class DamageTests
{
    static uint nextId = 2000000;
    DamageCalculator calc = DamageCalculator.Instance;

    public DamageTests()
    {
        calc.CurrTeam = new FightTeam();
        calc.State = FightState.Round_Normal;
        calc.TestDamageOption = false;
        calc.m_bMustKillDamage = false;
        GamePortal.Instance.bOutputDamageCalc = false;
    }

    static Fighter NewFighter()
    {
        return FighterFactory.Instance.CreateEntity(nextId++, FighterKind.eFighter) as Fighter;
    }

    /// <summary>Attack 100 with a skill of rate 1 that ignores defence: a base of 100.</summary>
    static DataSkill Skill(bool ignoreDefence = true)
    {
        return new DataSkill { SkillID = nextId++, AttackType = 1, DamageRate = 1, IgnoreDefence = ignoreDefence };
    }

    uint Calc(Fighter attacker, Fighter targeter, DataSkill skill, out SDamageCalc record, bool crit = false, float rate = 1, int level = 1)
    {
        sbyte critType;
        int critValue;
        bool fly, floor;
        return calc.CalcSkillDamage(attacker, targeter, skill, new SkillColliderData(), 1, rate, out critType, out critValue, crit, out fly, out floor, 0, out record, 0, 0, 0, level);
    }

    uint Calc(Fighter attacker, Fighter targeter, DataSkill skill, bool crit = false, float rate = 1)
    {
        SDamageCalc record;
        return Calc(attacker, targeter, skill, out record, crit, rate);
    }

    [Fact]
    public void SkillDamageFollowsTheFormula()
    {
        Fighter attacker = NewFighter(), targeter = NewFighter();
        attacker.Attack = 100;
        attacker.fAddDamage = 0.1f;
        targeter.Defence = 1000;
        targeter.fDefFact = 3000;
        DataSkill skill = new DataSkill { SkillID = 77, AttackType = 1, DamageRate = 1.5f, DamageAdd = 20, DmgLvUp = 5 };
        attacker.dicSkillPlusValue[77] = 10;
        GamePortal.Instance.bOutputDamageCalc = true;
        // Console output is captured to read the calculation trace, and restored before any
        // assert.
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        SDamageCalc record;
        uint damage = Calc(attacker, targeter, skill, out record, level: 3);
        Console.SetOut(console);

        // (100 x 1.5 + 20 + 5 x 2 + 10) x (1 - 1000 / 4000) x 1.1 = 156.75
        Assert.Equal(157u, damage);
        // The record keeps the base before defence, 150 + 20 + 5 × 2 + 10 = 190, and the rate 1 -
        // 1000 / (1000 + 3000). The 156.75 rounds up to 157.
        Assert.Equal(190f, record.BaseDamage);
        Assert.Equal(0.75f, record.DefenseRate);
        Assert.Equal(1u, calc.CurrTeam.m_uTotalHitNum);
        Assert.Equal(1u, calc.CurrTeam.m_uAttackHitNum);
        Assert.Contains("Damage Calc Complete:157", output.ToString());
        // Turning the damage output on leaves XDebug.bEnabel off.
        Assert.False(XDebug.bEnabel);
    }

    [Fact]
    public void ElementRelationBoostsResistsOrLeavesDamage()
    {
        Fighter attacker = NewFighter(), targeter = NewFighter();
        attacker.Attack = 100;
        Assert.Equal(100u, Calc(attacker, targeter, Skill()));
        attacker.m_Element = 2;
        targeter.m_Element = 1;
        // Relation 2 against 1 raises 100 by 30 %, to 130.
        Assert.Equal(130u, Calc(attacker, targeter, Skill()));
        attacker.m_Element = 1;
        targeter.m_Element = 2;
        targeter.fBaseElemetDamageDec[0] = 0.1f;
        SDamageCalc record;
        // With the reverse relation and a 0.1 element cut: 100 × 0.7 × 0.9 = 63.
        Assert.Equal(63u, Calc(attacker, targeter, Skill(), out record));
        Assert.Equal(0.1f, record.ElementDamageDec, 5);
        Assert.Equal(0, calc.GetElementRelation(4, 3));
        Assert.Equal(1, calc.GetElementRelation(4, 5));
        Assert.Equal(new sbyte[] { 2, 3, 1, 5, 4, 0 }, new sbyte[] { 1, 2, 3, 4, 5, 6 }.Select(p => calc.PhaseGrams(p)));
    }

    [Fact]
    public void DefenceCutsByRateThenFlatAndRemovesAtMost35Percent()
    {
        Fighter attacker = NewFighter(), targeter = NewFighter();
        attacker.Attack = 1000;
        targeter.Defence = 200;
        targeter.fDefFact = 1000;
        attacker.IgnoreDefenceRate = 0.5f;
        attacker.IgnoreDefenceValue = 30;
        // (200 x 0.5 - 30) = 70: 1000 x (1 - 70 / 1070)
        Assert.Equal(935u, Calc(attacker, targeter, Skill(false)));
        Assert.Equal(1000u, Calc(attacker, targeter, Skill(true)));
        attacker.IgnoreDefenceRate = 0;
        attacker.IgnoreDefenceValue = 0;
        targeter.fDefFact = 10;
        // 1 - 200 / 210 would leave under 5 %, but the cut stops at 35 %: 1000 × 0.65 = 650.
        Assert.Equal(650u, Calc(attacker, targeter, Skill(false)));
    }

    [Fact]
    public void CritAndAirShareOneMultiplierAndTheCapComesBeforeTheHitRate()
    {
        Fighter attacker = NewFighter(), targeter = NewFighter();
        attacker.Attack = 100;
        attacker.AirDamageRate = 0.1f;
        targeter.Play("fly", 0, false);
        // 1 + (0.2 + 0.1) + 0.5
        Assert.Equal(180u, Calc(attacker, targeter, Skill(), crit: true));
        Assert.Equal(1u, calc.CurrTeam.TotalAirHitNum);
        calc.State = FightState.Round_ManualSkill;
        // In the manual-skill state the same critical air hit gives 150.
        Assert.Equal(150u, Calc(attacker, targeter, Skill(), crit: true));

        DataSkill capped = Skill();
        capped.MaxDamageRate = 0.5f;
        // The 0.5 cap comes before the hit rate of 2: 100 × 0.5 × 2 = 100.
        Assert.Equal(100u, Calc(attacker, targeter, capped, rate: 2));
    }

    [Fact]
    public void TestOptionDealsOneAndMustKillDealsTheTargetsHp()
    {
        Fighter attacker = NewFighter(), targeter = NewFighter();
        attacker.Attack = 100;
        targeter.Hp = 5000;
        calc.TestDamageOption = true;
        // The test option gives 1. Must-kill changes nothing for a non-player attacker, and gives
        // the target's full 5000 Hp once the attacker is a player.
        Assert.Equal(1u, Calc(attacker, targeter, Skill()));
        calc.m_bMustKillDamage = true;
        Assert.Equal(1u, Calc(attacker, targeter, Skill()));
        attacker.bPlayer = true;
        Assert.Equal(5000u, Calc(attacker, targeter, Skill()));
    }

    [Fact]
    public void FloorHitDropsHpBallsOnce()
    {
        Fighter attacker = NewFighter(), targeter = NewFighter();
        attacker.Attack = 100;
        attacker.bPlayer = true;
        attacker.FloorDamageRate = 0.5f;
        targeter.Play("floor", 0, false);
        calc.m_bRecoverBallDrop = true;
        calc.bYouRound = true;
        DataSkill skill = Skill();
        int balls = calc.lHpBall.Count;
        // A floor rate of 0.5 makes each hit 100 × 1.5 = 150.
        Assert.Equal(150u, Calc(attacker, targeter, skill));
        Assert.Equal(150u, Calc(attacker, targeter, skill));
        // The ball pool is compared by count because the singleton keeps balls from earlier calls.
        // Two hits add three balls, yet the skill records one drop and two floor hits.
        Assert.Equal(balls + 3, calc.lHpBall.Count);
        Assert.Equal(1, calc.m_dicSkillHPDropCount[skill.SkillID]);
        Assert.Equal(2, calc.m_dicSkillFloorHit[skill.SkillID]);
        Assert.Equal(2u, calc.CurrTeam.TotalFloorHitNum);
    }

    [Fact]
    public void RecordsSumPerPlayerFighter()
    {
        Fighter hero = NewFighter(), other = NewFighter();
        hero.bPlayer = true;
        hero.a396 = nextId++;
        other.a396 = nextId++;
        calc.RecordFighterRecover(hero, 10);
        calc.RecordFighterRecover(hero, 5);
        calc.RecordFighterRecover(other, 5);
        calc.RecordFighterBeDamage(hero, 3, 7);
        calc.RecordFighterBeDamage(hero, 3, 8);
        calc.RecordFighterBeDamage(hero, 4, 1);
        // Recovery adds up per a396 for player fighters only (10 + 5). Damage taken adds up per
        // key, so 7 + 8 = 15 under key 3.
        Assert.Equal(15u, calc.dicFighterRecover[hero.a396]);
        Assert.False(calc.dicFighterRecover.ContainsKey(other.a396));
        Assert.Equal(15u, calc.dicFighterBeDamage[hero.a396][3]);
        Assert.Equal(1u, calc.dicFighterBeDamage[hero.a396][4]);
    }

    [Fact]
    public void ColliderSwitchesAreSeparate()
    {
        calc.ShowSkillCollider = true;
        calc.bShowCharCollider = false;
        Assert.True(calc.ShowSkillCollider);
        Assert.False(calc.bShowCharCollider);
        // Setting one collider switch leaves the other alone; the output call must only not throw.
        calc.OutputLocalFightResult(0);
    }
}
