/*
 * Holds the designer-edited settings for one tube section as a Unity asset: mesh shape, rotation
 * and travel timing in bars, spawn and despawn distances, pooling sizes, the segment prefab and an
 * ordered list of segment configs. Each value is a serialized backing field behind a property with
 * a private setter, so outside code can only read it. GetSegmentAt maps an ever-growing segment
 * index onto that list, wrapping around when looping is on. OnValidate corrects the side count
 * whenever the asset is edited.
 */
using System.Collections.Generic;
using _Project.Code.Core.Utilities;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Spawning;
using UnityEngine;

namespace _Project.Code.Gameplay.Tube
{
    /// <summary>
    /// Configuration for a tube scene. Defines visual geometry, timing, and content.
    /// Multiple instances can exist for different game sections.
    /// </summary>
    [CreateAssetMenu(fileName = "TubeConfig", menuName = "Config/Tube/TubeConfig")]
    public class TubeConfig : ScriptableObject
    {
        // ========== Visual Geometry ==========

        [Header("Visual Geometry")]
        [field: SerializeField, Tooltip("Valid: 4, 6, 8, 10, 12, 16")]
        public int Sides { get; private set; } = 8;

        [field: SerializeField]
        public float Radius { get; private set; } = 5f;

        [field: SerializeField]
        public float SegmentLength { get; private set; } = 10f;

        [field: SerializeField]
        public int RingsPerSegment { get; private set; } = 5;

        [field: SerializeField]
        public Material WireframeMaterial { get; private set; }

        [field: SerializeField, Tooltip("Per-lane material configuration based on content type")]
        public TubeVisualConfig VisualConfig { get; private set; }

        [field: SerializeField, Tooltip("Time for full tube rotation (None = no rotation)")]
        public BarCount RotationPeriod { get; private set; }

        // ========== Timing ==========

        [Header("Timing (Rhythmic)")]
        [field: SerializeField, Tooltip("Time for content to travel from spawn to player")]
        public BarCount TravelTime { get; private set; } = BarCount.Two;

        // ========== Spawn/Despawn Distances ==========

        [Header("Spawn/Despawn Distances")]
        [field: SerializeField]
        public float SpawnDistance { get; private set; } = 100f;

        [field: SerializeField]
        public float DespawnDistance { get; private set; } = 10f;

        // ========== Camera/Visibility ==========

        [Header("Camera Visibility")]
        [field: SerializeField, Tooltip("How far down the tube is visible/playable from camera")]
        public float VisibleDepth { get; private set; } = 25f;

        // ========== Content ==========

        [Header("Segment Sequence")]
        [field: SerializeField]
        public List<SegmentConfig> SegmentSequence { get; private set; } = new List<SegmentConfig>();

        [field: SerializeField]
        public bool LoopSequence { get; private set; } = true;

        // ========== Pooling ==========

        [Header("Pooling")]
        [field: SerializeField]
        public int InitialPoolSize { get; private set; } = 15;

        [field: SerializeField]
        public int MaxPoolSize { get; private set; } = 30;

        // ========== Prefabs ==========

        [field: SerializeField]
        public TubeSegment SegmentPrefab { get; private set; }

        // ========== Methods ==========

        public SegmentConfig GetSegmentAt(int index)
        {
            // A null or empty sequence yields null for any index, whether or not looping is on, so
            // callers must handle a null segment.
            if (SegmentSequence == null || SegmentSequence.Count == 0)
            {
                return null;
            }

            // The index must be non-negative, because C# % keeps the sign of the dividend. With 3
            // entries, index 7 gives 7 % 3 = 1, the second entry.
            if (LoopSequence)
            {
                return SegmentSequence[index % SegmentSequence.Count];
            }

            // Without looping, an index at or past Count returns null and marks the end of the
            // sequence. For example, 3 entries and index 3 give null.
            if (index >= SegmentSequence.Count)
            {
                return null;
            }

            return SegmentSequence[index];
        }

        /// <summary>
        /// Runs in the editor when the asset loads or a field changes. A side count that
        /// TubeGeometry rejects is replaced by the value ClampToValid returns, so the asset keeps
        /// an accepted count.
        /// </summary>
        private void OnValidate()
        {
            if (!TubeGeometry.IsValidSideCount(Sides))
            {
                Sides = TubeGeometry.ClampToValid(Sides);
            }
        }
    }
}
