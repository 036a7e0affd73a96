/*
 * Checks edge-case rules of the conductor, the effects service, the tube's lane math and spawn
 * pattern assets. The conductor and effects tests start a scene, reach the running services
 * through Sys, and advance time either by one engine step of a given length or by waiting over
 * many frames. Every seconds-to-beats figure below relies on the default tempo of two beats per
 * second and four beats per bar, which the arithmetic in the asserts encodes. The lane math and
 * pattern tests work on bare assets and static helpers and never step the engine.
 */
using System.Collections.Generic;
using System.Linq;
using _Project.Code.Core.Utilities;
using _Project.Code.Example;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Spawning;
using UnityEngine;
using Xunit;

namespace _Project.Code.Tests
{
    /// <summary>
    /// All timings here assume the default tempo, so 1 s is 2 beats and a bar is 2 s.
    /// </summary>
    public class SystemsConductorRules
    {
        [Fact]
        public void LongFrames_PublishEveryBeatAndOffBeatSubdivisionOnce_AndCountEachBar()
        {
            Scene.Start();
            var conductor = Sys.Conductor;
            var beats = Scene.Record<BeatEvent>();
            var eighths = Scene.Record<NoteValueEvent>();
            // Capturing the starting position lets the asserts work from any phase, since the
            // scene may already have run part of a bar.
            float start = conductor.TotalBeats, bar = conductor.CurrentBeat;
            var measure = conductor.CurrentMeasure;

            // One step of 4.3 s is 8.6 beats; measures advance by how many whole 4-beat bars fit
            // into bar + 8.6, e.g. bar 1.0 gives 9.6, so two measures and beat 1.6.
            EngineLoop.Step(4.3f);
            Assert.Equal(measure + (int)((bar + 8.6f) / 4), conductor.CurrentMeasure);
            Assert.Equal((bar + 8.6f) % 4, conductor.CurrentBeat, 3);
            // The second step brings the total to 5.2 s, the 10.4 beats asserted next.
            EngineLoop.Step(0.9f);

            var end = conductor.TotalBeats;
            Assert.Equal(10.4f, end - start, 3);
            int first = Mathf.FloorToInt(start), last = Mathf.FloorToInt(end);
            // Each whole beat crossed is published once and in order, e.g. start 0.2 and end 10.6
            // give beats 1 through 10.
            Assert.Equal(Enumerable.Range(first + 1, last - first), beats.Select(b => b.TotalBeats));
            // Subdivision indices count eighths of a beat, so a window of beats maps to the index
            // range after floor(start * 8) through floor(end * 8).
            var expected = Enumerable.Range(Mathf.FloorToInt(start * 8) + 1, Mathf.FloorToInt(end * 8) - Mathf.FloorToInt(start * 8));
            // Indices divisible by 8 land on whole beats, so the test expects those left out of
            // the Eighth events.
            Assert.Equal(expected.Where(i => i % 8 != 0), eighths.Where(n => n.NoteValue == NoteValue.Eighth).Select(n => n.SubdivisionIndex));
        }

