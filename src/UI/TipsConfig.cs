/*
 * Holds an editable list of tip strings plus a typing speed, and returns one tip picked uniformly
 * at random, or an empty string when the list is null or empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Code.Gameplay.UI
{
    [CreateAssetMenu(fileName = "TipsConfig", menuName = "Config/UI/TipsConfig")]
    public class TipsConfig : ScriptableObject
    {
        [field: SerializeField] public List<string> Tips { get; private set; } = new List<string>();
        [field: SerializeField] public float CharactersPerSecond { get; private set; } = 30f;

        public string GetRandomTip()
        {
            if (Tips == null || Tips.Count == 0) return "";
            // The int overload of Random.Range excludes its upper bound, so the index runs from 0
            // to Count - 1.
            return Tips[UnityEngine.Random.Range(0, Tips.Count)];
        }
    }
}
