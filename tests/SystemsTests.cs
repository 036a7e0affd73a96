/*
 * Drives whole-system scenarios through the running scene: the conductor's beat events and tempo
 * channels, effects that combine tempo modifiers, volume overrides and camera shake, gameplay
 * event reactions, color palettes, section music and the tube runner. Sys gathers the shared
 * helpers; the tests find live services through it or the service locator, build config assets by
 * setting named fields, and play from the menu into battle with ToBattle. Time moves by single
 * engine steps or by waiting over many frames, and the asserts check the services' state or the
 * events recorded in between. The last test calls the mesh generator directly and needs no scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Example;
using _Project.Code.Gameplay.Audio;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Spawning;
using _Project.Code.Gameplay.Tube;
using _Project.Code.Gameplay.UI;
using _Project.Code.Gameplay.UI.Screens;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

namespace _Project.Code.Tests
{
    /// <summary>
    /// Looks services up by type on every access, so each read sees whichever instance the current
    /// scene holds.
    /// </summary>
    internal static class Sys
    {
        public static ConductorService Conductor => Object.FindAnyObjectByType<ConductorService>();
        public static EffectsService Effects => Object.FindAnyObjectByType<EffectsService>();
        /// <summary>
        /// The effects service's Volume profile is where effect overrides appear as components.
        /// </summary>
        public static VolumeProfile Profile => Effects.GetComponent<Volume>().profile;

        /// <summary>From the menu through prologue and cutscene; Continue begins the battle.</summary>
        public static void ToBattle(Action inPrologue = null)
        {
            Program.Submit();
            Program.Wait(1f);
            // The callback runs one second after Submit, while the prologue is playing.
            inPrologue?.Invoke();
            Program.Wait(2f);
            Program.Click("dialogue");
            Program.Wait(3f);
            Program.Click("dialogue");
            Program.Wait(9f);
            // The test fails here if the Continue button was not found.
            Assert.True(Program.Click("Continue"));
            Program.Wait(0.1f);
        }

        /// <summary>
        /// Creates a fresh instance and applies each named field value in the given order.
        /// </summary>
        public static T Asset<T>(params (string field, object value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            foreach (var (field, value) in fields) asset.With(field, value);
            return asset;
        }

        /// <summary>Five beats (a bar and a quarter) at half speed on the channel.</summary>
        public static GameplayEffectConfig Effect(string id, VisualOverrides visuals, TempoChannel channel) => Asset<GameplayEffectConfig>(
            ("EffectId", id), ("DurationBars", BarCount.One), ("DurationNotes", NoteValue.Quarter), ("Visuals", visuals),
            ("TempoModifiers", new List<ChannelModifier> { new ChannelModifier().With("Channel", channel).With("Multiplier", 0.5f) }));

        /// <summary>
        /// The returned object carries a component of T, which is how the legend tests tell coins
        /// from obstacles.
        /// </summary>
        public static GameObject Prefab<T>(string name) where T : Component => GameObject.CreatePrefab(name).AddComponent<T>().gameObject;

        public static SpawnLegend.LegendEntry Entry(string id, GameObject prefab) => new SpawnLegend.LegendEntry().With("Id", id).With("Prefab", prefab);

        /// <summary>
        /// Compares a channel's beats this frame with the unscaled beats, so 1 means untouched and
        /// 0.5 half speed; a frame must have advanced first, and every test steps or waits before
        /// reading it.
        /// </summary>
        public static float Ratio(TempoChannel channel) => Conductor.GetDeltaBeats(channel) / Conductor.DeltaBeats;

        /// <summary>
        /// -1 marks that no vignette component is in the profile.
        /// </summary>
        public static float Vignette => Profile.TryGet<WorkbenchVignette>(out var v) ? v.intensity.value : -1f;
    }

    public class SystemsJobTests
    {
        [Fact]
        public void Conductor_PublishesBeatsAndSubdivisions_ConvertsTime_AndScalesAChannelUntilItsModifierExpires()
        {
            Scene.Start();
            var conductor = Sys.Conductor;
            var beats = Scene.Record<BeatEvent>();
            var downbeats = Scene.Record<DownbeatEvent>();
            var notes = Scene.Record<NoteValueEvent>();
            // The first whole beat after the current position, the first one expected to be
            // published.
            var first = Mathf.FloorToInt(conductor.TotalBeats) + 1;

            // 2.6 s at two beats per second crosses five whole beats.
            Program.Wait(2.6f);

            Assert.Equal(Enumerable.Range(first, 5), beats.Select(b => b.TotalBeats));
            // Downbeats are exactly the published beats divisible by 4.
            Assert.Equal(beats.Where(b => b.TotalBeats % 4 == 0).Select(b => b.TotalBeats), downbeats.Select(d => d.TotalBeats));
            Assert.Contains(notes, n => n.NoteValue == NoteValue.Half && n.TotalBeats == first + 0.5f);
            // One bar of four beats at the default tempo takes 2 s.
            Assert.Equal(2f, conductor.ToSeconds(BarCount.One));

            conductor.AddModifier(TempoChannel.Spawning, new TempoModifier(0.5f, 2f));
            // One frame is needed before the channel ratio can be read.
            EngineLoop.Step(Program.FrameTime);
            Assert.Equal(0.5f, Sys.Ratio(TempoChannel.Spawning), 3);
            // A duration of 2 has run out after 1.1 s.
            Program.Wait(1.1f);
            Assert.Equal(1f, Sys.Ratio(TempoChannel.Spawning), 3);

            var changes = Scene.Record<ConductorConfigChangedEvent>();
            var slow = Sys.Asset<ConductorConfig>(("BPM", 60f), ("BeatsPerMeasure", 3));
            // Pushing applies at once, unlike a queued config, with a single change event; a
            // 3-beat bar at 60 BPM lasts 3 s.
            conductor.PushConfig(slow);
            Assert.Equal(slow, Assert.Single(changes).NewConfig);
            Assert.Equal(3f, conductor.ToSeconds(BarCount.One));
        }

        [Fact]
        public void Effect_SlowsItsChannel_FadesInItsVolume_ShakesTheCamera_ThenExpiresAndFadesOut()
        {
            Scene.Start();
            var effects = ServiceLocator.Get<IEffectsService>();
            var camera = Camera.main.transform;
            var rest = camera.localPosition;
            // Five beats at two per second makes this effect last 2.5 s.
            var config = Sys.Effect("slow", new VisualOverrides { VignetteEnabled = true, ShakeEnabled = true }, TempoChannel.Spawning);

            var id = effects.ApplyEffect(config);
            Program.Wait(0.25f);
            Assert.Equal(0.5f, Sys.Ratio(TempoChannel.Spawning), 3);
            Assert.Equal(0.4f, Sys.Vignette, 3);
            // Shake has moved the camera away from its resting position.
            Assert.NotEqual(rest, camera.localPosition);

            // At 2.55 s the effect's time is up and its modifier is gone.
            Program.Wait(2.3f);
            Assert.Equal(1f, Sys.Ratio(TempoChannel.Spawning), 3);
            // After the fade the effect, its vignette component and the camera offset are all
            // cleared.
            Program.Wait(0.3f);
            Assert.False(Sys.Effects.HasEffect(id));
            Assert.False(Sys.Profile.TryGet<WorkbenchVignette>(out _));
            Assert.Equal(rest, camera.localPosition);

            var byId = effects.ApplyEffect(config);
            Program.Wait(0.2f);
            // Removing early by id restores the camera and the channel at once, without a further
            // frame.
            effects.RemoveEffect(byId);
            Assert.Equal(rest, camera.localPosition);
            Assert.Equal(1f, Sys.Ratio(TempoChannel.Spawning), 3);
        }

        [Fact]
        public void GameplayEvents_PlayTheirSound_SpawnPooledVfx_PulseTheirElement_AndApplyTheirEffect()
        {
            Scene.Start();
            Sys.ToBattle();
            var spawned = Scene.Record<ContentSpawnedEvent>();
            var coins = Scene.Record<CoinCollectedEvent>();
            var damage = Scene.Record<PlayerDamagedEvent>();
            // The hp-binary element in the configurator's document is the one that pulses on
            // collection.
            var overlay = Object.FindAnyObjectByType<UIEventConfigurator>().GetComponent<UIDocument>().rootVisualElement.Q("hp-binary");

            Assert.True(Scene.Until(() => spawned.Count > 0));
            // A pooled particle system sits at the first spawned content's position.
            Assert.Contains(Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None), p => p.transform.position == spawned[0].Position);
            Assert.True(Scene.Until(() => coins.Count > 0));
            // "One shot audio" is the name Unity gives the temporary object of
            // AudioSource.PlayClipAtPoint, so the coin sound plays at the coin's position.
            Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None),
                s => s.gameObject.name == "One shot audio" && s.clip.name == "coin" && s.transform.position == coins[0].Position);
            Program.Wait(0.1f);
            // A scale above 1 shows the element is pulsing.
            Assert.True(overlay.style.scale.value.value.x > 1f);

            Assert.True(Scene.Until(() => damage.Count > 0));
            // The damage effect's half-speed modifier on Spawning shows only after a frame.
            EngineLoop.Step(Program.FrameTime);
            Assert.Equal(0.5f, Sys.Ratio(TempoChannel.Spawning), 3);
            Assert.True(Sys.Profile.TryGet<WorkbenchChromaticAberration>(out _));
        }

        [Fact]
        public void Palette_SetByTheBattle_RecolorsTheHudAndAppliers_AndNewSegmentsTakeALaterOne()
        {
            Scene.Start();
            var renderer = new GameObject("Lamp").AddComponent<MeshRenderer>();
            // The applier exists before the battle, so the battle palette must reach objects
            // already in the scene.
            renderer.gameObject.AddComponent<ColorApplier>().SetPrimaryRole(ColorRole.One);
            Sys.ToBattle();
            var colors = Object.FindAnyObjectByType<ColorService>();
            var hudAnd = Object.FindAnyObjectByType<HUDScreen>().GetComponent<UIDocument>().rootVisualElement.Q("attack-and");
            var block = new MaterialPropertyBlock();
            // Reads the tint the applier wrote into the renderer's property block rather than a
            // material.
            Color Tint() { renderer.GetPropertyBlock(block); return block.GetColor(Shader.PropertyToID("_TintColor")); }

            // Role One of the palette the battle sets.
            var battleOne = new Color(1f, 0.8f, 0.1f);
            Assert.Equal(battleOne, hudAnd.style.unityBackgroundImageTintColor.value);
            Assert.Equal(battleOne, Tint());

            var custom = Sys.Asset<ColorPalette>(("One", Color.green), ("Background", new Color(1f, 0.2f, 0.6f)), ("HDRIntensity", 3f));
            colors.SetPalette(custom);
            Assert.Equal(Color.green, hudAnd.style.unityBackgroundImageTintColor.value);
            Assert.Equal(Color.green, Tint());
            // 0.2 × 255 = 51 = 0x33 and 0.6 × 255 = 153 = 0x99, so the background is FF3399.
            Assert.Equal("FF3399", colors.GetColorHex(ColorRole.Background));
            // The HDR color scales RGB by HDRIntensity, 3, and keeps alpha at 1.
            Assert.Equal(new Color(0f, 3f, 0f), colors.GetHDRColor(ColorRole.One));
            var label = new Label();
            colors.ApplyColorToElement(label, ColorRole.One, true);
            Assert.Equal(Color.green, label.style.backgroundColor.value);

            var tube = ServiceLocator.Get<ITubeService>().ActiveTube;
            // The tube moves 25 units a second, so after one second any segment that already
            // existed sits below furthest - 24; only segments spawned after the palette change
            // pass the filter.
            var furthest = tube.GetActiveSegments().Max(s => s.StartZ);
            Program.Wait(1f);
            var fresh = tube.GetActiveSegments().Where(s => s.StartZ > furthest - 24f).ToList();
            Assert.NotEmpty(fresh);
            Assert.All(fresh, s =>
            {
                s.GetComponent<MeshRenderer>().GetPropertyBlock(block, 0);
                // New segments take the new palette's background as their fill tint.
                Assert.Equal(new Color(1f, 0.2f, 0.6f), block.GetColor(Shader.PropertyToID("_FillTint")));
            });
        }

        [Fact]
        public void Audio_PlaysEachSectionsMusic_LoopsTypingWhileALineTypes_AndPausesWithTheGame()
        {
            Scene.Start();
            var sources = Object.FindAnyObjectByType<AudioService>().GetComponentsInChildren<AudioSource>();
            // The child sources are used by position: music first, one-shot effects second, typing
            // third.
            AudioSource music = sources[0], typing = sources[2];
            Assert.True(music.isPlaying);
            Assert.Equal("menu-theme", music.clip.name);

            Sys.ToBattle(() =>
            {
                Assert.Equal("prologue-theme", music.clip.name);
                Assert.True(music.isPlaying);
                Assert.Equal("typing", typing.clip.name);
                Assert.True(typing.isPlaying);
                // Clicking through the line ends the typing loop at once.
                Program.Click("dialogue");
                Assert.False(typing.isPlaying);
            });
            Assert.Equal("battle-theme", music.clip.name);
            Assert.True(music.isPlaying);

            // Escape opens the pause menu, which stops the music until Resume.
            InputSystem.PressKey("escape");
            Program.Wait(0.1f);
            InputSystem.ReleaseKey("escape");
            Assert.False(music.isPlaying);
            Assert.True(Program.Click("Resume"));
            Program.Wait(0.1f);
            Assert.True(music.isPlaying);

            var audio = ServiceLocator.Get<IAudioService>();
            audio.PlayPositiveSfx();
            audio.PlayNegativeSfx();
            audio.PlaySfx(music.clip);
            // Positive and negative sounds and any given clip all play as one-shots on the second
            // source, in call order.
            Assert.Equal(new[] { "chime", "buzz", "battle-theme" }, sources[1].oneShots.Select(clip => clip.name));
        }

        [Fact]
        public void TubeStarter_ActivatesItsTubeAfterTwoSeconds_WhichRunsItsOwnSequenceWithoutContent()
        {
            Scene.Start();
            var legend = Sys.Asset<SpawnLegend>(("CoinEntry", Sys.Entry("c", Sys.Prefab<Coin>("Coin"))));
            // Both patterns hold a coin cell, so empty segments show the tube places no content.
            var patterns = new List<SegmentConfig> { Sys.Asset<SegmentConfig>(("Legend", legend)), Sys.Asset<SegmentConfig>(("Legend", legend)) };
            patterns.ForEach(p => p.SetCell(0, 0, "c"));
            var segment = Sys.Prefab<TubeSegment>("Segment").GetComponent<TubeSegment>();
            var config = Sys.Asset<TubeConfig>(("SegmentPrefab", segment), ("SegmentSequence", patterns));
            var tube = new GameObject("Tube").AddComponent<TubeRunner>().With("Config", config);
            var starter = new GameObject("Starter");
            // Adding a component to an inactive object delays its Awake and OnEnable, so _tube is
            // set before the starter's code runs.
            starter.SetActive(false);
            starter.AddComponent<TubeStarter>().With("_tube", tube).gameObject.SetActive(true);

            // The tube must still be inactive at 1.9 s and be the active tube by 2.1 s.
            Program.Wait(1.9f);
            Assert.False(tube.IsActive);
            Program.Wait(0.2f);
            Assert.Same(tube, ServiceLocator.Get<ITubeService>().ActiveTube);
            var segments = tube.GetActiveSegments().OrderBy(s => s.StartZ).ToList();
            var z = segments[5].StartZ;

            Program.Wait(1f);
            // The same segment has moved 25 units toward -z in one second.
            Assert.Equal(z - 25f, segments[5].StartZ, 1);
            segments = tube.GetActiveSegments().OrderBy(s => s.StartZ).ToList();
            // Neighbouring segments never share a pattern, and every pattern comes from the
            // configured sequence.
            Assert.All(segments.Zip(segments.Skip(1)), p => Assert.NotSame(p.First.SegmentConfig, p.Second.SegmentConfig));
            Assert.All(segments, s => Assert.Contains(s.SegmentConfig, patterns));
            Assert.All(segments, s => Assert.Empty(s.GetSpawnedContent()));
        }

        [Fact]
        public void TubeMesh_HasOneInwardFacingSubmeshPerSide_AndIsRebuiltForOtherSideCounts()
        {
            var mesh = TubeGenerator.GenerateTube(8, 5f, 10f, 5);
            // 8 sides × 5 lengthwise steps × 6 unshared vertices per quad = 240; each side's
            // submesh has 5 quads, so 10 triangles and 30 indices.
            Assert.Equal(240, mesh.vertices.Length);
            Assert.Equal(8, mesh.subMeshCount);
            for (var side = 0; side < 8; side++)
            {
                var triangles = mesh.GetTriangles(side);
                Assert.Equal(30, triangles.Length);
                // Side n spans angles n·45° to (n+1)·45°, so its middle is (n + 0.5) × π/4.
                var mid = (side + 0.5f) * Mathf.PI / 4f;
                foreach (var v in triangles)
                {
                    var p = mesh.vertices[v];
                    // Every vertex lies on the radius-5 circle.
                    Assert.Equal(5f, (float)Math.Sqrt(p.x * p.x + p.y * p.y), 3);
                    // Projected onto its side's middle direction, each vertex is past 4.5; a
                    // corner 22.5° off gives 5 cos 22.5° ≈ 4.62, so every vertex belongs to that
                    // side.
                    Assert.True(p.x * Mathf.Cos(mid) + p.y * Mathf.Sin(mid) > 4.5f);
                    // Normals point nearly straight back toward the axis, so the faces are seen
                    // from inside.
                    Assert.True(mesh.normals[v].x * Mathf.Cos(mid) + mesh.normals[v].y * Mathf.Sin(mid) < -0.99f);
                }
            }
            Assert.Equal(10f, mesh.bounds.max.z, 4);

            // Repopulating the same mesh with 4 sides and 2 steps gives 4 × 2 × 6 = 48 vertices.
            TubeGenerator.PopulateMesh(mesh, 4, 5f, 10f, 2);
            Assert.Equal(48, mesh.vertices.Length);
            Assert.Equal(4, mesh.subMeshCount);
        }
    }
}
