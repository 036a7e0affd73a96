/*
 * Holds the ordered list of sections that make up a run, edited in the Inspector and read through
 * a read-only view or by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Code.Gameplay.Sections
{
    [CreateAssetMenu(fileName = "RunConfig", menuName = "Config/Run Config")]
    public class RunConfig : ScriptableObject
    {
        [SerializeField] private List<GameSection> _sections = new();

        public IReadOnlyList<GameSection> Sections => _sections;
        public int SectionCount => _sections.Count;

        /// <summary>
        /// There is no bounds check, so an index outside 0..SectionCount-1 throws from the list
        /// indexer.
        /// </summary>
        public GameSection GetSection(int index)
        {
            return _sections[index];
        }
    }
}
