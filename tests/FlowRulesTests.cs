// The rules under the flow: run and state-stack transitions, screen reuse, the starter's readiness.
using System.Collections.Generic;
using _Project.Code.Example;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.State;
using _Project.Code.Gameplay.UI;
using _Project.Code.Gameplay.UI.Screens;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace _Project.Code.Tests
{
    public class FlowRunRulesTests
    {
        /// <summary>
        /// Reads the registered IRunService as the concrete RunService.
        /// </summary>
        private static RunService Run => (RunService)Flow.Get<IRunService>();

        [Fact]
        public void WithoutARun_StartAndAdvanceAreIgnored()
        {
            Scene.Start();
            // Scene.Start already leaves a run at its menu section, and a null config is ignored
            // rather than replacing it.
            Run.StartRun(null);
            Assert.IsType<MenuSection>(Run.CurrentSection);

            Run.EndRun();
            // Recording starts after EndRun. With no run, AdvanceSection and menu-play change
            // nothing, so the single change comes from endgame-quit returning to the main menu.
            var changes = Scene.Record<GameStateChangedEvent>();
            Run.AdvanceSection();
            Program.Click("endgame-quit");
            Program.Click("menu-play");

            Assert.False(Run.IsRunning);
            Assert.Null(Run.CurrentSection);
            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.Single(changes);
        }

        [Fact]
        public void StartRun_WhileRunning_RestartsAtTheFirstSection()
        {
            Scene.Start();
            Program.Click("menu-play");

            // Restarting with the current config while in the visual novel returns to section 0
            // and hides the dialogue screen.
            Run.StartRun(Run.CurrentRun);

            Assert.Equal(0, Run.CurrentSectionIndex);
            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.False(Flow.IsShown("Dialogue"));
        }

        [Fact]
        public void AdvancingPastTheLastSection_EndsTheRunBeforeTheEndGameState()
        {
            Scene.Start();
            var run = ScriptableObject.CreateInstance<RunConfig>()
                .With("_sections", new List<GameSection> { ScriptableObject.CreateInstance<MenuSection>() });
            Run.StartRun(run);
            var seen = new List<(bool, GameStateType)>();
            // Captures IsRunning and the state at the moment OnRunEnded fires. This shows the run
            // has already stopped while the state is still MainMenu, before EndGame is entered.
            Run.OnRunEnded += () => seen.Add((Run.IsRunning, Flow.State));

            Program.Click("menu-play");

            Assert.Equal(new[] { (false, GameStateType.MainMenu) }, seen);
            Assert.Equal(GameStateType.EndGame, Flow.State);
            Assert.True(Flow.IsShown("EndGame"));
        }

        [Fact]
        public void EmptySections_CompleteAtOnceAndLeaveNoScreenBehind()
        {
            Scene.Start();
            ((VisualNovelSection)Run.CurrentRun.Sections[1]).With("_lines", new List<DialogueLine>());
            ((CutsceneSection)Run.CurrentRun.Sections[2]).With("Images", new List<Sprite>());

            // Sections 1 and 2 are the visual novel and the cutscene; with their lines and images
            // emptied, each completes as soon as it starts, so one click reaches Battle.
            Program.Click("menu-play");

            Assert.Equal(GameStateType.Battle, Flow.State);
            Assert.False(Flow.IsShown("Dialogue"));
            Assert.False(Flow.IsShown("Cutscene"));
        }

        [Fact]
        public void PressDuringPortraitTween_IsIgnored()
        {
            Scene.Start();
            Program.Click("menu-play");
            Program.Wait(0.2f);
            // This click lands while the portrait is still tweening in and is dropped, so one
            // second in the line is still typing rather than complete.
            Program.Click("dialogue");
            Program.Wait(0.8f);

            Assert.Equal("Ada", Flow.Text("speaker"));
            Assert.NotEqual("The tube is waking up.", Flow.Text("dialogue"));
        }
    }

    public class FlowStateStackTests
    {
        [Fact]
        public void Pops_ReEnterSavedStatesInReverseOrder_AndAnEmptyPopIsANoOp()
        {
            Scene.Start();
            var states = Flow.Get<IGameStateService>();
            var changes = Scene.Record<GameStateChangedEvent>();

            // Each push keeps the state beneath it, and pops re-enter those states in reverse. The
            // change list shows that popping an empty stack raises no event and leaves MainMenu.
            states.PushState<ResultsState>();
            states.PushState<EndGameState>();
            Assert.False(Flow.IsShown("MainMenu"));
            states.PopState();
            Assert.Equal(GameStateType.Results, Flow.State);
            Assert.False(Flow.IsShown("EndGame"));
            states.PopState();
            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.True(Flow.IsShown("MainMenu"));
            states.PopState();

            Assert.Equal(GameStateType.MainMenu, Flow.State);
            Assert.Equal(new[] { GameStateType.Results, GameStateType.EndGame, GameStateType.Results, GameStateType.MainMenu },
                changes.ConvertAll(c => c.NewState));
        }

        [Fact]
        public void Escape_PushesPauseOnlyFromBattle_AndPopsItFromPause()
        {
            Scene.Start();
            Scene.Tap("escape");
            // Input is handled on a frame, so each tap is followed by one frame's wait before the
            // state is read.
            Program.Wait(Program.FrameTime);
            Assert.Equal(GameStateType.MainMenu, Flow.State);

            Flow.IntoBattle();
            Scene.Tap("escape");
            Program.Wait(Program.FrameTime);
            Assert.Equal(GameStateType.Pause, Flow.State);
            Scene.Tap("escape");
            Program.Wait(Program.FrameTime);

            Assert.Equal(GameStateType.Battle, Flow.State);
            // Leaving pause restores a time scale of 1.
            Assert.Equal(1f, Time.timeScale);
        }
    }

    public class FlowScreenRulesTests
    {
        [Fact]
        public void Screens_AreMadeOnceHiddenWithoutDestroyAndRemadeOnlyWhenDestroyed()
        {
            Scene.Start();
            var ui = Flow.Get<IUIService>();
            // Before a screen is first shown, GetScreen returns null. Hiding an unmade screen or
            // showing None creates nothing, and asking for the wrong type under an existing state
            // also gives null.
            Assert.Null(ui.GetScreen<PauseScreen>(GameStateType.Pause));
            ui.HideScreen(GameStateType.Pause);
            ui.ShowScreen(GameStateType.None);
            Assert.Null(ui.GetScreen<ResultsScreen>(GameStateType.MainMenu));

            ui.ShowScreen(GameStateType.Results);
            var results = ui.GetScreen<ResultsScreen>(GameStateType.Results);
            results.SetResults(5, 5, 1f);
            // Showing an already visible screen keeps its contents, so the 5 survives. A hide then
            // show reuses the same object but resets the score to 0.
            ui.ShowScreen(GameStateType.Results);
            Assert.Equal("5", Flow.Text("results-score"));

            ui.HideScreen(GameStateType.Results);
            Assert.False(Flow.IsShown("Results"));
            Assert.Same(results, ui.GetScreen<ResultsScreen>(GameStateType.Results));
            ui.ShowScreen(GameStateType.Results);
            Assert.Same(results, ui.GetScreen<ResultsScreen>(GameStateType.Results));
            Assert.Equal("0", Flow.Text("results-score"));

            Object.Destroy(results.gameObject);
            // Unity destroys objects at the end of the frame, so one frame passes before GetScreen
            // sees the screen gone and ShowScreen builds a new one.
            Program.Wait(Program.FrameTime);
            Assert.Null(ui.GetScreen<ResultsScreen>(GameStateType.Results));
            ui.ShowScreen(GameStateType.Results);
            Assert.NotSame(results, ui.GetScreen<ResultsScreen>(GameStateType.Results));
            Assert.True(Flow.IsShown("Results"));
        }
    }

    public class FlowRunStarterTests
    {
        [Fact]
        public void StartBeforeReadiness_IsDropped_AndTheAutoStartRunsOnce()
        {
            GameScene.Build();
            var starter = Object.FindAnyObjectByType<RunStarter>();
            var changes = Scene.Record<GameStateChangedEvent>();

            // Right after GameScene.Build the starter is not ready, so this call is dropped and no
            // section or state is set.
            starter.StartRun();
            Assert.Null(Flow.Get<IRunService>().CurrentSection);
            Assert.Equal(GameStateType.None, Flow.State);

            // Within half a second the auto start runs once, giving exactly one change, into
            // MainMenu.
            Program.Wait(0.5f);
            Assert.Equal(GameStateType.MainMenu, Assert.Single(changes).NewState);
        }

        [Fact]
        public void WithoutAutoStart_TheRunWaitsForStartRun_AndNeedsAConfig()
        {
            GameScene.Build();
            var starter = Object.FindAnyObjectByType<RunStarter>().With("_autoStart", false);
            var run = starter.RunConfig;
            Program.Wait(0.5f);
            Assert.Equal(GameStateType.None, Flow.State);

            // With _autoStart cleared nothing starts by itself. A null _runConfig makes StartRun a
            // no-op, and restoring the saved config starts the run at once.
            starter.With("_runConfig", null).StartRun();
            Assert.Equal(GameStateType.None, Flow.State);

            starter.With("_runConfig", run).StartRun();
            Assert.Equal(GameStateType.MainMenu, Flow.State);
        }
    }
}
