// The host's part of the start: the scene and its assets, built in code the way Unity would load
// them from the scene and asset files. Art is a blank placeholder. Tests build the same scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay;
using _Project.Code.Gameplay.Audio;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Player;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.Spawning;
using _Project.Code.Gameplay.State;
using _Project.Code.Gameplay.Tube;
using _Project.Code.Gameplay.UI;
using _Project.Code.Gameplay.UI.Screens;
using _Project.Code.Gameplay.VFX;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace _Project.Code.Example
{
    /// <summary>
    /// Builds the game's scene from nothing: the bootstrap first, the camera, every service, the
    /// event configurators, the screen and gameplay prefabs, and RunStarter with a whole run.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// This covers public and non-public instance fields, so With can reach private serialized
        /// fields such as "_config". Static fields are never matched.
        /// </summary>
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// One shader is shared by every placeholder material and created once when the class is
        /// first used. The underscore names after "Placeholder" are passed to it along with the
        /// shader's name.
        /// </summary>
        private static readonly Shader PlaceholderShader = new Shader("Placeholder",
            "_Color", "_BaseColor", "_EmissionColor", "_DissolveAmount", "_TintColor", "_GlowColor", "_EffectColor",
            "_DarkColor", "_MidColor", "_LightColor", "_FillTint", "_WireTint", "_EmissionTint");

        /// <summary>Clears the running scene and builds a fresh one; the run starts on its own.</summary>
        public static void Build(int seed = 1)
        {
            // The running scene is cleared before anything is built, so calling Build again does
            // not leave the previous scene's objects beside the new ones.
            EngineLoop.Reset();
            // Seeding before anything is spawned makes every random draw in the scene repeat for
            // the same seed, so two calls of Build(1) draw the same numbers.
            Random.InitState(seed);

            // The battle palette sets its "Zero" and "One" fields, and only the battle asset below
            // uses it. With throws MissingFieldException if ColorPalette has no such field.
            var battlePalette = Asset<ColorPalette>("BattlePalette")
                .With("Zero", new Color(0.2f, 0.6f, 1f)).With("One", new Color(1f, 0.8f, 0.1f));
            // One TipsConfig instance is shared by the death screen and BattleService.
            var tips = Asset<TipsConfig>("Tips").With("Tips", new List<string> { "Hold A or D to circle the tube." });

            // The bootstrap exists before any service. Each Spawn below activates its object as
            // soon as its fields are set, so everything that wakes later finds the bootstrap
            // already in the scene.
            new GameObject("Bootstrap").AddComponent<GameBootstrap>();
            new GameObject("Main Camera").AddComponent<Camera>();

            // Services wake one by one in the order they are spawned here. Each one has its
            // serialized references set while it is still inactive.
            Spawn<ConductorService>("ConductorService", s => s.With("_defaultConfig", Asset<ConductorConfig>("Conductor")));
            Spawn<ColorService>("ColorService", s => s.With("_defaultPalette", Asset<ColorPalette>("DefaultPalette")));
            Spawn<AudioService>("AudioService");
            Spawn<EffectsService>("EffectsService");
            Spawn<InputService>("InputService");
            // UIService gets one prefab per screen. Screen gives each prefab a UIDocument loaded
            // from Views/<name>.uxml. Only the death screen receives the tips, and only the HUD
            // receives the UI event configurator through HudReactions.
            Spawn<UIService>("UIService", s => s
                .With("_mainMenuScreenPrefab", Screen<MainMenuScreen>("MainMenu"))
                .With("_pauseScreenPrefab", Screen<PauseScreen>("Pause"))
                .With("_deathScreenPrefab", Screen<DeathScreen>("Death", d => d.With("_tipsConfig", tips)))
                .With("_resultsScreenPrefab", Screen<ResultsScreen>("Results"))
                .With("_endGameScreenPrefab", Screen<EndGameScreen>("EndGame"))
                .With("_dialogueScreenPrefab", Screen<DialogueScreen>("Dialogue"))
                .With("_intermissionScreenPrefab", Screen<IntermissionScreen>("Intermission"))
                .With("_cutsceneScreenPrefab", Screen<CutsceneScreen>("Cutscene"))
                .With("_hudScreenPrefab", Screen<HUDScreen>("HUD", HudReactions)));
            Spawn<TubeService>("TubeService");
            // PlayerPrefab returns the PlayerController component, not its GameObject, and that
            // component is what the "_playerPrefab" field receives.
            Spawn<PlayerService>("PlayerService", s => s.With("_playerPrefab", PlayerPrefab()));
            Spawn<GameStateService>("GameStateService");
            Spawn<BattleService>("BattleService", s => s.With("_tipsConfig", tips));
            Spawn<RunService>("RunService");

            // The configurators are built once every service exists, and they wake together at the
            // end of BuildConfigurators.
            BuildConfigurators();

            // Each battle asset is built here with new clips and art, through Audio, TubePrefab
            // and Placeholder. _isCheckpoint is true for this battle as a whole, apart from the
            // checkpoint flag on its warm-up phase.
            var battle = Asset<Battle>("Battle")
                .With("_tubePrefab", TubePrefab())
                .With("_isCheckpoint", true)
                .With("Audio", Audio("BattleAudio", "battle-theme"))
                .With("Palette", battlePalette)
                .With("_steps", BattleSteps());

            // The sections are listed as menu, prologue dialogue, descent cutscene and battle. The
            // battle built above is the last entry.
            var run = Asset<RunConfig>("Run").With("_sections", new List<GameSection>
            {
                Asset<MenuSection>("Menu").With("Audio", Audio("MenuAudio", "menu-theme")),
                Asset<VisualNovelSection>("Prologue")
                    .With("Audio", Audio("PrologueAudio", "prologue-theme"))
                    .With("_background", Placeholder<Sprite>("prologue-background"))
                    .With("_lines", new List<DialogueLine>
                    {
                        Line("Ada", "The tube is waking up.", SpeakerPosition.Left, DialogueAnimation.SlideIn),
                        Line("Bit", "Then we ride it to the core.", SpeakerPosition.Right, DialogueAnimation.Pop)
                    }),
                Asset<CutsceneSection>("Descent").With("Images", new List<Sprite>
                {
                    Placeholder<Sprite>("descent-1"), Placeholder<Sprite>("descent-2")
                }),
                battle
            });

            // RunStarter is spawned last, so every service and configurator is already active when
            // it wakes with the run config.
            Spawn<RunStarter>("RunStarter", s => s.With("_runConfig", run));
        }

        /// <summary>A warm-up phase (checkpoint), an enemy phase, a lull, an intermission and a boss phase.</summary>
        private static List<BattleStep> BattleSteps()
        {
            // The coin prefab is the legend's CoinEntry with id "c", kept apart from the other
            // entries.
            var coin = Content<Coin>("Coin");
            // Pattern cells name prefabs by these single-character ids. The obstacle fills as a
            // wall, and every other entry uses the Single default of Entry.
            var legend = Asset<SpawnLegend>("Legend")
                .With("CoinEntry", Entry("c", coin))
                .With("Entries", new List<SpawnLegend.LegendEntry>
                {
                    Entry("o", Content<Obstacle>("Obstacle"), FillMode.Wall),
                    Entry("h", Content<HealthPickup>("HealthPickup")),
                    Entry("0", Content<EnemyContent>("EnemyZero", e => e.With("State", EnemyState.Zero))),
                    Entry("1", Content<EnemyContent>("EnemyOne", e => e.With("State", EnemyState.One)))
                });

            // This permanent effect turns on the vignette and is attached to the warm-up phase as
            // its StepEffect.
            var stepEffect = Asset<GameplayEffectConfig>("WarmupEffect")
                .With("EffectId", "warmup").With("Permanent", true)
                .With("Visuals", new VisualOverrides { VignetteEnabled = true });

            // The warm-up is a checkpoint phase with two segments, each played at most once.
            // "CoinsThenHealth" puts coins in all eight lanes in bar 0 and health in bar 1, and
            // "Obstacles" leaves bar 0 empty and walls bar 1.
            var warmup = Asset<BattlePhase>("Warmup").With("IsCheckpoint", true).With("StepEffect", stepEffect)
                .With("Segments", new List<BattleSegment>
                {
                    Segment(Pattern("CoinsThenHealth", legend, BarCount.Two, Row("c"), Row("h")), maxPlays: 1),
                    Segment(Pattern("Obstacles", legend, BarCount.Two, Row(""), Row("o")), maxPlays: 1)
                });

            // Bar 0 spawns "1" enemies in every lane and bar 1 spawns "0" enemies in every lane.
            var enemies = Asset<BattlePhase>("Enemies").With("Segments", new List<BattleSegment>
            {
                Segment(Pattern("EnemiesOneThenZero", legend, BarCount.Two, Row("1"), Row("0")), maxPlays: 1)
            });

            // Empty bars, so the enemies reach the player before the intermission starts.
            var lull = Asset<BattlePhase>("Lull").With("Segments", new List<BattleSegment>
            {
                Segment(Pattern("Empty", legend, BarCount.Two, Row(""), Row("")), maxPlays: 5)
            });

            // This is the single line shown between the lull and the boss phase.
            var intermission = Asset<Intermission>("Respite").With("Lines", new List<DialogueLine>
            {
                Line("Ada", "Something big is ahead.", SpeakerPosition.Center, DialogueAnimation.Fade)
            });

            // The strategy holds BossState One for two bars after a quarter-note transition.
            // VulnerableLane is set to -1.
            var hold = Asset<BossStrategy>("HoldOne")
                .With("TargetState", BossState.One).With("TransitionDuration", NoteValue.Quarter)
                .With("HoldDuration", BarCount.Two).With("VulnerableLane", -1);
            // The boss starts Neutral. Its one StrategyWeight has only Strategy set, so the
            // entry's other fields keep their defaults.
            var boss = Asset<BossConfig>("Boss")
                .With("InitialState", BossState.Neutral)
                .With("Strategies", new List<StrategyWeight> { new StrategyWeight().With("Strategy", hold) })
                .With("BossPrefab", BossPrefab())
                .With("BossSprite", Placeholder<Sprite>("boss"))
                .With("SegmentIndicatorSprite", Placeholder<Sprite>("ring-segment"));
            // Here MaxPlays is -1, unlike the 1 and 5 of the earlier segments. In each two-bar
            // pattern, "1" enemies fill bar 0 and bar 1 is empty.
            var bossPhase = Asset<BattlePhase>("BossFight").With("Boss", boss).With("Segments", new List<BattleSegment>
            {
                Segment(Pattern("BossEnemies", legend, BarCount.Two, Row("1"), Row("")), maxPlays: -1)
            });

            // The steps follow the order of this list: warm-up, enemies, lull, intermission, boss.
            return new List<BattleStep> { warmup, enemies, lull, intermission, bossPhase };
        }

        /// <summary>The audio, VFX and gameplay event configurators, each with a few mappings (the UI one is on the HUD).</summary>
        private static void BuildConfigurators()
        {
            // The holder starts inactive, so all three configurators are added and filled before
            // any of them wakes.
            var configurators = new GameObject("EventConfigurators");
            configurators.SetActive(false);

            // Each Sound call makes its own 0.3-second clip. Only coin, heal and bomb pass true
            // for UsePosition.
            configurators.AddComponent<AudioEventConfigurator>()
                .With("_responses", new List<AudioEventResponse>
                {
                    Sound(GameplayEventType.CoinCollected, "coin", true),
                    Sound(GameplayEventType.HealthPickedUp, "heal", true),
                    Sound(GameplayEventType.ComboChanged, "combo-tick"),
                    Sound(GameplayEventType.OrChargeChanged, "charge-tick"),
                    Sound(GameplayEventType.OrBombActivated, "bomb", true),
                    Sound(GameplayEventType.NegateActivated, "negate-start"),
                    Sound(GameplayEventType.NegateEnded, "negate-end"),
                    Sound(GameplayEventType.BossDamaged, "boss-hit"),
                    Sound(GameplayEventType.BossBlocked, "boss-block"),
                    Sound(GameplayEventType.BossDefeated, "boss-down")
                })
                .With("_bankResponses", new List<SfxBankResponse>
                {
                    Bank(GameplayEventType.HitAndRight, SfxType.Positive),
                    Bank(GameplayEventType.HitXorRight, SfxType.Positive),
                    Bank(GameplayEventType.HitAndWrong, SfxType.Negative),
                    Bank(GameplayEventType.HitXorWrong, SfxType.Negative),
                    Bank(GameplayEventType.PlayerDamaged, SfxType.Negative)
                });

            // One Sparks prefab with a ParticleSystem is shared by all four VFX responses.
            var sparks = GameObject.CreatePrefab("Sparks");
            sparks.AddComponent<ParticleSystem>();
            configurators.AddComponent<VFXEventConfigurator>().With("_responses", new List<VFXEventResponse>
            {
                new VFXEventResponse().With("EventType", GameplayEventType.EnemyDefeated).With("VFXPrefab", sparks),
                new VFXEventResponse().With("EventType", GameplayEventType.OrBombActivated).With("VFXPrefab", sparks),
                new VFXEventResponse().With("EventType", GameplayEventType.ContentSpawned).With("VFXPrefab", sparks),
                new VFXEventResponse().With("EventType", GameplayEventType.ContentDestroyed).With("VFXPrefab", sparks)
            });

            // The hurt effect lasts no bars and a half note. It multiplies the Spawning tempo
            // channel by 0.5 and turns on chromatic aberration and shake.
            var hurt = Asset<GameplayEffectConfig>("HurtEffect")
                .With("EffectId", "hurt").With("DurationBars", BarCount.None).With("DurationNotes", NoteValue.Half)
                .With("TempoModifiers", new List<ChannelModifier>
                {
                    new ChannelModifier().With("Channel", TempoChannel.Spawning).With("Multiplier", 0.5f)
                })
                .With("Visuals", new VisualOverrides { ChromaticAberrationEnabled = true, ShakeEnabled = true });
            // Only PlayerDamaged is mapped to a gameplay effect, and that effect is hurt.
            configurators.AddComponent<GameplayConfigurator>().With("_responses", new List<GameplayEventResponse>
            {
                new GameplayEventResponse().With("EventType", GameplayEventType.PlayerDamaged).With("Effect", hurt)
            });

            // This is the single activation that wakes all three configurators after their
            // responses are set.
            configurators.SetActive(true);
        }

        /// <summary>The UI event configurator sits on the HUD and reacts on its elements.</summary>
        private static void HudReactions(HUDScreen hud)
        {
            // Screen adds the UIDocument before it calls this setup, so GetComponent finds the
            // HUD's own document. Mappings match events by type-name strings and elements by name;
            // for example, "hp-binary" pulses on coins and shakes on damage.
            hud.gameObject.AddComponent<UIEventConfigurator>()
                .With("_uiDocument", hud.GetComponent<UIDocument>())
                .With("_mappings", new List<UIEventMapping>
                {
                    UiReaction("CoinCollectedEvent", UIReactionType.Pulse, "hp-binary"),
                    UiReaction("PlayerDamagedEvent", UIReactionType.Shake, "hp-binary"),
                    UiReaction("ComboChangedEvent", UIReactionType.Flash, "attack-and"),
                    UiReaction("NegateActivatedEvent", UIReactionType.Flash, "attack-negate")
                });
        }

        private static PlayerController PlayerPrefab()
        {
            // One PlayerConfig, with HitWindowZ set to 12, is shared by PlayerHealth and
            // PlayerController.
            var config = Asset<PlayerConfig>("PlayerConfig").With("HitWindowZ", 12f);
            var player = GameObject.CreatePrefab("Player");
            player.AddComponent<CapsuleCollider>();
            player.AddComponent<PlayerHealth>().With("_config", config);
            return player.AddComponent<PlayerController>().With("_config", config);
        }

        private static TubeRunner TubePrefab()
        {
            // The segment prefab and its TubeSegment are referenced by the config. The method
            // returns the TubeRunner component that the battle's "_tubePrefab" takes.
            var segment = GameObject.CreatePrefab("TubeSegment").AddComponent<TubeSegment>();
            var config = Asset<TubeConfig>("TubeConfig")
                .With("SegmentPrefab", segment)
                .With("WireframeMaterial", Placeholder<Material>("Wireframe"))
                .With("VisualConfig", Asset<TubeVisualConfig>("TubeVisuals"));
            return GameObject.CreatePrefab("Tube").AddComponent<TubeRunner>().With("Config", config);
        }

        private static GameObject BossPrefab()
        {
            // The GameObject is returned here, not the BossController, because BossConfig's
            // BossPrefab takes the object.
            var boss = GameObject.CreatePrefab("Boss");
            boss.AddComponent<BossController>();
            return boss;
        }

        /// <summary>Lane content: the component and a box collider on the root, a palette-coloured visual child to tile walls with.</summary>
        private static GameObject Content<T>(string name, Action<T> setup = null) where T : Component
        {
            // The root carries the collider and, further down, the content component. The "Visual"
            // child carries the mesh, a placeholder material named after the content, for example
            // "CoinMaterial", and a ColorApplier.
            var root = GameObject.CreatePrefab(name);
            root.AddComponent<BoxCollider>();
            var visual = GameObject.CreatePrefab("Visual");
            visual.transform.SetParent(root.transform);
            visual.AddComponent<MeshFilter>();
            var renderer = visual.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Placeholder<Material>(name + "Material");
            visual.AddComponent<ColorApplier>();
            // The content component is added after the visual child exists, so an EnemyContent can
            // be handed that child's renderer.
            var content = root.AddComponent<T>();
            // Only enemies get the renderer and the shared-name "Glitch" material, a new one per
            // call.
            if (content is EnemyContent enemy)
            {
                enemy.With("_renderer", renderer).With("_reflectedGlitchMaterial", Placeholder<Material>("Glitch"));
            }

            // Setup runs last, so it can set fields after the defaults above, as EnemyZero does
            // when it sets State to Zero.
            setup?.Invoke(content);
            return root;
        }

        /// <summary>
        /// The UIDocument and its view are added before the screen component of type T, and setup
        /// runs after both. The method returns the prefab GameObject, named, for example,
        /// "HUDScreen".
        /// </summary>
        private static GameObject Screen<T>(string view, Action<T> setup = null) where T : MonoBehaviour
        {
            var prefab = GameObject.CreatePrefab(view + "Screen");
            prefab.AddComponent<UIDocument>().visualTreeAsset = View(view);
            var screen = prefab.AddComponent<T>();
            setup?.Invoke(screen);
            return prefab;
        }

        /// <summary>
        /// The view path is built under the application's base directory, so "HUD" becomes
        /// &lt;base&gt;/Views/HUD.uxml.
        /// </summary>
        private static VisualTreeAsset View(string name)
            => VisualTreeAsset.FromFile(Path.Combine(AppContext.BaseDirectory, "Views", name + ".uxml"));

        /// <summary>A pattern of 8 sides, one row of cells per bar.</summary>
        private static SegmentConfig Pattern(string name, SpawnLegend legend, BarCount bars, params string[][] rows)
        {
            // The outer index of rows is the bar and the inner index is the side, and SetCell
            // takes them as side, then bar. For example, Row("c"), Row("h") sets sides 0 to 7 of
            // bar 0 to "c" and of bar 1 to "h". The number of bars written follows rows, not the
            // bars argument.
            var pattern = Asset<SegmentConfig>(name).With("Duration", bars).With("Legend", legend);
            for (var bar = 0; bar < rows.Length; bar++)
            {
                for (var side = 0; side < rows[bar].Length; side++)
                {
                    pattern.SetCell(side, bar, rows[bar][side]);
                }
            }

            return pattern;
        }

        /// <summary>The same cell in all eight lanes, so content meets the player in whichever lane it rides.</summary>
        private static string[] Row(string cell)
        {
            // An empty string fills all eight sides of an empty bar, as in Row("").
            var row = new string[8];
            Array.Fill(row, cell);
            return row;
        }

        private static BattleSegment Segment(SegmentConfig pattern, int maxPlays)
            => new BattleSegment().With("Pattern", pattern).With("MaxPlays", maxPlays);

        /// <summary>
        /// Entries default to FillMode.Single; the obstacle alone passes Wall.
        /// </summary>
        private static SpawnLegend.LegendEntry Entry(string id, GameObject prefab, FillMode fill = FillMode.Single)
            => new SpawnLegend.LegendEntry().With("Id", id).With("Prefab", prefab).With("Fill", fill);

        /// <summary>
        /// The portrait is a placeholder sprite named after the speaker. Enter and exit use the
        /// same animation.
        /// </summary>
        private static DialogueLine Line(string speaker, string text, SpeakerPosition position, DialogueAnimation animation)
            => new DialogueLine
            {
                Speaker = speaker, Text = text, Portrait = Placeholder<Sprite>(speaker), Position = position,
                EnterAnimation = animation, ExitAnimation = animation
            };

        /// <summary>
        /// Every call makes new clips: 60 seconds of music, a 0.3-second chime and buzz, and a
        /// 0.2-second typing sound.
        /// </summary>
        private static AudioConfig Audio(string name, string music)
            => Asset<AudioConfig>(name)
                .With("Music", Clip(music, 60f))
                .With("PositiveSfx", new List<AudioClip> { Clip("chime", 0.3f) })
                .With("NegativeSfx", new List<AudioClip> { Clip("buzz", 0.3f) })
                .With("TypingSound", Clip("typing", 0.2f));

        private static AudioEventResponse Sound(GameplayEventType type, string clip, bool usePosition = false)
            => new AudioEventResponse().With("EventType", type).With("Clip", Clip(clip, 0.3f)).With("UsePosition", usePosition);

        private static SfxBankResponse Bank(GameplayEventType type, SfxType sfx)
            => new SfxBankResponse().With("EventType", type).With("SfxType", sfx);

        private static UIEventMapping UiReaction(string eventName, UIReactionType reaction, string element)
            => new UIEventMapping().With("EventTypeName", eventName).With("ReactionType", reaction).With("UIElementName", element);

        /// <summary>
        /// The sample count is seconds times 44100, truncated to an int, so 0.3 gives 13230 and 60
        /// gives 2646000. The clip is mono at 44.1 kHz and is not streamed.
        /// </summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        /// <summary>Blank art: a sprite or a material on the placeholder shader.</summary>
        private static T Placeholder<T>(string name) where T : Object
        {
            // A Material gets the shared placeholder shader, and any other T gets a new Sprite.
            // Asking for a type that a Sprite cannot be cast to throws InvalidCastException.
            Object art = typeof(T) == typeof(Material) ? new Material(PlaceholderShader) : new Sprite();
            art.name = name;
            return (T)art;
        }

        private static T Asset<T>(string name) where T : ScriptableObject
        {
            // Each call creates a new instance even for a name used before. Sharing happens only
            // where one instance is kept, as with tips and legend.
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>A scene object woken only after its serialized fields are set, as the scene file gives them.</summary>
        private static T Spawn<T>(string name, Action<T> setup = null) where T : Component
        {
            // The object is deactivated before the component is added, so the component does not
            // wake on AddComponent.
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            setup?.Invoke(component);
            // The component wakes here, after setup has set its fields.
            gameObject.SetActive(true);
            return component;
        }

        /// <summary>
        /// Sets a serialized field, or the backing field of a [field: SerializeField] property, as
        /// Unity's loader does.
        /// </summary>
        public static T With<T>(this T target, string name, object value) where T : class
        {
            // The search walks from the runtime type up through its base types, so private fields
            // declared in a base class are found as well.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                // The plain field name is tried first, then the compiler's auto-property backing
                // field "<Name>k__BackingField".
                var field = type.GetField(name, InstanceFields) ?? type.GetField($"<{name}>k__BackingField", InstanceFields);
                if (field != null)
                {
                    // Reflection throws ArgumentException when the value does not fit the field's
                    // type.
                    field.SetValue(target, value);
                    // The target is returned so calls can chain, as in
                    // Asset<T>(...).With(...).With(...).
                    return target;
                }
            }

            // If no type in the chain has the field, the build fails here at once, so a misspelt
            // field name is never silently skipped.
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
