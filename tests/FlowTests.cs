// The run's flow, job by job: start, menu, dialogue, cutscene, battle, intermission, pause, death, end, results.
using System.Collections.Generic;
using System.Linq;
using _Project.Code.Core.Services;
using _Project.Code.Example;
using _Project.Code.Gameplay.Audio;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Player;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.State;
using _Project.Code.Gameplay.Tube;
using _Project.Code.Gameplay.UI;
using _Project.Code.Gameplay.UI.Screens;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

namespace _Project.Code.Tests
{
    /// <summary>Lookups and the steps that bring the run to a given section.</summary>
    internal static class Flow
    {
        /// <summary>
        /// The battle tip, typed both by the battle tips overlay and by the death message.
        /// </summary>
        public const string Tip = "Hold A or D to circle the tube.";

        public static T Get<T>() where T : class => ServiceLocator.Get<T>();

        public static GameStateType State => Get<IGameStateService>().CurrentStateType;

        /// <summary>
        /// Screens are matched by GameObject name, the screen name plus Screen(Clone) as Unity
        /// names an instantiated copy. For example, IsShown("Pause") looks for PauseScreen(Clone).
        /// </summary>
        public static bool IsShown(string screen) => UIDocument.Shown.Any(d => d.gameObject.name == screen + "Screen(Clone)");

        /// <summary>The shown element of that name, the topmost screen first.</summary>
        public static T Element<T>(string name) where T : VisualElement
            => UIDocument.Shown.Reverse().Select(d => d.rootVisualElement.Q<T>(name)).FirstOrDefault(e => e != null);

        /// <summary>
        /// Null when no shown screen has an element of that name.
        /// </summary>
        public static string Text(string name) => Element<TextElement>(name)?.text;

        /// <summary>
        /// Single throws unless exactly one shown document is BattleTipsUI, so calling this after
        /// the overlay closes fails the test.
        /// </summary>
        public static string TipsText()
            => UIDocument.Shown.Single(d => d.gameObject.name == "BattleTipsUI").rootVisualElement.Q<Label>().text;

        /// <summary>Menu to cutscene: each line waits out its portrait tweens, then completes and advances.</summary>
        public static void ToCutscene()
        {
            Program.Click("menu-play");
            // For each of two lines, 1.5 s outlasts the portrait tween while the line is still
            // typing. The first click completes it and the second advances; after the second line
            // the run is in the cutscene.
            for (var line = 0; line < 2; line++)
            {
                Program.Wait(1.5f);
                Program.Click("dialogue");
                Program.Click("dialogue");
            }
        }

        /// <summary>From the menu to the battle's tips overlay.</summary>
        public static void ToBattle()
        {
            ToCutscene();
            // Each slide is pressed during its hold, which skips to the next slide. Skipping the
            // second ends the cutscene and starts the battle.
            Program.Wait(1f);
            Program.Click("cutscene-image");
            Program.Wait(1f);
            Program.Click("cutscene-image");
        }

        /// <summary>From the menu into the running battle.</summary>
        public static void IntoBattle()
        {
            ToBattle();
            // 1.5 s lets the tip finish typing, since Continue is refused until then. The last 0.5
            // s lets the battle run briefly.
            Program.Wait(1.5f);
            Program.Click("Continue");
            Program.Wait(0.5f);
        }

        /// <summary>
        /// The battle is the last section of the starter's run config; tests edit its _steps before
        /// entering the battle.
        /// </summary>
        public static Battle Battle()
            => (Battle)Object.FindAnyObjectByType<RunStarter>().RunConfig.Sections.Last();
    }

