/*
 * Checks the battle rules with xUnit facts: how segments are chosen, cooled down, retired and
 * rotated, how phases end and checkpoints restart, how content is placed and returned, how a boss
 * takes damage and loses rings, and how player health moves. BattleAssets builds battles from
 * small in-memory assets, filling named members through chained With calls. It then feeds the
 * BattleService one bar at a time through Bar, which asks GetNextBar and then reports the bar as
 * spawned. Outcomes are read back as strings of pattern names, lane offsets or events caught by
 * Scene.Record, and Program.Wait lets scene time pass where timing matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Example;
using _Project.Code.Gameplay;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Battle.Conditions;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Player;
using _Project.Code.Gameplay.Spawning;
using _Project.Code.Gameplay.Tube;
using UnityEngine;
using Xunit;
using static _Project.Code.Tests.BattleAssets;

namespace _Project.Code.Tests
{
    /// <summary>
    /// Each Evaluate runs the lambda on the current BattleContext, so a condition over a captured
    /// local, such as done below, follows that local's latest value.
    /// </summary>
    internal sealed class BattleWhen : ISpawnCondition
    {
        private readonly Func<BattleContext, bool> _test;
        public BattleWhen(Func<BattleContext, bool> test) => _test = test;
        public bool Evaluate(BattleContext context) => _test(context);
    }

    /// <summary>Small battle assets; a fresh scene's BattleService fed bar by bar as the tube would.</summary>
    internal static class BattleAssets
    {
        public static BattleService Start(params BattleStep[] steps)
        {
            Scene.Start();
            // The service comes from ServiceLocator after Scene.Start, and its _tipsConfig is
            // cleared before the battle starts; the battle's steps are exactly those passed, in
            // the order given.
            var service = ((BattleService)ServiceLocator.Get<IBattleService>()).With("_tipsConfig", null);
            service.StartBattle(ScriptableObject.CreateInstance<Battle>().With("_steps", steps.ToList()));
            return service;
        }

        /// <summary>A pattern of 8 sides, one string of cells per bar ("c" a coin, "." empty).</summary>
        public static SegmentConfig Pattern(string name, params string[] bars)
        {
            // The legend defines only the coin entry "c", and those coins are what the rotation
            // fact lines up from one pattern to the next.
            var legend = ScriptableObject.CreateInstance<SpawnLegend>()
                .With("CoinEntry", new SpawnLegend.LegendEntry().With("Id", "c"));
            // Duration is the number of bar strings, so Pattern("A", "", "") lasts two bars that
            // are both empty.
            var pattern = ScriptableObject.CreateInstance<SegmentConfig>().With("Duration", (BarCount)bars.Length).With("Legend", legend);
            pattern.name = name;
            // All 8 sides of every bar are set. A '.' or a side past the end of the string gives
            // null, and any other character gives its one-letter id, so ".....c" puts a coin on
            // side 5 only.
            for (var bar = 0; bar < bars.Length; bar++)
                for (var side = 0; side < 8; side++)
                    pattern.SetCell(side, bar, side < bars[bar].Length && bars[bar][side] != '.' ? bars[bar][side].ToString() : null);
            return pattern;
        }

        /// <summary>
        /// With the defaults, a segment may play again at once and AlwaysCondition takes the place
        /// of a null condition.
        /// </summary>
        public static BattleSegment Segment(SegmentConfig pattern, float weight = 1f, int maxPlays = -1, int cooldown = 0, ISpawnCondition condition = null)
            => new BattleSegment().With("Pattern", pattern).With("Weight", weight).With("MaxPlays", maxPlays)
                .With("CooldownBars", cooldown).With("Condition", condition ?? new AlwaysCondition());

        public static BattlePhase Phase(params BattleSegment[] segments)
            => ScriptableObject.CreateInstance<BattlePhase>().With("Segments", segments.ToList());

        /// <summary>The next bar, marked spawned; null when none.</summary>
        public static PatternBarInfo? Bar(this BattleService service)
        {
            // Every bar taken is reported at once with NotifyBarSpawned, so each call to Bar moves
            // the service on by exactly one bar.
            var bar = service.GetNextBar();
            if (bar != null) service.NotifyBarSpawned();
            return bar;
        }

        /// <summary>
        /// This gives one character per bar as long as pattern names are one letter, with '-' for a
        /// bar where GetNextBar gives null.
        /// </summary>
        public static string Bars(this BattleService service, int count)
            => string.Concat(Enumerable.Range(0, count).Select(_ => service.Bar()?.Pattern.name ?? "-"));
    }

    public class BattleSegmentRuleTests
    {
        [Fact]
        public void ChoiceIsWeightedAmongSegmentsWithAPatternAndAPassingCondition()
        {
            // Weights 9 and 1 give H an expected 180 of 200 bars, and the range 160 to 195 leaves
            // room for the random draw. X has weight 10, but its condition always fails, and the
            // segment without a pattern is never chosen, so every bar is H or L and none is empty.
            var service = Start(Phase(
                Segment(Pattern("H", ""), weight: 9f),
                Segment(Pattern("L", "")),
                Segment(Pattern("X", ""), weight: 10f, condition: new BattleWhen(_ => false)),
                Segment(null, weight: 10f)));

            var bars = service.Bars(200);
            Assert.InRange(bars.Count(c => c == 'H'), 160, 195);
            Assert.Equal(200, bars.Count(c => c == 'H' || c == 'L'));
        }

        [Fact]
        public void CooldownCountsFinishedPatternBarsAndEmptyBarsAndMaxPlaysRetiresTheSegment()
        {
            // A lasts two bars and far outweighs b. Trace: A plays bars 0 and 1 and b fills bar 2;
            // those three bars meet A's cooldown of 3, so A plays again at bars 3 and 4. That
            // second play reaches maxPlays 2, and only b is left.
            var service = Start(Phase(
                Segment(Pattern("A", "", ""), weight: 10f, maxPlays: 2, cooldown: 3),
                Segment(Pattern("b", ""), weight: 0.1f)));

            Assert.Equal("AAbAAbbb", service.Bars(8));

            // With no other segment the cooldown bars stay empty: A's own bar and the two '-' bars
            // make three, so A returns every third bar.
            var waiting = Start(Phase(Segment(Pattern("A", ""), cooldown: 3)));
            Assert.Equal("A--A--A", waiting.Bars(7));
        }

        [Fact]
        public void EachPatternIsRotatedSoItsCoinEntryMeetsTheLastCoinExit()
        {
            var first = Pattern("1", "..c").With("AllowRotation", false);
            // Each segment may play once and only when the given number of patterns has spawned in
            // the phase, which forces the order 1, 2, 3.
            BattleSegment After(int patterns, SegmentConfig pattern)
                => Segment(pattern, maxPlays: 1, condition: new BattleWhen(c => c.PatternsSpawnedInPhase == patterns));
            var service = Start(Phase(
                After(0, first), After(1, Pattern("2", ".....c", "......c")), After(2, Pattern("3", "c"))));

            // The lane is side plus offset, modulo 8. Pattern 1 may not rotate, so its coin on
            // side 2 exits on lane 2. Pattern 2's entry on side 5 needs offset 5 (5 + 5 = 10, lane
            // 2), which both its bars keep, and its exit on side 6 lands on lane 3. Pattern 3's
            // coin on side 0 then needs offset 3.
            var offsets = Enumerable.Range(0, 4).Select(_ => service.Bar().Value.LaneOffset);
            Assert.Equal(new[] { 0, 5, 5, 3 }, offsets);
        }

        [Fact]
        public void EndConditionCutsThePhaseMidPatternAndASpentLastPhaseEndsTheBattle()
        {
            var done = false;
            // Pattern A lasts two bars, so after five bars the third A is half played when done is
            // set, yet the next bar is already B. B may play once; with the last phase spent, the
            // following bar is empty, the battle is inactive and OnBattleEnded has fired exactly
            // once.
            var service = Start(
                Phase(Segment(Pattern("A", "", ""))).With("EndCondition", new BattleWhen(_ => done)),
                Phase(Segment(Pattern("B", "", ""), maxPlays: 1)));
            var ended = 0;
            service.OnBattleEnded += () => ended++;

            Assert.Equal("AAAAA", service.Bars(5));
            done = true;
            Assert.Equal("BB-", service.Bars(3));
            Assert.False(service.IsActive);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void RetryRestartsFromTheLastCheckpointsFirstPhaseWithFreshPlayCounts()
        {
            var intermission = ScriptableObject.CreateInstance<Intermission>().With("IsCheckpoint", true);
            var a = Phase(Segment(Pattern("A", ""), maxPlays: 1));
            var b = Phase(Segment(Pattern("B", ""), maxPlays: 1));
            var c = Phase(Segment(Pattern("C", "")));
            var service = Start(a, intermission, b, c);

            Assert.Equal("A", service.Bars(1));
            // Retrying before the checkpoint is reached goes back to a, and A plays again although
            // it had used its one play.
            service.RetryFromCheckpoint();
            // Once a is spent the battle stops on the intermission, which gives no bar until
            // AdvanceStep is called.
            Assert.Equal("A-", service.Bars(2));
            Assert.Same(intermission, service.CurrentStep);
            service.AdvanceStep();
            // b spends its one play, and the battle moves on to c without any call.
            Assert.Equal("BC", service.Bars(2));
            // Past the checkpoint, a retry restarts from b, the first phase after it, and B may
            // play again.
            service.RetryFromCheckpoint();
            Assert.Same(b, service.CurrentStep);
            Assert.Equal("BC", service.Bars(2));
        }

        [Fact]
        public void RetryAndANewBattleCountThePhasesPatternsFromZero()
        {
            var service = Start(
                Phase(Segment(Pattern("A", ""))).With("EndCondition", new BattleWhen(c => c.PatternsSpawnedInPhase >= 3)),
                Phase(Segment(Pattern("B", ""))));
            var battle = service.CurrentBattle;

            Assert.Equal("AA", service.Bars(2));
            // Two A patterns have counted toward the end condition of three. After the retry the
            // count starts again at zero, so three more A bars come before B; a kept count would
            // have allowed only one.
            service.RetryFromCheckpoint();
            Assert.Equal("AAAB", service.Bars(4));
            // A fresh start of the same battle also counts from zero.
            service.StopBattle();
            service.StartBattle(battle);
            Assert.Equal("AAAB", service.Bars(4));
        }
    }

    public class BattleContentSpawnerTests
    {
        private static GameObject Content<T>(string name) where T : Component
        {
            // Each content prefab has a BoxCollider, a "Visual" child and the component T. That
            // child is the one left on a wall after it returns to the pool.
            var root = GameObject.CreatePrefab(name);
            root.AddComponent<BoxCollider>();
            GameObject.CreatePrefab("Visual").transform.SetParent(root.transform);
            root.AddComponent<T>();
            return root;
        }

        [Fact]
        public void ContentIsRotatedIntoItsLanesWallsFilledAndEachSpawnAndReturnPublished()
        {
            Scene.Start();
            var spawned = Scene.Record<ContentSpawnedEvent>();
            var destroyed = Scene.Record<ContentDestroyedEvent>();
            var legend = ScriptableObject.CreateInstance<SpawnLegend>()
                .With("CoinEntry", new SpawnLegend.LegendEntry().With("Id", "c").With("Prefab", Content<Coin>("Coin")))
                .With("Entries", new List<SpawnLegend.LegendEntry>
                {
                    new SpawnLegend.LegendEntry().With("Id", "o").With("Prefab", Content<Obstacle>("Wall")).With("Fill", FillMode.Wall)
                });
            var pattern = ScriptableObject.CreateInstance<SegmentConfig>().With("Legend", legend);
            // The coin sits on side 1 and the wall on side 3 of bar 0. With offset 6 in the
            // PatternBarInfo they land on lanes 7 and 1 (3 + 6 = 9, modulo 8).
            pattern.SetCell(1, 0, "c");
            pattern.SetCell(3, 0, "o");
            var segment = new GameObject("Segment").AddComponent<TubeSegment>();
            var spawner = new ContentSpawner(ScriptableObject.CreateInstance<TubeConfig>());

            var content = spawner.SpawnContentForSegment(new PatternBarInfo(pattern, 0, 6), segment);
            var coin = segment.GetContentAt(7, 0);
            var wall = segment.GetContentAt(1, 0);
            // The spawn events carry the world positions of the placed content and are published
            // coin first, then wall.
            Assert.Equal(new[] { coin.transform.position, wall.transform.position }, spawned.Select(e => e.Position));
            // A Wall fill leaves the wall with three children and widens its collider to 2 · 5 ·
            // sin(π/8) ≈ 3.827, the chord across one of 8 equal sides of a circle of radius 5.
            Assert.Equal(3, wall.transform.childCount);
            Assert.Equal(2f * 5f * Mathf.Sin(Mathf.PI / 8), wall.GetComponent<BoxCollider>().size.x, 3);

            // Returning to the pool publishes one destroyed event for each of the two pieces once
            // scene time has moved. It also undoes the fill, leaving the Visual child alone and a
            // collider width of 1.
            spawner.ReturnContentToPool(content);
            Program.Wait(0.1f);
            Assert.Equal(2, destroyed.Count);
            Assert.Equal(1, wall.transform.childCount);
            Assert.Equal(1f, wall.GetComponent<BoxCollider>().size.x);
        }
    }

    public class BattleBossRuleTests
    {
        private static BossController Boss(EnemyState type = EnemyState.One, int rings = 1, BossStrategy strategy = null)
        {
            Scene.Start();
            var config = ScriptableObject.CreateInstance<BossConfig>().With("BossType", type).With("HealthRings", rings)
                .With("SegmentIndicatorSprite", new Sprite());
            // At most one strategy is added, at the default weight of a new StrategyWeight.
            if (strategy != null) config.Strategies.Add(new StrategyWeight().With("Strategy", strategy));
            var prefab = GameObject.CreatePrefab("Boss");
            prefab.AddComponent<BossController>();
            var boss = UnityEngine.Object.Instantiate(prefab).GetComponent<BossController>();
            boss.Initialize(config, 5f);
            return boss;
        }

        [Fact]
        public void WithoutAStrategyOnlyTheLegacyTypeBreaksASegmentAndOnlyOnce()
        {
            var boss = Boss(EnemyState.Zero);
            var blocked = Scene.Record<BossBlockedEvent>();
            var damaged = Scene.Record<BossDamagedEvent>();

            // The legacy type Zero is required, so a One hit is blocked and reports Zero. The
            // first Zero hit breaks lane 2 and leaves 7 of 8 segments, a second hit on that lane
            // does nothing, and lane 8 lies outside lanes 0 to 7. The result is one blocked event
            // and one damaged event.
            Assert.False(boss.TryDamage(EnemyState.One, 2));
            Assert.True(boss.TryDamage(EnemyState.Zero, 2));
            Assert.False(boss.TryDamage(EnemyState.Zero, 2));
            Assert.False(boss.TryDamage(EnemyState.Zero, 8));

            Assert.Equal(EnemyState.Zero, Assert.Single(blocked).RequiredType);
            Assert.Equal(7, Assert.Single(damaged).RemainingSegments);
        }

        [Fact]
        public void AStrategyOpensOnlyItsLaneToItsStateDuringTheHoldThenTurnsAgain()
        {
            var strategy = ScriptableObject.CreateInstance<BossStrategy>().With("TargetState", BossState.Zero)
                .With("TransitionDuration", NoteValue.Quarter).With("HoldDuration", BarCount.One).With("VulnerableLane", 3);
            // The waits place the hits after the quarter-note turn and then past the one-bar hold.
            var boss = Boss(EnemyState.Zero, strategy: strategy);
            var blocked = Scene.Record<BossBlockedEvent>();

            // Before the turn ends, a One hit on lane 3 is still blocked and is reported as
            // requiring One.
            Assert.False(boss.TryDamage(EnemyState.One, 3));
            Program.Wait(0.6f);
            // During the hold only lane 3 opens, and only to Zero: the wrong lane and the wrong
            // state are both blocked, each reported as requiring Zero.
            Assert.False(boss.TryDamage(EnemyState.Zero, 2));
            Assert.False(boss.TryDamage(EnemyState.One, 3));
            Assert.True(boss.TryDamage(EnemyState.Zero, 3));
            Assert.Equal(new[] { EnemyState.One, EnemyState.Zero, EnemyState.Zero }, blocked.Select(e => e.RequiredType));

            // Once the hold is over, the boss is turning again and takes no damage.
            Program.Wait(2f);
            Assert.True(boss.StateController.IsTransitioning);
            Assert.False(boss.StateController.CanTakeDamage);
        }

        [Fact]
        public void AfterADisableAndEnableTheRingStillLightsTheVulnerableLaneOfTheHold()
        {
            var strategy = ScriptableObject.CreateInstance<BossStrategy>().With("TargetState", BossState.Zero)
                .With("TransitionDuration", NoteValue.Quarter).With("HoldDuration", BarCount.One).With("VulnerableLane", 3);
            var boss = Boss(EnemyState.Zero, strategy: strategy);
            // Turning the object off and on before the hold must keep the ring's lighting. After
            // the turn, the segment for lane 3 differs in colour from its neighbour on lane 2.
            boss.gameObject.SetActive(false);
            boss.gameObject.SetActive(true);
            Program.Wait(0.6f);

            var ring = boss.transform.GetChild(0);
            Assert.NotEqual(ring.GetChild(2).GetComponent<SpriteRenderer>().color, ring.GetChild(3).GetComponent<SpriteRenderer>().color);
        }

        [Fact]
        public void ABrokenRingFallsTheNextShiftsInAndTheLastRingDefeatsTheBossOnce()
        {
            var boss = Boss(rings: 2);
            var broken = Scene.Record<BossRingDestroyedEvent>();
            var defeated = Scene.Record<BossDefeatedEvent>();

            // The default legacy type is One, so hitting all 8 lanes with One breaks the first of
            // two rings. One ring remains, and CurrentRingIndex moves to 1 with no defeat yet.
            for (var lane = 0; lane < 8; lane++) boss.TryDamage(EnemyState.One, lane);
            Assert.Equal(1, Assert.Single(broken).RemainingRings);
            Assert.Equal(1, boss.CurrentRingIndex);
            Assert.Empty(defeated);
            // After the wait the broken ring is inactive and the next ring has moved in to local z
            // 0.
            Program.Wait(0.6f);
            Assert.False(boss.transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal(0f, boss.transform.GetChild(1).localPosition.z, 3);

            for (var lane = 0; lane < 8; lane++) boss.TryDamage(EnemyState.One, lane);
            // Once defeated, the boss takes no more damage. The second ring's event reports 0
            // rings, and the defeat is published only once.
            Assert.False(boss.TryDamage(EnemyState.One, 0));
            Assert.Equal(0, broken[1].RemainingRings);
            Assert.Single(defeated);
            Assert.True(boss.IsDefeated);
        }
    }

    public class BattleHealthRuleTests
    {
        private static PlayerHealth Health(int starting, int max)
        {
            Scene.Start();
            var config = ScriptableObject.CreateInstance<PlayerConfig>().With("StartingHealth", starting).With("MaxHealth", max).With("InvincibilityBeats", 1f);
            var prefab = GameObject.CreatePrefab("Player");
            prefab.AddComponent<PlayerHealth>().With("_config", config);
            var health = UnityEngine.Object.Instantiate(prefab).GetComponent<PlayerHealth>();
            Program.Wait(0.1f);
            return health;
        }

        [Fact]
        public void EveryHitCostsOnePointThenInvulnerableBeatsAndTheLastHitDefeatsOnce()
        {
            // From 2 of 3, the 30-point obstacle hit costs one point, leaving 1, and the next hit
            // lands while the player is invulnerable. After 0.6 s a zero hit leaves 1, and the
            // following hit takes the last point. The hit and the heal after defeat change
            // nothing, so the damage events read 1 then 0.
            var health = Health(2, 3);
            var damaged = Scene.Record<PlayerDamagedEvent>();
            var defeated = Scene.Record<PlayerDefeatedEvent>();

            health.TakeDamage(30, DamageSource.Obstacle);
            health.TakeDamage(1);
            Assert.True(health.IsInvulnerable);
            Program.Wait(0.6f);
            health.TakeDamage(0);
            Assert.Equal(1, health.CurrentHealth);
            health.TakeDamage(1);
            Program.Wait(0.6f);
            health.TakeDamage(1);
            health.Heal(1);

            Assert.Equal(0, health.CurrentHealth);
            Assert.Equal(new[] { 1, 0 }, damaged.Select(e => e.CurrentHealth));
            Assert.Single(defeated);
        }

        [Fact]
        public void HealingStopsAtMaximumAndResetRestoresStartingHealthWithoutInvulnerability()
        {
            var health = Health(2, 3);
            var changes = Scene.Record<PlayerHealthChangedEvent>();

            // Two heals of 25 stop at the maximum of 3, and only the first publishes a change. The
            // hit then gives 2, and ResetHealth publishes 2 again and ends the invulnerability
            // that the hit began.
            health.Heal(25);
            health.Heal(25);
            Assert.Equal(3, health.CurrentHealth);
            health.TakeDamage(1);
            health.ResetHealth();

            Assert.Equal(2, health.CurrentHealth);
            Assert.False(health.IsInvulnerable);
            Assert.Equal(new[] { 3, 2, 2 }, changes.Select(e => e.CurrentHealth));
        }
    }
}
