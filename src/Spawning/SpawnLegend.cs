/*
 * Maps the short ids used in pattern grids to prefabs and editor display settings. A built-in coin
 * entry is checked before the custom list. The custom list is searched through an id-to-index
 * dictionary that is built on first lookup and discarded whenever the asset is enabled or
 * validated. Ids are classed as coin or hazard by the components on their prefabs.
 */
using System.Collections.Generic;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Services;
using UnityEngine;

namespace _Project.Code.Gameplay.Spawning
{
    [CreateAssetMenu(fileName = "SpawnLegend", menuName = "Config/Spawning/SpawnLegend")]
    public class SpawnLegend : ScriptableObject
    {
        [System.Serializable]
        public class LegendEntry
        {
            [field: SerializeField] public string Id { get; private set; }
            [field: SerializeField] public GameObject Prefab { get; private set; }
            [field: SerializeField] public Sprite EditorIcon { get; private set; }
            [field: SerializeField] public Color EditorColor { get; private set; } = Color.white;
            [field: SerializeField, Tooltip("Single = one at center, Wall = fill across lane width")]
            public FillMode Fill { get; private set; }
        }

        [Header("Built-in Entries")]
        [field: SerializeField, Tooltip("Coin entry for marking the intended path. Always available in palette.")]
        public LegendEntry CoinEntry { get; private set; }

        [Header("Custom Entries")]
        [field: SerializeField] public List<LegendEntry> Entries { get; private set; } = new();

        public int EntryCount => Entries.Count;

        private Dictionary<string, int> _idToIndex;
        private bool _isIndexed;

        public LegendEntry GetEntry(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (CoinEntry != null && CoinEntry.Id == id)
            {
                return CoinEntry;
            }

            var index = GetEntryIndex(id);
            return index < 0 ? null : Entries[index];
        }

        public LegendEntry GetEntryByIndex(int index)
        {
            if (index < 0 || index >= Entries.Count)
            {
                return null;
            }

            return Entries[index];
        }

        /// <summary>
        /// Covers only the custom entries, so the coin entry's id gives -1 unless a custom entry
        /// shares it.
        /// </summary>
        public int GetEntryIndex(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return -1;
            }

            EnsureIndexed();
            return _idToIndex.TryGetValue(id, out var index) ? index : -1;
        }

        public bool HasEntry(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (CoinEntry != null && CoinEntry.Id == id)
            {
                return true;
            }

            return GetEntryIndex(id) >= 0;
        }

        /// <summary>
        /// True only when the resolved entry's prefab has a component implementing IHazard. Unknown
        /// ids and entries without a prefab return false.
        /// </summary>
        public bool IsEntryDangerous(string id)
        {
            var entry = GetEntry(id);
            if (entry?.Prefab == null)
            {
                return false;
            }

            return entry.Prefab.TryGetComponent<IHazard>(out _);
        }

        /// <summary>
        /// The coin entry counts by id alone, whatever its prefab. Other entries count when their
        /// prefab has an ICoin component.
        /// </summary>
        public bool IsEntryCoin(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (CoinEntry != null && CoinEntry.Id == id)
            {
                return true;
            }

            var entry = GetEntry(id);
            if (entry?.Prefab == null)
            {
                return false;
            }

            return entry.Prefab.TryGetComponent<ICoin>(out _);
        }

        /// <summary>
        /// Entries with empty ids are left out. For a repeated id the later entry wins, because its
        /// index overwrites the earlier one.
        /// </summary>
        private void EnsureIndexed()
        {
            if (_isIndexed)
            {
                return;
            }

            _idToIndex = new Dictionary<string, int>(Entries.Count);

            for (var i = 0; i < Entries.Count; i++)
            {
                if (!string.IsNullOrEmpty(Entries[i].Id))
                {
                    _idToIndex[Entries[i].Id] = i;
                }
            }

            _isIndexed = true;
        }

        /// <summary>
        /// Clearing the flag makes the next lookup rebuild the index, so Inspector edits and
        /// reloads are picked up.
        /// </summary>
        private void OnEnable()
        {
            _isIndexed = false;
        }

        private void OnValidate()
        {
            _isIndexed = false;
        }
    }
}
