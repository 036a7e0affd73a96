/*
 * Tracks musical time from frame delta time and the current config's tempo, and publishes beat,
 * downbeat and subdivision events on the event bus. Each Update advances a running beat total and
 * the position within the measure, wraps measures and applies any queued configs that are due,
 * announces every whole beat and sub-beat crossed during the frame, then drops expired tempo
 * modifiers. Conversion helpers turn bars, beats and note values into beats or seconds at the
 * current tempo. Tempo modifiers are kept per channel and multiplied together; they scale only
 * what GetDeltaBeats returns, not the conductor's own clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;

namespace _Project.Code.Gameplay.Conductor
{
    public class ConductorService : MonoBehaviourService<IConductor>, IConductor
    {
        [SerializeField] private ConductorConfig _defaultConfig;

        /// <summary>
        /// Configs wait here in insertion order and only the head is checked, so a config queued
        /// for a later measure ahead of an earlier one also holds the earlier one back until its
        /// own measure comes.
        /// </summary>
        private readonly Queue<QueuedConfig> _queuedConfigs = new();
        private IEventBus _eventBus;

        private ConductorConfig _currentConfig;
        /// <summary>
        /// _totalBeats counts beats since start and never wraps; _currentBeat is the position
        /// inside the current measure, kept below BeatsPerMeasure by Update.
        /// </summary>
        private float _totalBeats;
        private float _currentBeat;
        private int _currentMeasure;
        /// <summary>
        /// Starts at -1; Update only ever publishes beats strictly after
        /// the previous total, so beat 0 itself is never announced from a clean start.
        /// </summary>
        private int _lastFiredBeat = -1;
        /// <summary>
        /// Holds the last published subdivision index for each note value; a missing key reads as
        /// 0.
        /// </summary>
        private readonly Dictionary<NoteValue, int> _lastFiredSubdivision = new();

        private readonly Dictionary<TempoChannel, List<TempoModifier>> _modifiers = new();
        /// <summary>
        /// Only ever increases, so modifier ids are unique within one service instance.
        /// </summary>
        private int _nextModifierId;

        public ConductorConfig CurrentConfig => _currentConfig;
        public float CurrentBeat => _currentBeat;
        public int CurrentMeasure => _currentMeasure;
        public float TotalBeats => _totalBeats;
        /// <summary>
        /// BPM falls back to 120 without a config; BeatDuration is 60/BPM seconds, for example 0.5
        /// s at 120 BPM.
        /// </summary>
        public float BPM => _currentConfig != null ? _currentConfig.BPM : 120f;
        public float BeatDuration => 60f / BPM;
        public float MeasureDuration => BeatDuration * (_currentConfig?.BeatsPerMeasure ?? 4);
        /// <summary>
        /// For example, a 1/60 s frame at 120 BPM advances 0.0333 beats.
        /// </summary>
        public float DeltaBeats => Time.deltaTime / BeatDuration;

        public override UniTask InitializeAsync()
        {
            _eventBus = ServiceLocator.Get<IEventBus>();
            _currentConfig = _defaultConfig;

            if (_currentConfig == null)
            {
                Debug.LogWarning("[ConductorService] No default config assigned. Creating runtime default.");
                _currentConfig = ScriptableObject.CreateInstance<ConductorConfig>();
            }

            // Every channel gets an empty list up front, so later lookups find one.
            foreach (TempoChannel channel in Enum.GetValues(typeof(TempoChannel)))
            {
                _modifiers[channel] = new List<TempoModifier>();
            }

            return UniTask.CompletedTask;
        }

        private void Update()
        {
            if (_currentConfig == null) return;

            // The total before advancing is kept so the event checks can tell which boundaries
            // this frame crossed.
            float deltaBeats = DeltaBeats;
            float previousBeats = _totalBeats;
            _totalBeats += deltaBeats;
            _currentBeat += deltaBeats;

            // This is a loop rather than a single check because a long frame can span several
            // measures; each wrap checks the queue, and a newly applied config's BeatsPerMeasure
            // is used for the next comparison.
            while (_currentBeat >= _currentConfig.BeatsPerMeasure)
            {
                _currentBeat -= _currentConfig.BeatsPerMeasure;
                _currentMeasure++;
                CheckQueuedConfigs();
            }

            // Beat events are worked out from the running totals, separately from the measure
            // wrapping above.
            CheckBeatEvents(previousBeats, _totalBeats);
            ExpireModifiers();
        }

        private void CheckBeatEvents(float previousBeats, float currentBeats)
        {
            int previousBeat = Mathf.FloorToInt(previousBeats);
            int currentBeat = Mathf.FloorToInt(currentBeats);

            // Each whole beat in the range (previous, current] is published once; a frame going
            // from 3.9 to 5.1 publishes beats 4 and 5.
            for (int beatNum = previousBeat + 1; beatNum <= currentBeat; beatNum++)
            {
                if (beatNum != _lastFiredBeat)
                {
                    _lastFiredBeat = beatNum;
                    // Beat and measure numbers are derived from the running total using the
                    // current meter. For example, beat 10 with four beats per measure is beat 2 of
                    // measure 2. After a meter change, the new value is applied to the whole
                    // count.
                    int beatInMeasure = beatNum % _currentConfig.BeatsPerMeasure;
                    int measureNum = beatNum / _currentConfig.BeatsPerMeasure;

                    _eventBus.Publish(new BeatEvent
                    {
                        BeatInMeasure = beatInMeasure,
                        Measure = measureNum,
                        TotalBeats = beatNum
                    });

                    if (beatInMeasure == 0)
                    {
                        _eventBus.Publish(new DownbeatEvent
                        {
                            Measure = measureNum,
                            TotalBeats = beatNum
                        });
                    }
                }
            }

            // Only these four note values are checked here, so triplet subdivisions are never
            // published.
            CheckNoteValueEvents(previousBeats, currentBeats, NoteValue.Half);
            CheckNoteValueEvents(previousBeats, currentBeats, NoteValue.Quarter);
            CheckNoteValueEvents(previousBeats, currentBeats, NoteValue.Eighth);
            CheckNoteValueEvents(previousBeats, currentBeats, NoteValue.Sixteenth);
        }

        private void CheckNoteValueEvents(float previousBeats, float currentBeats, NoteValue noteValue)
        {
            int subdivisions = GetSubdivisionsPerBeat(noteValue);
            // Values that map to a single subdivision per beat return here, since their ticks are
            // already the beat events.
            if (subdivisions <= 1) return;

            // Multiplying by subdivisions turns beats into sub-beat indices. For example, Half (2
            // per beat) going from 1.4 to 1.6 beats moves from 2.8 to 3.2, so index 3 is published
            // with TotalBeats 1.5.
            int previousSubdivision = Mathf.FloorToInt(previousBeats * subdivisions);
            int currentSubdivision = Mathf.FloorToInt(currentBeats * subdivisions);

            _lastFiredSubdivision.TryGetValue(noteValue, out int lastFired);

            for (int subNum = previousSubdivision + 1; subNum <= currentSubdivision; subNum++)
            {
                // Indices that fall exactly on a beat are skipped because the beat event already
                // covers them; index 4 of Half is beat 2.
                bool isOnBeat = subNum % subdivisions == 0;
                if (!isOnBeat && subNum != lastFired)
                {
                    _lastFiredSubdivision[noteValue] = subNum;
                    lastFired = subNum;

                    _eventBus.Publish(new NoteValueEvent
                    {
                        NoteValue = noteValue,
                        SubdivisionIndex = subNum,
                        TotalBeats = (float)subNum / subdivisions
                    });
                }
            }
        }

        private int GetSubdivisionsPerBeat(NoteValue noteValue)
        {
            return noteValue switch
            {
                NoteValue.Half => 2,
                NoteValue.Quarter => 4,
                NoteValue.Eighth => 8,
                NoteValue.Sixteenth => 16,
                NoteValue.TripletQuarter => 3,
                NoteValue.TripletEighth => 6,
                _ => 1
            };
        }

        private void CheckQueuedConfigs()
        {
            // Applies, in queue order, every config at the head whose target measure has been
            // reached, including targets already past, so the last one applied wins.
            while (_queuedConfigs.Count > 0 && _queuedConfigs.Peek().AtMeasure <= _currentMeasure)
            {
                var queued = _queuedConfigs.Dequeue();
                ApplyConfig(queued.Config);
            }
        }

        /// <summary>
        /// Every change publishes both the previous and the new config, so listeners can react to
        /// shifts in tempo or meter.
        /// </summary>
        private void ApplyConfig(ConductorConfig newConfig)
        {
            var previousConfig = _currentConfig;
            _currentConfig = newConfig;

            _eventBus.Publish(new ConductorConfigChangedEvent
            {
                PreviousConfig = previousConfig,
                NewConfig = newConfig
            });
        }

        #region Time Utilities

        public float BeatsToSeconds(float beats) => beats * BeatDuration;
        public float SecondsToBeats(float seconds) => seconds / BeatDuration;

        public float ToBeats(BarCount bars)
        {
            // BarCount.None returns zero without reading the current config.
            if (bars == BarCount.None) return 0f;
            // Bars are multiplied by the current meter; 2 bars at four beats per measure is 8
            // beats.
            return (int)bars * _currentConfig.BeatsPerMeasure;
        }

        public float ToBeats(BeatCount beats) => (int)beats;

        /// <summary>
        /// Note values are treated as fractions of a bar, so at four beats per measure a
        /// DottedQuarter is 3/8 × 4 = 1.5 beats; any value not listed counts as a whole bar.
        /// </summary>
        public float ToBeats(NoteValue note) => NoteValueToBarFraction(note) * _currentConfig.BeatsPerMeasure;

        public float ToSeconds(BarCount bars) => BeatsToSeconds(ToBeats(bars));
        public float ToSeconds(BeatCount beats) => BeatsToSeconds(ToBeats(beats));
        public float ToSeconds(NoteValue note) => BeatsToSeconds(ToBeats(note));

        private float NoteValueToBarFraction(NoteValue note)
        {
            return note switch
            {
                NoteValue.Whole => 1f,
                NoteValue.Half => 1f / 2,
                NoteValue.Quarter => 1f / 4,
                NoteValue.Eighth => 1f / 8,
                NoteValue.Sixteenth => 1f / 16,
                NoteValue.TripletHalf => 1f / 3,
                NoteValue.TripletQuarter => 1f / 6,
                NoteValue.TripletEighth => 1f / 12,
                NoteValue.DottedHalf => 3f / 4,
                NoteValue.DottedQuarter => 3f / 8,
                NoteValue.DottedEighth => 3f / 16,
                _ => 1f
            };
        }

        #endregion

        #region Queries

        /// <summary>
        /// PushConfig applies at once, even mid-measure, while QueueConfig waits for a measure wrap
        /// at or after the target.
        /// </summary>
        public void PushConfig(ConductorConfig config)
        {
            if (config == null)
            {
                Debug.LogWarning("[ConductorService] Cannot push null config.");
                return;
            }

            ApplyConfig(config);
        }

        /// <summary>
        /// atMeasure is compared with CurrentMeasure, which counts measure wraps since start.
        /// </summary>
        public void QueueConfig(ConductorConfig config, int atMeasure)
        {
            if (config == null)
            {
                Debug.LogWarning("[ConductorService] Cannot queue null config.");
                return;
            }

            _queuedConfigs.Enqueue(new QueuedConfig
            {
                Config = config,
                AtMeasure = atMeasure
            });
        }

        /// <summary>
        /// Returns the distance to the nearest whole beat, in beats: 0 on the beat and 0.5 halfway
        /// between beats; a total of 7.8 gives 0.2.
        /// </summary>
        public float GetBeatProximity()
        {
            float fractional = _totalBeats - Mathf.Floor(_totalBeats);
            return fractional <= 0.5f ? fractional : 1f - fractional;
        }

        public float GetNoteValueProximity(NoteValue noteValue)
        {
            int subdivisions = GetSubdivisionsPerBeat(noteValue);
            // The result is measured in sub-beats rather than beats, so for Half a value of 0.5 is
            // a quarter beat away. A mapping of 1 gives the same result as GetBeatProximity.
            if (subdivisions <= 0) return 1f;

            float scaledBeats = _totalBeats * subdivisions;
            float fractional = scaledBeats - Mathf.Floor(scaledBeats);
            return fractional <= 0.5f ? fractional : 1f - fractional;
        }

        #endregion

        #region Secondary Tempos

        /// <summary>
        /// The Global multiplier applies to every channel; a global 0.5 with a channel 2 leaves the
        /// base delta unchanged.
        /// </summary>
        public float GetDeltaBeats(TempoChannel channel)
        {
            float baseDelta = DeltaBeats;
            float globalMultiplier = GetMultiplier(TempoChannel.Global);

            if (channel == TempoChannel.Global)
                return baseDelta * globalMultiplier;

            float channelMultiplier = GetMultiplier(channel);
            return baseDelta * globalMultiplier * channelMultiplier;
        }

        /// <summary>
        /// Returns the product of all multipliers on the channel, or 1 for an empty or unknown
        /// channel; priority order has no effect on the product.
        /// </summary>
        public float GetMultiplier(TempoChannel channel)
        {
            if (!_modifiers.TryGetValue(channel, out var mods) || mods.Count == 0)
                return 1f;

            float combined = 1f;
            foreach (var mod in mods)
            {
                combined *= mod.Multiplier;
            }

            return combined;
        }

        public string AddModifier(TempoChannel channel, TempoModifier modifier)
        {
            // Id and StartBeat are stamped on the passed object here, so the duration counts from
            // the current total beat.
            modifier.Id = $"mod_{_nextModifierId++}";
            modifier.StartBeat = _totalBeats;

            if (!_modifiers.ContainsKey(channel))
            {
                _modifiers[channel] = new List<TempoModifier>();
            }

            _modifiers[channel].Add(modifier);
            // The list is re-sorted by descending priority after every add; OrderByDescending is
            // stable, so equal priorities keep their insertion order.
            _modifiers[channel] = _modifiers[channel].OrderByDescending(m => m.Priority).ToList();

            return modifier.Id;
        }

        /// <summary>
        /// Every channel is searched because an id does not record its channel; an unknown id
        /// removes nothing.
        /// </summary>
        public void RemoveModifier(string modifierId)
        {
            foreach (var list in _modifiers.Values)
            {
                list.RemoveAll(m => m.Id == modifierId);
            }
        }

        /// <summary>
        /// Removes every modifier with a matching source from all channels; a null sourceId matches
        /// modifiers that have no source.
        /// </summary>
        public void RemoveModifiersBySource(string sourceId)
        {
            foreach (var list in _modifiers.Values)
            {
                list.RemoveAll(m => m.SourceId == sourceId);
            }
        }

        public void ClearChannel(TempoChannel channel)
        {
            if (_modifiers.TryGetValue(channel, out var list))
            {
                list.Clear();
            }
        }

        private void ExpireModifiers()
        {
            foreach (var list in _modifiers.Values)
            {
                // A modifier added at total beat 10 with a duration of 4 is removed in the first
                // Update where the total reaches 14; permanent ones stay until they are removed
                // explicitly.
                list.RemoveAll(m => !m.IsPermanent && _totalBeats >= m.StartBeat + m.DurationBeats);
            }
        }

        #endregion

        /// <summary>
        /// Only pending configs are cleared; modifiers and beat counters are left as they are.
        /// </summary>
        public override void Dispose()
        {
            _queuedConfigs.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Pairs a config with the measure at which CheckQueuedConfigs applies it.
        /// </summary>
        private struct QueuedConfig
        {
            public ConductorConfig Config;
            public int AtMeasure;
        }
    }
}
