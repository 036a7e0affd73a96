/*
 * Holds one spawn pattern: a flat string grid of legend ids with one row per bar and one column
 * per tube side. It also holds the legend that resolves those ids and the strategies applied after
 * spawning. Cells are read and written by (side, bar), and OnValidate keeps Sides valid and the
 * array at Sides × bars. Coin lanes at the first and last bar are exposed as bit masks.
 */
using System.Collections.Generic;
using _Project.Code.Core.Services;
using _Project.Code.Core.Utilities;
using _Project.Code.Gameplay.Battle.Strategies;
using _Project.Code.Gameplay.Conductor;
using UnityEngine;

namespace _Project.Code.Gameplay.Spawning
{
    [CreateAssetMenu(fileName = "SegmentConfig", menuName = "Config/Tube/SegmentConfig")]
    public class SegmentConfig : ScriptableObject
    {
        [Header("Pattern Settings")]
        [field: SerializeField, Tooltip("Duration of this pattern in bars")]
        public BarCount Duration { get; private set; } = BarCount.One;

        [field: SerializeField, Tooltip("Whether this pattern can be rotated around the tube")]
        public bool AllowRotation { get; private set; } = true;

        public int DurationInBars => (int)Duration;

        [Header("Grid Dimensions")]
        [field: SerializeField, Tooltip("Valid: 4, 6, 8, 10, 12, 16")]
        public int Sides { get; private set; } = 8;

        [Header("Content")]
        [field: SerializeField]
        public SpawnLegend Legend { get; private set; }

        [SerializeField] private string[] _grid;

        /// <summary>
        /// Expected array length. For example, 8 sides and a Duration that casts to 4 give 32.
        /// </summary>
        public int GridSize => Sides * DurationInBars;

        [Header("Post-Spawn Strategies")]
        [field: SerializeField]
        public List<SegmentStrategy> Strategies { get; private set; } = new();

        /// <summary>
        /// The grid is row-major by bar, so with 8 sides, side 3 of bar 2 is index 2·8 + 3 = 19. A
        /// null grid, an out-of-range index or a null cell all read as an empty string.
        /// </summary>
        public string GetCell(int side, int bar)
        {
            var index = bar * Sides + side;

            if (_grid == null || index < 0 || index >= _grid.Length)
            {
                return string.Empty;
            }

            return _grid[index] ?? string.Empty;
        }

        /// <summary>
        /// Resizes first if the array no longer matches GridSize. Writes whose index falls outside
        /// the array are dropped.
        /// </summary>
        public void SetCell(int side, int bar, string legendId)
        {
            EnsureGridSize();
            var index = bar * Sides + side;

            if (index >= 0 && index < _grid.Length)
            {
                _grid[index] = legendId;
            }
        }

        /// <summary>
        /// Copies by flat index, so the overlapping prefix survives, but changing Sides moves cells
        /// between bars. For example, going from 8 to 6 sides puts old side 0 of bar 1 (index 8) at
        /// side 2 of bar 1.
        /// </summary>
        public void ResizeGrid()
        {
            var newGrid = new string[GridSize];

            if (_grid != null)
            {
                for (var i = 0; i < Mathf.Min(_grid.Length, newGrid.Length); i++)
                {
                    newGrid[i] = _grid[i];
                }
            }

            _grid = newGrid;
        }

        public void ClearGrid()
        {
            _grid = new string[GridSize];
        }

        public int GetFilledCellCount()
        {
            if (_grid == null)
            {
                return 0;
            }

            var count = 0;
            foreach (var cell in _grid)
            {
                if (!string.IsNullOrEmpty(cell))
                {
                    count++;
                }
            }

            return count;
        }

        public int GetCoinEntryLanes()
        {
            return GetCoinLanesAtBar(0);
        }

        public int GetCoinExitLanes()
        {
            return GetCoinLanesAtBar(DurationInBars - 1);
        }

        /// <summary>
        /// Sets bit n when side n holds a coin, so coins on sides 2 and 5 give 0b100100 = 36.
        /// Returns 0 when there is no legend.
        /// </summary>
        private int GetCoinLanesAtBar(int bar)
        {
            if (Legend == null)
            {
                return 0;
            }

            var lanes = 0;
            for (var side = 0; side < Sides; side++)
            {
                var legendId = GetCell(side, bar);

                if (!string.IsNullOrEmpty(legendId) && Legend.IsEntryCoin(legendId))
                {
                    lanes |= 1 << side;
                }
            }

            return lanes;
        }

        private void EnsureGridSize()
        {
            if (_grid == null || _grid.Length != GridSize)
            {
                ResizeGrid();
            }
        }

        /// <summary>
        /// A side count that TubeGeometry rejects is replaced by its clamped value before the grid
        /// is resized to match.
        /// </summary>
        private void OnValidate()
        {
            if (!TubeGeometry.IsValidSideCount(Sides))
            {
                Sides = TubeGeometry.ClampToValid(Sides);
            }

            if (_grid == null || _grid.Length != GridSize)
            {
                ResizeGrid();
            }
        }
    }
}