    public class FlowStartTests
    {
        [Fact]
        public void Start_RegistersServicesStartsRunAndShowsMainMenu()
        {
            Scene.Start();

            Assert.True(Flow.Get<IRunService>().IsInitialized);
            Assert.IsType<MenuSection>(Flow.Get<IRunService>().CurrentSection);
            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.True(Flow.IsShown("MainMenu"));
            Assert.Equal("Play", Flow.Text("menu-play"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Play_ByClickOrSubmit_AdvancesToTheVisualNovel(bool click)
        {
            Scene.Start();
            var changes = Scene.Record<GameStateChangedEvent>();

            // Submit takes the keyboard path to the same Play action. Either way exactly one state
            // change is raised, from MainMenu.
            if (click) Program.Click("menu-play");
            else Program.Submit();

            Assert.Equal("Prologue", Flow.Get<IRunService>().CurrentSection.name);
            Assert.Equal(GameStateType.Dialogue, Flow.State);
            Assert.False(Flow.IsShown("MainMenu"));
            Assert.Equal(GameStateType.MainMenu, Assert.Single(changes).PreviousState);
        }

        [Fact]
        public void Quit_RaisesApplicationQuitting()
        {
            Scene.Start();
            var quits = 0;
            System.Action quit = () => quits++;
            // The handler is removed in finally, so a failing click cannot leave it attached for
            // later tests. Quitting is raised while the state stays MainMenu.
            Application.quitting += quit;
            try
            {
                Program.Click("menu-quit");
            }
            finally
            {
                Application.quitting -= quit;
            }

            Assert.Equal(1, quits);
            Assert.Equal(GameStateType.MainMenu, Flow.State);
        }
    }

    public class FlowDialogueTests
    {
        [Fact]
        public void VisualNovel_TypesLinesWithPortraitTweensAndAdvancesTheRunAfterTheLast()
        {
            Scene.Start();
            Program.Click("menu-play");
            var left = Flow.Element<VisualElement>("character-left");
            var right = Flow.Element<VisualElement>("character-right");

            // At 0.4 s the left portrait is mid fade-in and no speaker is shown. By 1 s the fade
            // is done, the speaker is set and typing has begun.
            Program.Wait(0.4f);
            Assert.InRange(left.style.opacity.value, 0.05f, 0.99f);
            Assert.Equal("", Flow.Text("speaker"));

            Program.Wait(0.6f);
            Assert.Equal(1f, left.style.opacity.value);
            Assert.Equal("Ada", Flow.Text("speaker"));
            var typed = Flow.Text("dialogue");
            // The line has 22 characters, so a prefix of 1 to 21 characters shows typing under way
            // but unfinished; the typed text doubles as the failure message.
            Assert.True(typed.Length > 0 && typed.Length < 22 && "The tube is waking up.".StartsWith(typed), typed);
            var indicator = Flow.Element<VisualElement>("continue-indicator");
            Assert.Equal(DisplayStyle.None, indicator.style.display.value);

            // While typing, a click completes the line and shows the continue indicator.
            Program.Click("dialogue");
            Assert.Equal("The tube is waking up.", Flow.Text("dialogue"));
            Assert.Equal(DisplayStyle.Flex, indicator.style.display.value);

            // The next click moves on: the left portrait fades out and the right one fades in for
            // the other speaker.
            Program.Click("dialogue");
            Program.Wait(0.25f);
            Assert.InRange(left.style.opacity.value, 0.01f, 0.99f);
            Program.Wait(0.95f);
            Assert.Equal(0f, left.style.opacity.value);
            Assert.Equal(1f, right.style.opacity.value);
            Assert.Equal("Bit", Flow.Text("speaker"));

            // 1.2 s finishes the last line, and clicking it leaves the visual novel for the
            // cutscene, hiding the dialogue screen.
            Program.Wait(1.2f);
            Assert.Equal("Then we ride it to the core.", Flow.Text("dialogue"));
            Assert.Equal(GameStateType.Dialogue, Flow.State);
            Program.Click("dialogue");

            Assert.Equal(GameStateType.Cutscene, Flow.State);
            Assert.False(Flow.IsShown("Dialogue"));
        }

        [Fact]
        public void VisualNovel_LeftWhileALineTypes_StopsTheTypingSound()
        {
            Scene.Start();
            Program.Click("menu-play");
            Program.Wait(1f);
            // The third AudioSource under the AudioService plays while a line types, and advancing
            // the section mid-line must stop it.
            var typing = Object.FindAnyObjectByType<AudioService>().GetComponentsInChildren<AudioSource>()[2];
            Assert.True(typing.isPlaying);

            Flow.Get<IRunService>().AdvanceSection();
            Assert.False(typing.isPlaying);
        }

        [Fact]
        public void Cutscene_FadesInHoldsFadesOutEachSlideThenAdvancesTheRun()
        {
            Scene.Start();
            Flow.ToCutscene();
            Assert.Equal(GameStateType.Cutscene, Flow.State);
            var image = Flow.Element<VisualElement>("cutscene-image");

            // Traced from the waits: a slide is mid-fade at 0.25 s, fully shown at 2.75 s, fading
            // out at 3.15 s and replaced by the next at 3.4 s. After the second slide, the battle
            // starts between 6.4 and 6.8 s.
            Program.Wait(0.25f);
            Assert.Equal("descent-1", image.style.backgroundImage.value.sprite.name);
            Assert.InRange(image.style.opacity.value, 0.3f, 0.7f);
            Program.Wait(2.5f);
            Assert.Equal(1f, image.style.opacity.value);
            Program.Wait(0.4f);
            Assert.InRange(image.style.opacity.value, 0.01f, 0.99f);
            Program.Wait(0.25f);
            Assert.Equal("descent-2", image.style.backgroundImage.value.sprite.name);
            Program.Wait(3f);
            Assert.Equal(GameStateType.Cutscene, Flow.State);
            Program.Wait(0.4f);

            Assert.Equal(GameStateType.Battle, Flow.State);
            Assert.False(Flow.IsShown("Cutscene"));
        }

        [Fact]
        public void Cutscene_PressDuringHoldSkipsAndPressDuringFadeSnaps()
        {
            Scene.Start();
            Flow.ToCutscene();
            var image = Flow.Element<VisualElement>("cutscene-image");

            Program.Wait(1f);
            // A press in the hold skips straight to the next slide at near-zero opacity.
            Program.Click("cutscene-image");
            Assert.Equal("descent-2", image.style.backgroundImage.value.sprite.name);
            Assert.InRange(image.style.opacity.value, 0f, 0.1f);

            Program.Wait(0.2f);
            // A press during that slide's fade-in snaps it to full opacity without leaving the
            // cutscene, and within 0.5 s the battle begins.
            Program.Click("cutscene-image");
            Assert.Equal(1f, image.style.opacity.value);
            Assert.Equal(GameStateType.Cutscene, Flow.State);

            Program.Wait(0.5f);
            Assert.Equal(GameStateType.Battle, Flow.State);
        }
    }

    public class FlowBattleTests
    {
        [Fact]
        public void BattleStart_SpawnsTubeAndPlayerTypesATipAndContinueBeginsTheBattle()
        {
            Scene.Start();
            Flow.ToBattle();
            var effects = (EffectsService)Flow.Get<IEffectsService>();
            var applied = new List<string>();
            // Hooked only after ToBattle, so the list holds just the effects applied once Continue
            // is pressed.
            effects.OnEffectApplied += config => applied.Add(config.EffectId);

            Assert.Equal(GameStateType.Battle, Flow.State);
            Assert.NotNull(Flow.Get<ITubeService>().ActiveTube);
            Assert.True(Flow.Get<IPlayerService>().HasPlayer);
            Assert.True(Flow.IsShown("HUD"));
            Program.Wait(0.3f);
            var typed = Flow.TipsText();
            Assert.True(typed.Length > 0 && typed.Length < Flow.Tip.Length && Flow.Tip.StartsWith(typed), typed);
            // Continue is refused while the tip is still typing, and the battle stays inactive.
            Assert.False(Program.Click("Continue"));
            Assert.False(Flow.Get<IBattleService>().IsActive);

            Program.Wait(1f);
            Assert.Equal(Flow.Tip, Flow.TipsText());
            Assert.True(Program.Click("Continue"));
            // One frame after Continue the battle is active, with the battle theme, the battle
            // palette and the warmup effect, and the tips overlay is closed.
            Program.Wait(Program.FrameTime);

            Assert.True(Flow.Get<IBattleService>().IsActive);
            var music = Object.FindAnyObjectByType<AudioService>().GetComponent<AudioSource>();
            Assert.Equal("battle-theme", music.clip.name);
            Assert.True(music.isPlaying);
            Assert.Equal("BattlePalette", ((ColorService)Flow.Get<IColorService>()).ActivePalette.name);
            Assert.Equal(new[] { "warmup" }, applied);
            Assert.DoesNotContain(UIDocument.Shown, d => d.gameObject.name == "BattleTipsUI");
        }

        [Fact]
        public void Intermission_TypesItsLineThenResumesTheSameBattleAtTheNextStep()
        {
            Scene.Start();
            Flow.IntoBattle();
            var battle = Flow.Get<IBattleService>();
            var tube = Flow.Get<ITubeService>().ActiveTube;
            // Three advances from Warmup reach the intermission, which swaps the HUD for the
            // intermission screen.
            battle.AdvanceStep();
            battle.AdvanceStep();
            battle.AdvanceStep();

            Assert.Equal(GameStateType.Intermission, Flow.State);
            Assert.True(Flow.IsShown("Intermission"));
            Assert.False(Flow.IsShown("HUD"));
            Program.Wait(0.3f);
            Assert.Equal("Ada", Flow.Text("speaker"));
            // Assert.StartsWith takes the expected prefix first, so this checks that the full line
            // begins with the text typed so far.
            Assert.StartsWith(Flow.Text("dialogue-line"), "Something big is ahead.");
            Program.Click("dialogue-line");
            Assert.Equal("Something big is ahead.", Flow.Text("dialogue-line"));
            // The first click completed the line; this one resumes the same tube at BossFight.
            Program.Click("dialogue-line");

            Assert.Equal(GameStateType.Battle, Flow.State);
            Assert.Equal("BossFight", battle.CurrentStep.name);
            Assert.True(battle.IsActive);
            Assert.Same(tube, Flow.Get<ITubeService>().ActiveTube);
            Assert.False(Flow.IsShown("Intermission"));
        }

        [Fact]
        public void Intermission_AsTheLastStep_EndsTheBattleAndTheRun()
        {
            Scene.Start();
            // Keeping only Warmup and the intermission steps puts the intermission last, so
            // finishing it ends the battle and the run.
            var steps = Flow.Battle().Steps.Where(step => step is Intermission || step.name == "Warmup").ToList();
            Flow.Battle().With("_steps", steps);
            Flow.IntoBattle();
            Flow.Get<IBattleService>().AdvanceStep();
            // One second finishes the typing, so a single click advances.
            Program.Wait(1f);
            Program.Click("dialogue-line");

            Assert.False(Flow.Get<IBattleService>().IsActive);
            Assert.Equal(GameStateType.EndGame, Flow.State);
            Assert.True(Flow.IsShown("EndGame"));
        }
    }

    public class FlowPauseDeathTests
    {
        /// <summary>
        /// The front segment's z, used to tell whether the tube is moving.
        /// </summary>
        private static float FrontZ() => Flow.Get<ITubeService>().ActiveTube.GetActiveSegments()[0].transform.position.z;

        [Fact]
        public void Escape_PausesEverythingAndResumeReturnsToTheSameBattle()
        {
            Scene.Start();
            Flow.IntoBattle();
            var music = Object.FindAnyObjectByType<AudioService>().GetComponent<AudioSource>();
            var tube = Flow.Get<ITubeService>().ActiveTube;

            Scene.Tap("escape");
            // One frame lets the escape be handled. The sampled z must then hold for 0.5 s while
            // time scale is 0.
            Program.Wait(Program.FrameTime);
            var z = FrontZ();
            Program.Wait(0.5f);

            Assert.Equal(GameStateType.Pause, Flow.State);
            Assert.True(Flow.IsShown("Pause"));
            Assert.Equal(0f, Time.timeScale);
            Assert.False(music.isPlaying);
            Assert.Equal(z, FrontZ());

            Program.Click("Resume");
            Program.Wait(0.2f);

            Assert.Equal(GameStateType.Battle, Flow.State);
            Assert.False(Flow.IsShown("Pause"));
            Assert.Equal(1f, Time.timeScale);
            Assert.True(music.isPlaying);
            // After Resume the segments move again on the same tube, so the battle continues
            // rather than restarting.
            Assert.NotEqual(z, FrontZ());
            Assert.Same(tube, Flow.Get<ITubeService>().ActiveTube);
        }

        [Fact]
        public void PauseQuit_GoesToTheMainMenu()
        {
            Scene.Start();
            Flow.IntoBattle();
            Scene.Tap("escape");
            Program.Wait(Program.FrameTime);
            Program.Click("pause-quit");

            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.False(Flow.IsShown("Pause"));
            // Quitting from pause restores the time scale to 1.
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>Kills the player one hit at a time, each after the invulnerability of the last.</summary>
        private static void Kill()
        {
            var health = Flow.Get<IPlayerService>().Player.GetComponent<PlayerHealth>();
            while (!health.IsDead)
            {
                // Hits during invulnerability cost nothing, so damage waits for it to lapse. The
                // per-frame wait lets game time pass between checks.
                if (!health.IsInvulnerable) health.TakeDamage(1);
                Program.Wait(Program.FrameTime);
            }
        }

        [Fact]
        public void Defeat_ShowsDeathScreenAfterDelayAndRetryRestartsFromTheCheckpoint()
        {
            Scene.Start();
            Flow.IntoBattle();
            var battle = Flow.Get<IBattleService>();
            // Dying in Enemies lets the retry show that it restarts from Warmup, not from the step
            // the player died in.
            battle.AdvanceStep();
            Assert.Equal("Enemies", battle.CurrentStep.name);

            var health = Flow.Get<IPlayerService>().Player.GetComponent<PlayerHealth>();
            var starting = health.CurrentHealth;
            Kill();
            Assert.Equal(GameStateType.Death, Flow.State);
            // Death is entered at once, but its screen appears only between 1.3 and 1.7 s later.
            // Its message types the tip and is complete 1.2 s after that.
            Program.Wait(1.3f);
            Assert.False(Flow.IsShown("Death"));
            Program.Wait(0.4f);
            Assert.True(Flow.IsShown("Death"));
            var typed = Flow.Text("death-message");
            Assert.True(typed.Length > 0 && typed.Length < Flow.Tip.Length && Flow.Tip.StartsWith(typed), typed);
            Program.Wait(1.2f);
            Assert.Equal(Flow.Tip, Flow.Text("death-message"));

            Program.Click("death-retry");

            // Retry returns to Battle with the starting health, the Warmup step and a moving tube.
            Assert.Equal(GameStateType.Battle, Flow.State);
            Assert.False(Flow.IsShown("Death"));
            Assert.Equal(starting, health.CurrentHealth);
            Assert.Equal("Warmup", battle.CurrentStep.name);
            Assert.True(battle.IsActive);
            var z = FrontZ();
            Program.Wait(0.2f);
            Assert.NotEqual(z, FrontZ());
        }

        [Fact]
        public void DeathQuit_GoesToTheMainMenu()
        {
            Scene.Start();
            Flow.IntoBattle();
            Kill();
            // Waits for the death screen to appear so death-quit can be clicked.
            Program.Wait(1.6f);
            Program.Click("death-quit");

            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.False(Flow.IsShown("Death"));
        }
    }

    public class FlowEndTests
    {
        [Fact]
        public void PastTheLastSection_EndGameScreenShowsAndItsButtonGoesToTheMainMenu()
        {
            Scene.Start();
            // With only the first step kept, one advance runs past the last step. That ends the
            // battle, removes the tube and ends the run, leaving no current section.
            Flow.Battle().With("_steps", Flow.Battle().Steps.Take(1).ToList());
            Flow.IntoBattle();
            Flow.Get<IBattleService>().AdvanceStep();

            Assert.Null(Flow.Get<ITubeService>().ActiveTube);
            Assert.Equal(GameStateType.EndGame, Flow.State);
            Assert.True(Flow.IsShown("EndGame"));
            Assert.Null(Flow.Get<IRunService>().CurrentSection);

            Program.Click("endgame-quit");

            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.True(Flow.IsShown("MainMenu"));
            Assert.False(Flow.IsShown("EndGame"));
        }

        [Fact]
        public void Results_ShowsScoreComboAndAccuracyAndContinueAdvancesTheRun()
        {
            Scene.Start();
            var ui = Flow.Get<IUIService>();
            // Results can be shown straight from the menu, and its score reads 0 before
            // SetResults.
            ui.ShowScreen(GameStateType.Results);
            Assert.Equal("0", Flow.Text("results-score"));

            ui.GetScreen<ResultsScreen>(GameStateType.Results).SetResults(1234, 17, 0.857f);

            Assert.Equal("1234", Flow.Text("results-score"));
            Assert.Equal("17", Flow.Text("results-combo"));
            // An accuracy of 0.857 is shown as 86 percent. Only the digits are compared, plus the
            // trailing %.
            Assert.Equal("86", new string(Flow.Text("results-accuracy").Where(char.IsDigit).ToArray()));
            Assert.EndsWith("%", Flow.Text("results-accuracy"));

            // Continue advances the run from the menu section to the Prologue, in the Dialogue
            // state.
            Program.Click("results-continue");

            Assert.Equal("Prologue", Flow.Get<IRunService>().CurrentSection.name);
            Assert.Equal(GameStateType.Dialogue, Flow.State);
        }
    }
}