        [Fact]
        public void QueuedConfigs_WaitForTheirBar_AllDueOnesApplyInOrder_AndANewBarLengthCountsWithinTheFrame()
        {
            Scene.Start();
            var conductor = Sys.Conductor;
            var changes = Scene.Record<ConductorConfigChangedEvent>();
            var threeFour = Sys.Asset<ConductorConfig>(("BeatsPerMeasure", 3));
            // An equal but separate asset checks that two configs due on the same bar both apply
            // rather than one replacing the other.
            var twin = Sys.Asset<ConductorConfig>(("BeatsPerMeasure", 3));
            var slow = Sys.Asset<ConductorConfig>(("BPM", 60f), ("BeatsPerMeasure", 2));
            var measure = conductor.CurrentMeasure;
            conductor.QueueConfig(threeFour, measure + 1);
            conductor.QueueConfig(twin, measure + 1);
            conductor.QueueConfig(slow, measure + 2);

            // (4 - beat - 0.2) beats at half a second per beat stops 0.2 beats short of the bar
            // line, so nothing queued may apply yet.
            EngineLoop.Step((4f - conductor.CurrentBeat - 0.2f) * 0.5f);
            Assert.Empty(changes);
            // 0.15 s is 0.3 beats, crossing the bar to beat 0.1; both configs due then must apply,
            // in the order they were queued.
            EngineLoop.Step(0.15f);
            Assert.Equal(new[] { threeFour, twin }, changes.Select(c => c.NewConfig));
            Assert.Equal(measure + 1, conductor.CurrentMeasure);

            // This single 3.2 s step is 6.4 beats at the old tempo: 0.1 + 6.4 = 6.5, minus the
            // 3-beat bar gives 3.5 in the next measure, where slow applies and its 2-beat bar
            // leaves beat 1.5 of measure + 3.
            EngineLoop.Step(3.2f);
            Assert.Same(slow, conductor.CurrentConfig);
            Assert.Equal(measure + 3, conductor.CurrentMeasure);
            Assert.Equal(1.5f, conductor.CurrentBeat, 3);
            var total = conductor.TotalBeats;
            // Slow runs at 60 BPM, so one second now adds exactly one beat.
            EngineLoop.Step(1f);
            Assert.Equal(total + 1f, conductor.TotalBeats, 3);
        }

        [Fact]
        public void Modifiers_MultiplyWithinAChannel_GlobalScalesEveryChannel_AndRemovalTakesOnlyItsOwn()
        {
            Scene.Start();
            var conductor = Sys.Conductor;
            // Priorities differ but must not change the result, since modifiers on one channel
            // multiply.
            conductor.AddModifier(TempoChannel.Spawning, new TempoModifier(0.5f, priority: 1));
            var fast = conductor.AddModifier(TempoChannel.Spawning, new TempoModifier(3f, priority: 9));
            var global = conductor.AddModifier(TempoChannel.Global, new TempoModifier(0.5f));
            EngineLoop.Step(Program.FrameTime);

            // Spawning is 0.5 × 3 within its channel times 0.5 from Global, giving 0.75; Player
            // sees only the global 0.5.
            Assert.Equal(0.75f, Sys.Ratio(TempoChannel.Spawning), 4);
            Assert.Equal(0.5f, Sys.Ratio(TempoChannel.Player), 4);

            // No frame is stepped after removal, so the new ratio must hold at once: 0.5 × 0.5 =
            // 0.25.
            conductor.RemoveModifier(fast);
            Assert.Equal(0.25f, Sys.Ratio(TempoChannel.Spawning), 4);
            // Removing the global modifier leaves Spawning with only its own 0.5.
            conductor.RemoveModifier(global);
            Assert.Equal(1f, Sys.Ratio(TempoChannel.Player), 4);
            Assert.Equal(0.5f, Sys.Ratio(TempoChannel.Spawning), 4);
        }

        [Fact]
        public void TimedModifiers_ExpireOnTheUnscaledClock_WhilePermanentOnesStay()
        {
            Scene.Start();
            var conductor = Sys.Conductor;
            // Both timed modifiers have a duration of 2; the permanent one on Spawning has none.
            conductor.AddModifier(TempoChannel.Global, new TempoModifier(0.25f, 2f));
            conductor.AddModifier(TempoChannel.Player, new TempoModifier(0.5f, 2f));
            conductor.AddModifier(TempoChannel.Spawning, new TempoModifier(0.5f));

            // Player is still scaled by 0.25 × 0.5 = 0.125 at 0.9 s.
            Program.Wait(0.9f);
            Assert.Equal(0.125f, Sys.Ratio(TempoChannel.Player), 4);
            // By 1.1 s both are gone, even though the Player channel ran at 0.125 the whole time,
            // so their time is not slowed by the modifiers themselves.
            Program.Wait(0.2f);
            Assert.Equal(1f, Sys.Ratio(TempoChannel.Player), 4);
            // Ten more seconds leave the permanent modifier in place.
            Program.Wait(10f);
            Assert.Equal(0.5f, Sys.Ratio(TempoChannel.Spawning), 4);
        }
    }

