/*
 * Drives the battle section through the live scene as a player would: each test starts a fresh
 * scene, skips to the battle, then presses keys, waits game time and reads events and component
 * state. The tests cover spawning, lane movement, attacks, contact damage and the boss. BattlePlay
 * holds the shared steps: every test calls Begin first, and Attack depends on EnemyAhead to find a
 * target in the player's current lane. Event lists are recorded before the action they check, and
 * the waits are in game seconds that set how far the battle has run before each assertion.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Example;
using _Project.Code.Gameplay;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Player;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.State;
using _Project.Code.Gameplay.Tube;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace _Project.Code.Tests
{
    /// <summary>
    /// Holds no state of its own; each property looks the services up again on every read, so it
    /// always sees the current tube and player.
    /// </summary>
    internal static class BattlePlay
    {
        public static IBattleService Service => ServiceLocator.Get<IBattleService>();
        public static TubeRunner Tube => ServiceLocator.Get<ITubeService>().ActiveTube;
        public static PlayerController Player => ServiceLocator.Get<IPlayerService>().Player;
        public static PlayerHealth Health => Player.GetComponent<PlayerHealth>();

        /// <summary>A fresh scene run on to the battle, its tip typed and Continue clicked.</summary>
        public static void Begin()
        {
            // Scene.Start leaves the run at its menu section, and the three advances step past the
            // menu, the visual novel and the cutscene into the battle.
            Scene.Start();
            for (var section = 0; section < 3; section++) ServiceLocator.Get<IRunService>().AdvanceSection();
            // Continue is refused while the tip is still typing, and the tip is fully typed about
            // 1.3 s in, so two seconds leaves margin. The assert fails the test if the click lands
            // on nothing.
            Program.Wait(2f);
            Assert.True(Program.Click("Continue"));
        }

        /// <summary>The unreflected enemy in the player's lane 3..9 units ahead, if any.</summary>
        public static EnemyContent EnemyAhead()
        {
            // Checks each active segment's content at the player's lane and index 0, in the order
            // GetActiveSegments gives, and returns the first match.
            foreach (var segment in Tube.GetActiveSegments())
            {
                var content = segment.GetContentAt(Player.CurrentLaneIndex, 0);
                if (content == null || !content.activeInHierarchy) continue;
                var enemy = content.GetComponent<EnemyContent>();
                // Ahead is the content's z minus the player's z, and only 3 < ahead < 9 qualifies.
                // With the player at z 5, an enemy at 12 (ahead 7) is returned, while one at 7
                // (ahead 2) is too close.
                var ahead = content.transform.position.z - Player.PlayerZ;
                if (enemy != null && !enemy.IsReflected && !enemy.HasBeenTriggered && ahead > 3f && ahead < 9f) return enemy;
            }

            // Null means nothing is in range yet; callers poll this through Scene.Until.
            return null;
        }

        /// <summary>Attacks the next enemy ahead with the key for its state, or the other.</summary>
        public static EnemyContent Attack(bool matching)
        {
            // Until only reports whether the condition held, so EnemyAhead is called again to get
            // the target.
            Assert.True(Scene.Until(() => EnemyAhead() != null));
            var enemy = EnemyAhead();
            // j when the enemy is One and matching is true, or not One and matching is false;
            // otherwise k. Matching on a Zero enemy taps k, and a mismatch on a Zero enemy taps j.
            Scene.Tap((enemy.State == EnemyState.One) == matching ? "j" : "k");
            return enemy;
        }
    }

    public class BattleSpawningTests
    {
        [Fact]
        public void EachSegmentTakesTheNextBarOfItsPatternAndSpentPhasesGiveWayToTheNextStep()
        {
            BattlePlay.Begin();
            var spawned = Scene.Record<ContentSpawnedEvent>();
            Program.Wait(3f);

            // Each entry is the config name and the name of its content at lane 0, index 0. An
            // empty slot yields null, which concatenates to nothing, so a bar with no content
            // reads "Obstacles:".
            var bars = BattlePlay.Tube.GetActiveSegments().Where(s => s.SegmentConfig != null)
                .Select(s => s.SegmentConfig.name + ":" + s.GetContentAt(0, 0)?.name);
            // The first six segments take two bars from each of three patterns in order, so each
            // segment takes the next bar rather than repeating the first.
            Assert.Equal(new[]
            {
                "CoinsThenHealth:Coin(Clone)", "CoinsThenHealth:HealthPickup(Clone)", "Obstacles:", "Obstacles:Obstacle(Clone)",
                "EnemiesOneThenZero:EnemyOne(Clone)", "EnemiesOneThenZero:EnemyZero(Clone)"
            }, bars.Take(6));
            Assert.Equal("Lull", BattlePlay.Service.CurrentStep.name);
            Assert.Equal(5 * 8, spawned.Count);

            // With no input, Lull runs out by itself, and reaching Respite puts the game in the
            // Intermission state.
            Assert.True(Scene.Until(() => BattlePlay.Service.CurrentStep.name == "Respite"));
            Assert.Equal(GameStateType.Intermission, ServiceLocator.Get<IGameStateService>().CurrentStateType);
        }
    }

    public class BattleMovementTests
    {
        /// <summary>
        /// Atan2 gives −180..180 degrees; adding 360 and taking the remainder maps this to 0..360.
        /// For example, −67.5 becomes 292.5.
        /// </summary>
        private static float Degrees(Vector3 p) => ((float)Math.Atan2(p.y, p.x) * Mathf.Rad2Deg + 360f) % 360f;

        [Fact]
        public void HoldingCirclesOneLanePerLaneMoveTimeAndReleaseSnapsToTheNearestLane()
        {
            BattlePlay.Begin();
            var player = BattlePlay.Player;

            // The asserted angles fit 22.5 + 45 × lane over eight lanes: lane 2 is 112.5° and lane
            // 6 is 292.5°. Holding d from lane 0 turns about 90° in the first second.
            InputSystem.PressKey("d");
            Program.Wait(1f);
            Assert.InRange(Degrees(player.transform.position), 110f, 115f);
            Program.Wait(0.2f);
            // A release mid-move snaps to the nearest lane rather than stopping between lanes.
            InputSystem.ReleaseKey("d");
            Program.Wait(0.5f);
            Assert.Equal(2, player.CurrentLaneIndex);
            Assert.Equal(112.5f, Degrees(player.transform.position), 1);

            // Holding a turns the other way and wraps below 0°: 1.8 s from lane 2 passes lanes 1,
            // 0 and 7 and settles on lane 6.
            InputSystem.PressKey("a");
            Program.Wait(1.8f);
            InputSystem.ReleaseKey("a");
            Program.Wait(0.5f);
            Assert.Equal(6, player.CurrentLaneIndex);
            Assert.Equal(292.5f, Degrees(player.transform.position), 1);
        }
    }

    public class BattleAttackTests
    {
        [Fact]
        public void XorReflectsZeroAndMissesOneThenAFullChargeBombClearsTheEnemies()
        {
            BattlePlay.Begin();
            // One advance moves from the warmup step to the enemy step.
            BattlePlay.Service.AdvanceStep();
            // A 12-unit hit window covers anywhere EnemyAhead reports a target (up to 9 ahead). A
            // ChargePerHit of 1 makes a single correct hit enough charge for the bomb.
            BattlePlay.Player.With("_config", ScriptableObject.CreateInstance<PlayerConfig>().With("HitWindowZ", 12f).With("ChargePerHit", 1f));
            var wrong = Scene.Record<HitXorWrongEvent>();
            var right = Scene.Record<HitXorRightEvent>();
            var combo = Scene.Record<ComboChangedEvent>();
            var charge = Scene.Record<OrChargeChangedEvent>();
            var bombs = Scene.Record<OrBombActivatedEvent>();

            BattlePlay.Attack(matching: false);
            Assert.Single(wrong);
            Assert.Equal(3, BattlePlay.Health.CurrentHealth);
            Program.Wait(0.3f);
            // With no charge built up, the bomb key l does nothing.
            Scene.Tap("l");
            Assert.Empty(bombs);

            // A matching hit reflects the enemy, which within 0.3 s is pushed more than 5 units
            // further away. The hit also raises the combo and OrCharge.
            var zero = BattlePlay.Attack(matching: true);
            var z = zero.transform.position.z;
            Program.Wait(0.3f);
            Assert.True(zero.transform.position.z > z + 5f);
            Assert.Single(right);
            Assert.Equal(1, BattlePlay.Player.ComboCount);
            Assert.Equal(1f, BattlePlay.Player.OrCharge);
            Assert.Equal(2, combo.Count);
            Assert.Single(charge);
            var visual = zero.GetComponentInChildren<Renderer>();
            // The reflected enemy carries a second material, and OnSpawnFromPool leaves it with a
            // single one again.
            Assert.Equal(2, visual.materials.Length);
            zero.OnSpawnFromPool();
            Assert.Single(visual.materials);

            Program.Wait(0.3f);
            // With full charge, l fires the bomb, empties OrCharge and leaves no active enemy
            // content in any active segment.
            Scene.Tap("l");
            Assert.Single(bombs);
            Assert.Equal(0f, BattlePlay.Player.OrCharge);
            Assert.DoesNotContain(BattlePlay.Tube.GetActiveSegments().SelectMany(s => s.GetSpawnedContent()), c => c.activeSelf && c.GetComponent<EnemyContent>() != null);
        }

        [Fact]
        public void NegateFlipsToTheFarSideAndWaitsOutItsCooldown()
        {
            BattlePlay.Begin();
            var started = Scene.Record<NegateActivatedEvent>();
            var ended = Scene.Record<NegateEndedEvent>();

            // Space starts Negate, which moves the player to the far side of the ring, lane 4 from
            // lane 0, and ends within 0.6 s.
            Scene.Tap("space");
            Assert.Single(started);
            Program.Wait(0.6f);
            Assert.Single(ended);
            Assert.Equal(4, BattlePlay.Player.CurrentLaneIndex);

            // A press straight after the end falls in the cooldown and raises no second start.
            // Half a second later a press is accepted and flips back to lane 0.
            Scene.Tap("space");
            Assert.Single(started);
            Program.Wait(0.5f);
            Scene.Tap("space");
            Program.Wait(0.6f);
            Assert.Equal(2, ended.Count);
            Assert.Equal(0, BattlePlay.Player.CurrentLaneIndex);
        }
    }

    public class BattleContactTests
    {
        [Fact]
        public void CoinHealthAndObstacleMetInTheLaneShowInTheHealthBits()
        {
            BattlePlay.Begin();
            var coins = Scene.Record<CoinCollectedEvent>();
            var heals = Scene.Record<HealthPickedUpEvent>();
            var damage = Scene.Record<PlayerDamagedEvent>();

            // With no input, the coin, health pickup and obstacle from the opening bars reach the
            // player in lane 0; Until waits for all three events.
            Assert.True(Scene.Until(() => coins.Count + heals.Count + damage.Count == 3));
            Program.Wait(0.1f);
            Assert.Equal(0, coins[0].Lane);
            Assert.Equal(DamageSource.Obstacle, damage[0].Source);
            Assert.Equal(4, BattlePlay.Health.CurrentHealth);
            // The regex removes anything in angle brackets from the screens' text, so the label
            // line is compared without tags.
            Assert.Contains("hp-binary (Label): 00001111", Regex.Replace(Program.Screens(), "<[^>]+>", ""));
        }

        [Fact]
        public void AnEnemyCostsOnePointAndTheNextWithinTheInvulnerableBeatsCostsNothing()
        {
            BattlePlay.Begin();
            BattlePlay.Service.AdvanceStep();
            var damage = Scene.Record<PlayerDamagedEvent>();

            // In the enemy step with no input, the first enemy to reach the player damages it once
            // and leaves it invulnerable.
            Assert.True(Scene.Until(() => damage.Count == 1));
            Assert.Equal(DamageSource.Enemy, damage[0].Source);
            Assert.True(BattlePlay.Health.IsInvulnerable);
            // A further enemy within the next second costs nothing, and by 1.6 s after the hit the
            // invulnerability has run out.
            Program.Wait(1f);
            Assert.Single(damage);
            Assert.Equal(3, BattlePlay.Health.CurrentHealth);
            Program.Wait(0.6f);
            Assert.False(BattlePlay.Health.IsInvulnerable);
        }
    }

    public class BattleBossTests
    {
        [Fact]
        public void ReflectedEnemiesInEightLanesBreakTheRingAndDefeatEndsTheBattle()
        {
            BattlePlay.Begin();
            // Without input, the battle runs through its steps on its own to the intermission.
            Assert.True(Scene.Until(() => ServiceLocator.Get<IGameStateService>().CurrentStateType == GameStateType.Intermission));
            // Three seconds lets the intermission line finish typing, so one click advances
            // instead of completing the text.
            Program.Wait(3f);
            Program.Click("dialogue-line");
            Assert.True(Scene.Until(() => BattlePlay.Service.CurrentStep?.name == "BossFight", 5f));
            var boss = UnityEngine.Object.FindAnyObjectByType<BossController>();
            // The boss begins mid-transition, and only after it ends does it sit in state One and
            // take damage.
            Assert.True(boss.StateController.IsTransitioning);
            Program.Wait(0.6f);
            Assert.Equal(BossState.One, boss.StateController.CurrentState);
            Assert.True(boss.StateController.CanTakeDamage);

            var damaged = Scene.Record<BossDamagedEvent>();
            var rings = Scene.Record<BossRingDestroyedEvent>();
            var defeated = Scene.Record<BossDefeatedEvent>();
            Assert.True(Scene.Until(() =>
            {
                // Each pass hits the enemy ahead with its matching key, waits for the reflection,
                // then holds d for 0.45 s. This is a little under one lane's travel, so the
                // release snaps to the next lane and the next hit lands in a different lane.
                // Passes with no target return at once, and the loop has 90 s in all.
                if (defeated.Count > 0) return true;
                if (BattlePlay.EnemyAhead() == null) return false;
                BattlePlay.Attack(matching: true);
                Program.Wait(0.27f);
                InputSystem.PressKey("d");
                Program.Wait(0.45f);
                InputSystem.ReleaseKey("d");
                return false;
            }, 90f));
            // Hits spread over all eight lanes break the single ring. The defeat then moves the
            // game to EndGame and removes the tube.
            Assert.Equal(8, damaged.Select(d => d.LaneIndex).Distinct().Count());
            Assert.Single(rings);
            Assert.Single(defeated);
            Program.Wait(0.1f);
            Assert.Equal(GameStateType.EndGame, ServiceLocator.Get<IGameStateService>().CurrentStateType);
            Assert.Null(ServiceLocator.Get<ITubeService>().ActiveTube);
        }
    }
}
