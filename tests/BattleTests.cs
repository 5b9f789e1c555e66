/*
 * Runs whole clash fights on the CrashManager singleton. Each test reloads BattleScene, restarts
 * the fight with a seed and the nav mesh from Data/ClashMesh.json, then plays cards, queues
 * attacks and steps ticks with Update before checking fighters, towers and scene objects. Each
 * Update runs one tick, so a play fixed for tick n appears only after the Update that reaches n.
 * The scene list, Input.mousePosition and the singleton are shared static state, which is why the
 * assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using Game.NavMesh;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BattleTests
{
    /// <summary>The scene's named objects, found before the fight hides them.</summary>
    Dictionary<string, GameObject> scene = new Dictionary<string, GameObject>();

    /// <summary>
    /// Calling this again mid-test throws the old fight away, and the carry-over tests rely on
    /// that; equal seeds give equal runs, as AoeNumPicksTheLowestHpOrBySeed checks.
    /// </summary>
    CrashManager NewFight(uint seed = 7)
    {
        BattleScene.Load();
        foreach (string name in new[] { "mousemask", "AoeArea", "red_00", "red_01", "red_10", "red_11" })
        {
            // The stub's GameObject.Find skips inactive objects, so these lookups must happen
            // before StartFight; later asserts read the cached objects to see whether the fight
            // shows or hides them.
            scene[name] = GameObject.Find(name);
        }
        CrashManager crash = CrashManager.Instance;
        // Logging stays off, so only BattleLogGoesToClashLog, which switches it on around one
        // play, writes clash.log.
        crash.bEnableFileLog = false;
        crash.Start(2, 3, seed, 0, true);
        crash.LoadMesh(Path.Combine(AppContext.BaseDirectory, "Data", "ClashMesh.json"));
        crash.OnSceneLoaded();
        crash.StartFight();
        return crash;
    }

    /// <summary>Plays a card for the next tick and runs that tick; returns the units it spawned.</summary>
    static List<ClashFighter> Play(CrashManager crash, uint card, float x, float z, bool mirrored, uint startTick = 100000)
    {
        // Counting first lets Skip(before) keep only the fighters added by this tick, and the card
        // filter drops any other unit spawned in it, such as a summon.
        int before = crash.lFighter.Count;
        // The play is fixed for the tick after the current one, which is the tick the next Update
        // runs. The default start tick of 100000 lies far past any tick these tests reach, so such
        // units stay where they were put.
        crash.OnUseCard(card, 1, x, z, mirrored, crash.GetTimeTick() + 1, startTick);
        crash.Update();
        return crash.lFighter.Skip(before).Where(f => f.csvID == card).ToList();
    }

    static void Run(CrashManager crash, int ticks)
    {
        for (int i = 0; i < ticks; i++)
        {
            crash.Update();
        }
    }

    static void Hit(CrashManager crash, ClashFighter target, float atk, float stun = 0, float buffTime = 0, float buffSpeedPer = 0)
    {
        // The attack comes from the target's opposite side and lands on the next Update. Stun,
        // buff time and buff speed pass straight through, and the other arguments are fixed.
        crash.AddDelayAttack(1, !target.Mirrored, target, atk, 0, 0, 0, false, 0, 0, 0, 1, 0, stun, buffTime, 0, 0, 0, buffSpeedPer, 0);
    }

    [Fact]
    public void SetUpMakesSixTowersWithTableStatsAtTheirLevels()
    {
        CrashManager crash = NewFight();
        Assert.Equal(6, crash.lTower.Count);
        ClashFighter own = crash.lTower.Single(t => t.bMainTower && !t.Mirrored);
        Assert.Same(crash.mainTower, own);
        // The own main tower expects 2400 + 120 = 2520 Hp, and the far mirrored tower expects 1400
        // + 80 × 2 = 1560.
        Assert.Equal(2400u + 120, own.Hp);
        Assert.Equal("tower_main", own.ModelName);
        Assert.True(own.bModelLoaded);
        Assert.Equal(eClashFighterType.eFighter_Tower, own.FightType);
        Assert.Equal(1400u + 80 * 2, crash.lTower.Single(t => t.Mirrored && t.pos.z > 9).Hp);
        // Mirrored towers stand in the other frame, so the enemy main tower's world x reads 4.
        Assert.Equal(4f, crash.lTower.Single(t => t.bMainTower && t.Mirrored).transformPos.x);
        // Update returns true while the fight goes on and false once a main tower has fallen.
        Assert.True(crash.Update());
    }

    [Fact]
    public void MousePlaySpawnsTheCardsUnitsThatWaitForTheirStartTick()
    {
        CrashManager crash = NewFight();
        // The stub camera maps screen x and y onto world x and z, and the play snaps to a cell
        // centre: floor(20.3) + 0.5 = 20.5 and floor(2.7) + 0.5 = 2.5. Replaying the card straight
        // away is refused.
        Input.mousePosition = new Vector3(20.3f, 2.7f, 0);
        Assert.True(crash.OnClashUse(11, true));
        Assert.False(crash.OnClashUse(11, true));
        Run(crash, 2);
        List<ClashFighter> units = crash.lFighter.Where(f => f.csvID == 11).ToList();
        Assert.Equal(2, units.Count);
        Assert.Equal(20.5f, units[0].pos.x);
        Assert.Equal(2.5f, units[0].pos.z);
        Assert.False(units[0].Mirrored);
        // Before their start tick the units hold position, with animation speed 0 and the
        // Self-Illumin shader. Ten ticks later they walk toward lower x, animating at 1.2 / 1.5
        // and drawn with a TSM2 shader.
        Run(crash, 25);
        Assert.Equal(20.5f, units[0].pos.x);
        Assert.Equal(0f, units[0].Animation.speed);
        Assert.Equal("Self-Illumin/Specular", units[0].Object.GetComponent<SkinnedMeshRenderer>().material.shader.name);
        Run(crash, 10);
        Assert.True(units[0].pos.x < 20.5f);
        Assert.Equal(1.2f / 1.5f, units[0].Animation.speed);
        Assert.StartsWith("TSM2/", units[0].Object.GetComponent<SkinnedMeshRenderer>().material.shader.name);

        // This point snaps into the river cell that the mesh check rejects. The checked play fails
        // there, while the call with false succeeds.
        Input.mousePosition = new Vector3(16.2f, 9.3f, 0);
        Assert.False(crash.OnClashUse(11, true));
        Assert.True(crash.OnClashUse(11, false));
    }

    [Fact]
    public void OpponentsPlayIsReleasedOnItsTickInTheMirroredFrame()
    {
        CrashManager crash = NewFight();
        // The card is fixed for tick 3 with start tick 33. Updates run ticks 1, 2 and 3, so the
        // three units appear only after the third, and x 20.5 in the mirrored frame reads 11.5 as
        // transformPos.
        crash.OnUseCard(13, 1, 20.5f, 14.5f, true, 3, 33);
        Run(crash, 2);
        Assert.Empty(crash.lFighter);
        crash.Update();
        Assert.Equal(3, crash.lFighter.Count);
        Assert.All(crash.lFighter, f => Assert.Equal(11.5f, f.transformPos.x));
        Assert.Equal(33u, crash.lFighter[0].uStartTimeTick);
    }

    [Fact]
    public void FightRunsUntilAMainTowerFallsAndEnds()
    {
        CrashManager crash = NewFight();
        // Ticks where tick % 40 == 20 (20, 300, 340, 620) send card 14 down the lane at z 14.5;
        // the rest (0, 40, 320, 600) use the lane at z 2.5.
        uint[] ticks = { 0, 20, 40, 300, 320, 340, 600, 620 };
        bool running = true;
        // The 3000-tick cap ends the loop if no main tower falls, and the next assert then fails.
        while (running && crash.GetTimeTick() < 3000)
        {
            if (ticks.Contains(crash.GetTimeTick()))
            {
                Input.mousePosition = new Vector3(20.5f, crash.GetTimeTick() % 40 == 20 ? 14.5f : 2.5f, 0);
                Assert.True(crash.OnClashUse(14, true));
            }
            running = crash.Update();
        }
        Assert.False(running);
        ClashFighter enemyMain = crash.lTower.Single(t => t.bMainTower && t.Mirrored);
        Assert.Equal(0u, enemyMain.Hp);
        Assert.True(crash.mainTower.Hp > 0);
        // The enemy main tower's fall leaves every mirrored tower dead, and later Updates keep
        // returning false.
        Assert.All(crash.lTower.Where(t => t.Mirrored), t => Assert.True(t.bDead));
        Assert.False(crash.Update());

        // End hides the mirrored towers, keeps the own ones shown, and stops the fight.
        crash.End(0);
        Assert.All(crash.lTower, t => Assert.Equal(!t.Mirrored, t.Object.activeSelf));
        Assert.False(crash.IsFighting());
    }

    [Fact]
    public void PlacementHelpersFollowTheMouseAndTheMesh()
    {
        CrashManager crash = NewFight();
        // OnCheckPoly takes a screen point, which the stub camera maps straight onto world x and
        // z.
        Assert.True(crash.OnCheckPoly(new Vector3(20.2f, 2.2f, 0)));
        Assert.False(crash.OnCheckPoly(new Vector3(16.2f, 9.3f, 0)));

        // The mask snaps like a play: floor(20.2) + 0.5 = 20.5 and floor(3.9) + 0.5 = 3.5.
        Input.mousePosition = new Vector3(20.2f, 3.9f, 0);
        crash.ShowMouseMask(true);
        Assert.True(scene["mousemask"].activeSelf);
        Assert.Equal(20.5f, scene["mousemask"].transform.position.x);
        Assert.Equal(3.5f, scene["mousemask"].transform.position.z);
        crash.ShowMouseMask(false);
        Assert.False(scene["mousemask"].activeSelf);

        // The area's x scale is twice the radius: 1.5 × 2 = 3.
        crash.ShowAoeArea(true, 1.5f);
        Assert.True(scene["AoeArea"].activeSelf);
        Assert.Equal(3f, scene["AoeArea"].transform.localScale.x);

        // With every enemy tower standing, the red_11 zone shows.
        crash.SetMaskVisible(true);
        Assert.True(scene["red_11"].activeSelf);
    }

    [Fact]
    public void BattleLogGoesToClashLog()
    {
        // Deleting the file first means the read sees only this test's lines; the play of card 10
        // writes an Init entry.
        string path = PathResolver.GetWritePath("clash.log");
        File.Delete(path);
        CrashManager crash = NewFight();
        crash.bEnableFileLog = true;
        Play(crash, 10, 20.5f, 2.5f, false);
        crash.bEnableFileLog = false;
        Assert.Contains(" Init 10", File.ReadAllText(path));
    }

    [Fact]
    public void CardListPlaysAndAttacksEndWithTheFight()
    {
        CrashManager crash = NewFight();
        SClashCardData card = new SClashCardData { cardId = 12, count5 = 1 };
        crash.OnNotifyClashCard(new List<SClashCardData> { card });
        Assert.Equal(12u, crash.lClashCard.Single().cardId);
        crash.OnUseCard(10, 1, 20.5f, 2.5f, false, 20, 20);
        crash.AddDelayAttack(1, true, 28, 9, 100, 0, 1, 0, false, 0, 0, 0, 1, 0, 0, new List<uint>(), 0, 0, 0, 0, 0, 0);
        // A card list, a play and an attack were all pending for tick 20 when NewFight starts
        // over. The new fight has an empty card list, spawns no unit in 30 ticks and leaves the
        // main tower at full Hp, so none of them carried over.
        crash = NewFight();
        Assert.Empty(crash.lClashCard);
        Run(crash, 30);
        Assert.Empty(crash.lFighter);
        Assert.Equal(crash.mainTower.BaseHp, crash.mainTower.Hp);
    }

    [Fact]
    public void ANewFightsSummonsAreNotTheLastFightsFadedUnits()
    {
        CrashManager crash = NewFight();
        // These gunners start at tick 0, are killed at once, and after 400 ticks have all finished
        // fading (bDeadOver).
        List<ClashFighter> gunners = Play(crash, 11, 20.5f, 9, false, 0);
        gunners.ForEach(g => Hit(crash, g, 5000));
        Run(crash, 400);
        Assert.All(gunners, g => Assert.True(g.bDeadOver));
        crash = NewFight();
        Hit(crash, Play(crash, 17, 20.5f, 9, false)[0], 5000);
        Run(crash, 2);
        List<ClashFighter> summoned = crash.lFighter.Where(f => f.csvID == 16).ToList();
        // Ids start again with each fight, so one summon from the killed brute shares its id with
        // a faded gunner. Every summon must still walk off x 20.5 within 40 ticks.
        Assert.Contains(summoned, f => f.Id == gunners[1].Id);
        Run(crash, 40);
        Assert.All(summoned, f => Assert.True(f.pos.x < 20.4f, f.Id + " stays at x " + f.pos.x));
    }

    [Fact]
    public void PathCrossesTheRiverByABridgeAndEndsAtTheEnd()
    {
        CrashManager crash = NewFight();
        // There are two routes across the river at x 15.5, one from each side.
        foreach (Vector3[] ends in new[] { new[] { new Vector3(7, 0, 9), new Vector3(25, 0, 10) }, new[] { new Vector3(18.5f, 0, 9.5f), new Vector3(13.5f, 0, 9.5f) } })
        {
            List<Vector3> path = crash.FindPath(new navVec3(ends[0].x, 0, ends[0].z), new navVec3(ends[1].x, 0, ends[1].z));
            Vector3 last = path[path.Count - 1];
            Assert.Equal(ends[1].x, last.x);
            Assert.Equal(ends[1].z, last.z);
            Vector3 prev = ends[0];
            int crossings = 0;
            foreach (Vector3 p in path)
            {
                // The product is negative only for a point behind the start along the route's x
                // direction. For example, with start 18.5 and end 13.5, a point at x 19 gives 0.5
                // × -5 < 0.
                Assert.True((p.x - ends[0].x) * (ends[1].x - ends[0].x) >= 0, "behind the start at x " + p.x);
                // This gives the segment's z where x = 15.5. For example, (14, 2) to (17, 3) gives
                // 2 + 1 × 1.5 / 3 = 2.5. It is only used when the segment crosses, and then the
                // two x values differ.
                float zAtRiver = prev.z + (p.z - prev.z) * (15.5f - prev.x) / (p.x - prev.x);
                if ((prev.x < 15.5f) != (p.x < 15.5f))
                {
                    crossings++;
                    // A crossing must lie on a bridge, with z in (1, 4) or (13, 16), and each
                    // route crosses exactly once.
                    Assert.True(zAtRiver > 1 && zAtRiver < 4 || zAtRiver > 13 && zAtRiver < 16, "crosses at z " + zAtRiver);
                }
                prev = p;
            }
            Assert.Equal(1, crossings);
        }
        // An end off the mesh at x 40 gives an empty path. CheckPoly accepts points in the lanes
        // and rejects the river at (16.5, 9.5).
        Assert.Empty(crash.FindPath(new navVec3(7, 0, 9), new navVec3(40, 0, 9)));
        Assert.True(crash.CheckPoly(new navVec3(20.5, 0, 9.5)));
        Assert.True(crash.CheckPoly(new navVec3(16.5, 0, 2.5)));
        Assert.False(crash.CheckPoly(new navVec3(16.5, 0, 9.5)));
    }

    [Fact]
    public void TargetChoiceSkipsAirForShotAndFightersForTowerAttackers()
    {
        CrashManager crash = NewFight();
        ClashFighter gunner = Play(crash, 11, 14.5f, 9, false)[0];
        ClashFighter rider = Play(crash, 14, 14.5f, 9.5f, false)[0];
        ClashFighter knight = Play(crash, 10, 14.5f, 10.5f, false)[0];
        ClashFighter bat = Play(crash, 13, 18.5f, 9, true)[0];
        ClashFighter enemy = Play(crash, 10, 19.5f, 9, true)[0];
        // The gunner passes over the bat for the enemy knight, while the knight takes the bat. The
        // rider finds no fighter and targets only an enemy tower.
        Assert.Same(enemy, crash.FindEnemyFighter(gunner));
        Assert.Same(bat, crash.FindEnemyFighter(knight));
        Assert.Null(crash.FindEnemyFighter(rider));
        Assert.True(crash.FindEnemyTower(rider).Mirrored);
    }

    [Fact]
    public void HitsTakeTheShieldFirstThenHpWithStunAndBuff()
    {
        CrashManager crash = NewFight();
        // Start tick 2 lets the knight walk, so the stun and the slow show in its movement.
        ClashFighter knight = Play(crash, 10, 20.5f, 9.5f, true, 2)[0];
        Hit(crash, knight, 200);
        crash.Update();
        // The 200 exceeded the shield, which ends at -50, and the overflow came off Hp.
        Assert.Equal(660u, knight.Hp);
        Assert.Equal(-50f, knight.fDamageShield);

        // The shield is spent, so all 100 comes off Hp: 660 → 560.
        Hit(crash, knight, 100, 1, 2, -0.5f);
        crash.Update();
        Assert.Equal(560u, knight.Hp);
        Assert.Equal(0f, knight.Animation.speed);
        float x = knight.pos.x;
        // The stunned knight stands still for 25 ticks and walks again by tick 35. Under the buff
        // its speed is 1.2 × (1 - 0.5) = 0.6, and it is back to 1.2 after 40 more ticks.
        Run(crash, 25);
        Assert.Equal(x, knight.pos.x);
        Run(crash, 10);
        Assert.True(knight.pos.x < x);
        Assert.Equal(0.6f, knight.speed, 3);
        Run(crash, 40);
        Assert.Equal(1.2f, knight.speed, 3);
    }

    [Fact]
    public void AoeNumPicksTheLowestHpOrBySeed()
    {
        CrashManager crash = NewFight();
        List<ClashFighter> bats = Play(crash, 13, 20.5f, 9.5f, true);
        Hit(crash, bats[1], 30);
        crash.Update();
        // Untouched bats read 70, so the hit of 30 takes bats[1] to 40. The area attack of 10 with
        // the lowest-Hp flag lands only on that bat, leaving 30.
        crash.AddDelayAttack(1, false, 11.5f, 9.5f, 10, 0, 2, 1, true, 0, 0, 0, 1, 0, 0, new List<uint>(), 0, 0, 0, 0, 0, 0);
        crash.Update();
        Assert.Equal(new uint[] { 70, 30, 70 }, bats.Select(b => b.Hp));

        // Rebuilds the fight with the seed and returns the index of the bat that the unflagged
        // attack took to 60 (70 - 10), or -1 if none. It reassigns the outer crash and bats.
        Func<uint, int> pick = seed =>
        {
            crash = NewFight(seed);
            bats = Play(crash, 13, 20.5f, 9.5f, true);
            crash.AddDelayAttack(1, false, 11.5f, 9.5f, 10, 0, 2, 1, false, 0, 0, 0, 1, 0, 0, new List<uint>(), 0, 0, 0, 0, 0, 0);
            crash.Update();
            return bats.FindIndex(b => b.Hp == 60);
        };
        // Two runs of seeds 1 to 8 must give the same picks, and the seeds must not all pick the
        // same bat.
        List<int> picks = Enumerable.Range(1, 8).Select(seed => pick((uint)seed)).ToList();
        Assert.Equal(picks, Enumerable.Range(1, 8).Select(seed => pick((uint)seed)));
        Assert.True(picks.Distinct().Count() > 1);
    }

    [Fact]
    public void RepeatsComeStepTimeApartAndSkipFightersAlreadyHit()
    {
        CrashManager crash = NewFight();
        List<ClashFighter> bats = Play(crash, 13, 20.5f, 9.5f, true);
        ClashFighter bomber = Play(crash, 12, 20.5f, 3.5f, true)[0];
        // Both attacks land 3 times, 0.5 apart. The bomber starts at 300 and loses 10 each time.
        crash.AddDelayAttack(1, false, bomber, 10, 0, 0, 0, false, 0, 0, 0, 3, 0.5f, 0, 0, 0, 0, 0, 0, 0);
        crash.AddDelayAttack(1, false, 11.5f, 9.5f, 10, 0, 2, 1, true, 0, 0, 0, 3, 0.5f, 0, new List<uint>(), 0, 0, 0, 0, 0, 0);
        crash.Update();
        // The bomber reads 290 after the first tick, still 290 ten ticks on, and 270 by tick 41,
        // so the repeats came step time apart.
        Assert.Equal(290u, bomber.Hp);
        Run(crash, 10);
        Assert.Equal(290u, bomber.Hp);
        Run(crash, 30);
        Assert.Equal(270u, bomber.Hp);
        // Each repeat skips bats already hit, so the three landings hit three different bats once:
        // 70 - 10 = 60 each.
        Assert.All(bats, b => Assert.Equal(60u, b.Hp));

        // A repeat under one tick comes back in the same tick, and a later attack still lands.
        crash.AddDelayAttack(1, false, bomber, 10, 0, 0, 0, false, 0, 0, 0, 2, 0.01f, 0, 0, 0, 0, 0, 0, 0);
        crash.AddDelayAttack(1, false, bomber, 5, 0, 0, 0, false, 0, 0, 0.1f, 1, 0, 0, 0, 0, 0, 0, 0, 0);
        Run(crash, 5);
        // Two hits of 10 in one tick, then the later 5: 270 - 20 - 5 = 245.
        Assert.Equal(245u, bomber.Hp);
    }

    [Fact]
    public void MovingBoxStepsOncePerTickAndKeepsLaterAttacks()
    {
        CrashManager crash = NewFight();
        ClashFighter skeleton = Play(crash, 16, 22, 9, true)[0];
        ClashFighter bomber = Play(crash, 12, 22, 3, true)[0];
        crash.AddDelayAttack(1, false, bomber, 5, 0, 0, 0, false, 0, 0, 0.1f, 1, 0, 0, 0, 0, 0, 0, 0, 0);
        crash.AddMoveAttack(1, false, 14, 9, 7, 0, 1, 2, 6, 10, 0, new List<uint>(), 0, 0, 0, 0, 0, 0);
        // After 5 ticks the box has not reached the skeleton (60), but the delayed 5 has landed on
        // the bomber (295). By tick 25 the box hits for 7 (53), and 40 more ticks add no further
        // hit.
        Run(crash, 5);
        Assert.Equal(60u, skeleton.Hp);
        Assert.Equal(295u, bomber.Hp);
        Run(crash, 20);
        Assert.Equal(53u, skeleton.Hp);
        Run(crash, 40);
        Assert.Equal(53u, skeleton.Hp);
    }

    [Fact]
    public void DeathsSummonCastAndBlastAndBuildingsSummonAndDecay()
    {
        CrashManager crash = NewFight();
        // The hut starts at tick 0. There is no skeleton by tick 151 and there are two by tick
        // 153, each waiting until 30 ticks after the tick before the current one.
        ClashFighter hut = Play(crash, 15, 20.5f, 9.5f, false, 0)[0];
        Run(crash, 150);
        Assert.DoesNotContain(crash.lFighter, f => f.csvID == 16);
        Run(crash, 2);
        List<ClashFighter> summoned = crash.lFighter.Where(f => f.csvID == 16).ToList();
        Assert.Equal(2, summoned.Count);
        Assert.All(summoned, f => Assert.Equal(crash.GetTimeTick() - 1 + 30, f.uStartTimeTick));
        Assert.All(summoned, f => Assert.Equal(0f, f.Animation.speed));
        Assert.All(summoned, f => Assert.Equal("Self-Illumin/Specular", f.Object.GetComponent<SkinnedMeshRenderer>().material.shader.name));
        // The hut's Hp has dropped into the range 640 to 660 by now.
        Assert.InRange(hut.Hp, 640u, 660u);

        ClashFighter brute = Play(crash, 17, 12, 9, false)[0];
        ClashFighter bomber = Play(crash, 12, 12, 12, false)[0];
        List<ClashFighter> enemies = Play(crash, 16, 19.5f, 12, true);
        Hit(crash, brute, 5000);
        Hit(crash, bomber, 5000);
        // After the two deaths, the four own card-16 units include the hut's two. One card-18 unit
        // appears at the bomber's x 12, and the enemy skeletons die.
        Run(crash, 3);
        Assert.Equal(4, crash.lFighter.Count(f => f.csvID == 16 && !f.Mirrored));
        Assert.Single(crash.lFighter, f => f.csvID == 18 && f.pos.x == 12);
        Assert.All(enemies, e => Assert.True(e.bDead));
    }

    [Fact]
    public void PlacementMaskFollowsTheEnemySideTowers()
    {
        CrashManager crash = NewFight();
        crash.SetMaskVisible(true);
        // Destroying the far mirrored tower hides red_11 and shows red_01, and the fight runs on.
        Hit(crash, crash.lTower.Single(t => t.Mirrored && t.pos.z > 9), 100000);
        crash.Update();
        Assert.False(scene["red_11"].activeSelf);
        Assert.True(scene["red_01"].activeSelf);
        Assert.True(crash.Update());
    }
}