    public class SystemsEffectsRules
    {
        /// <summary>
        /// Builds a permanent effect with only a vignette override; its id is also the source that
        /// RemoveEffectsBySource matches below.
        /// </summary>
        private static GameplayEffectConfig Vignette(string id, float value) => Sys.Asset<GameplayEffectConfig>(("EffectId", id),
            ("Permanent", true), ("Visuals", new VisualOverrides { VignetteEnabled = true, VignetteIntensity = value }));

        [Fact]
        public void ExpiredEffect_DropsItsModifiersAtOnce_ThenFadesItsVolumeBackBeforeRemovingIt()
        {
            Scene.Start();
            var effects = Sys.Effects;
            // Sys.Effect halves the Player channel and enables a vignette at 0.8.
            var timed = Sys.Effect("timed", new VisualOverrides { VignetteEnabled = true, VignetteIntensity = 0.8f }, TempoChannel.Player);
            var lasting = effects.ApplyEffect(Sys.Asset<GameplayEffectConfig>(("Permanent", true),
                ("Visuals", new VisualOverrides { SaturationEnabled = true })));
            // The duration override of 2 replaces the config's own length, so the effect expires
            // in about a second.
            var id = effects.ApplyEffect(timed, durationOverride: 2f);

            // At 1.05 s the effect has expired and its tempo modifier is already gone.
            Program.Wait(1.05f);
            Assert.Equal(1f, Sys.Ratio(TempoChannel.Player), 4);
            // Its volume is still fading back, so the vignette sits strictly between 0 and 0.8 and
            // the effect is still listed.
            Program.Wait(0.1f);
            Assert.InRange(Sys.Vignette, 0.01f, 0.79f);
            Assert.True(effects.HasEffect(id));

            // Once the fade ends the effect is removed and the vignette component leaves the
            // profile, which Sys.Vignette reports as -1.
            Program.Wait(0.2f);
            Assert.False(effects.HasEffect(id));
            Assert.Equal(-1f, Sys.Vignette);

            // The permanent saturation effect survives long waits; its enabled override is
            // expected at 1.2 although no value was given.
            Program.Wait(10f);
            Assert.True(effects.HasEffect(lasting));
            Assert.True(Sys.Profile.TryGet<WorkbenchSaturation>(out var saturation));
            Assert.Equal(1.2f, saturation.saturation.value, 4);
        }

        [Fact]
        public void SharedVolumeComponent_StaysWhileAnotherEffectUsesIt_KeepsTheLaterValue_AndGoesWithTheLast()
        {
            Scene.Start();
            var effects = Sys.Effects;
            var first = effects.ApplyEffect(Vignette("dim", 0.4f));
            Program.Wait(0.2f);
            // Both effects share one vignette component, and the later value, 0.8, wins.
            var second = effects.ApplyEffect(Vignette("dark", 0.8f));
            Program.Wait(0.2f);
            Assert.Equal(0.8f, Sys.Vignette, 3);

            // Removing the later effect hands the shared component back to the earlier one's 0.4
            // instead of removing it.
            effects.RemoveEffect(second);
            Program.Wait(0.3f);
            Assert.False(effects.HasEffect(second));
            Assert.True(effects.HasEffect(first));
            Assert.Equal(0.4f, Sys.Vignette, 3);

            // Removal by source matches the EffectId "dim"; as the last user it takes the vignette
            // component away.
            effects.RemoveEffectsBySource("dim");
            Program.Wait(0.3f);
            Assert.False(effects.HasEffect(first));
            Assert.Equal(-1f, Sys.Vignette);

            // Same pair again, removed in the other order: the earlier one leaving must not
            // disturb the later value.
            first = effects.ApplyEffect(Vignette("dim", 0.4f));
            Program.Wait(0.2f);
            second = effects.ApplyEffect(Vignette("dark", 0.8f));
            Program.Wait(0.2f);
            effects.RemoveEffect(first);
            Program.Wait(0.3f);
            Assert.Equal(0.8f, Sys.Vignette, 3);
            effects.RemoveEffect(second);
            Program.Wait(0.3f);
            Assert.Equal(-1f, Sys.Vignette);
        }
    }

    public class SystemsLaneMathRules
    {
        [Fact]
        public void LanesAndAngles_RoundTripForEveryValidSideCount_AndWrapAroundTheTube()
        {
            var twoPi = Mathf.PI * 2f;
            foreach (var sides in new[] { 4, 6, 8, 10, 12, 16 })
            {
                for (var lane = 0; lane < sides; lane++)
                {
                    // Each lane's angle must map back to that lane, including one full turn below
                    // it.
                    var angle = TubeMath.LaneToAngle(lane, sides);
                    Assert.Equal(lane, TubeMath.AngleToLane(angle, sides));
                    Assert.Equal(lane, TubeMath.AngleToLane(angle - twoPi, sides));
                }

                // The last lane covers angles just under 2π, and exactly 2π wraps to lane 0.
                Assert.Equal(sides - 1, TubeMath.AngleToLane(twoPi - 1e-6f, sides));
                Assert.Equal(0, TubeMath.AngleToLane(twoPi, sides));
            }

            // In single precision, -1e-8 + 2π rounds to exactly 2π, so normalizing must still
            // return a value below 2π.
            Assert.True(TubeMath.NormalizeAngle(-1e-8f) < twoPi);
        }

        /// <summary>
        /// Rows traced: bits 7 and 0 turned by +1 on 8 sides give bits 0 and 1; by -1 give bits 7
        /// and 6; a turn of 8 is a full turn; on 4 sides bit 5 is past the sides and dropped, while
        /// bit 0 moves to bit 2.
        /// </summary>
        [Theory]
        [InlineData(0b1000_0001, 1, 8, 0b0000_0011)]
        [InlineData(0b1000_0001, -1, 8, 0b1100_0000)]
        [InlineData(0b0010_0100, 8, 8, 0b0010_0100)]
        [InlineData(0b10_0001, 2, 4, 0b0100)]
        public void RotateBitmask_TurnsEachLaneAroundTheTube_DroppingBitsPastTheSides(int mask, int offset, int sides, int rotated)
        {
            Assert.Equal(rotated, MathUtils.RotateBitmask(mask, offset, sides));
        }

        [Fact]
        public void ClampToValid_PicksTheNearestSideCount_TheSmallerOnATie()
        {
            // Ties go to the smaller count, e.g. 5 gives 4 over 6, 7 gives 6 over 8, 14 gives 12
            // over 16; values past the ends clamp to 4 and 16.
            Assert.Equal(new[] { 4, 4, 6, 8, 12, 12, 16, 16 },
                new[] { 0, 5, 7, 8, 13, 14, 15, 100 }.Select(TubeGeometry.ClampToValid));
        }
    }

    public class SystemsPatternRules
    {
        /// <summary>
        /// The prefabs are created once and shared by every test in this class.
        /// </summary>
        private static readonly GameObject CoinPrefab = Sys.Prefab<Coin>("Coin");
        private static readonly GameObject ObstaclePrefab = Sys.Prefab<Obstacle>("Obstacle");

        /// <summary>
        /// The entries hold a conflicting "c", a duplicated "x" whose last copy is a coin, an empty
        /// id, a coin-prefab "g" and an obstacle "o".
        /// </summary>
        private static SpawnLegend Legend() => Sys.Asset<SpawnLegend>(("CoinEntry", Sys.Entry("c", CoinPrefab)),
            ("Entries", new List<SpawnLegend.LegendEntry>
            {
                Sys.Entry("c", ObstaclePrefab), Sys.Entry("x", ObstaclePrefab), Sys.Entry("x", CoinPrefab),
                Sys.Entry("", ObstaclePrefab), Sys.Entry("g", CoinPrefab), Sys.Entry("o", ObstaclePrefab)
            }));

        [Fact]
        public void Legend_PrefersTheBuiltInCoin_TheLastOfDuplicateIds_AndTreatsCoinPrefabsAsCoins()
        {
            var legend = Legend();
            // "c" resolves to the CoinEntry, not the obstacle listed under the same id.
            Assert.Same(CoinPrefab, legend.GetEntry("c").Prefab);
            Assert.False(legend.IsEntryDangerous("c"));
            Assert.True(legend.IsEntryDangerous("o"));
            // Index 2 is the last "x" in the list, the one carrying the coin prefab.
            Assert.Equal(2, legend.GetEntryIndex("x"));
            Assert.True(legend.IsEntryCoin("x"));
            // "g" has no coin flag of its own; its prefab's Coin component makes it a coin.
            Assert.True(legend.IsEntryCoin("g"));
            // An empty id finds nothing although an entry with that id exists.
            Assert.Equal(-1, legend.GetEntryIndex(""));
        }

        [Fact]
        public void Grid_IgnoresOutOfRangeCells_AndFindsCoinLanesInItsFirstAndLastBars()
        {
            var pattern = Sys.Asset<SegmentConfig>(("Legend", Legend()), ("Duration", BarCount.Two));
            // Arguments are lane then row; a two-bar pattern has rows 0 and 1 here, so row 2 and
            // lane -1 are out of range and ignored.
            pattern.SetCell(1, 0, "c");
            pattern.SetCell(5, 0, "g");
            pattern.SetCell(6, 0, "o");
            pattern.SetCell(2, 1, "x");
            pattern.SetCell(0, 2, "c");
            pattern.SetCell(-1, 0, "c");

            // Four cells land: lanes 1, 5 and 6 in the first row and lane 2 in the second.
            Assert.Equal(4, pattern.GetFilledCellCount());
            Assert.Equal("x", pattern.GetCell(2, 1));
            Assert.Equal("", pattern.GetCell(0, 2));
            Assert.Equal("", pattern.GetCell(-1, 0));
            // Entry lanes keep only coins in the first bar, lanes 1 and 5; the obstacle in lane 6
            // is left out.
            Assert.Equal(0b0010_0010, pattern.GetCoinEntryLanes());
            // Exit lanes come from the last bar, where the coin-prefab "x" sits in lane 2.
            Assert.Equal(0b0000_0100, pattern.GetCoinExitLanes());
            // A bare asset whose grid holds a single "c" reports no entry lanes.
            Assert.Equal(0, Sys.Asset<SegmentConfig>().With("_grid", new[] { "c" }).GetCoinEntryLanes());
        }

        [Fact]
        public void Resizing_KeepsCellsByPosition_AndShrinkingDropsTheLaterBars()
        {
            var pattern = Sys.Asset<SegmentConfig>();
            pattern.SetCell(2, 0, "c");
            // Setting Duration alone, without ResizeGrid, is expected to let the later SetCell
            // reach the second bar.
            pattern.With("Duration", BarCount.Two);
            pattern.SetCell(4, 1, "x");
            Assert.Equal("c", pattern.GetCell(2, 0));
            Assert.Equal("x", pattern.GetCell(4, 1));

            pattern.With("Duration", BarCount.One);
            // Shrinking to one bar drops the second bar's cell and keeps the first bar's by
            // position.
            pattern.ResizeGrid();
            Assert.Equal("c", pattern.GetCell(2, 0));
            Assert.Equal("", pattern.GetCell(4, 1));
            Assert.Equal(1, pattern.GetFilledCellCount());
        }
    }
}
