using UnityEngine;

namespace _Project.Code.Gameplay.Conductor
{
	/// <summary>
	/// Defines the global tempo structure for the game.
	/// Global musical settings for the game (tempo, time signature).
	/// </summary>
	[CreateAssetMenu(
		fileName = "ConductorConfig",
		menuName = "Config/Conductor/ConductorConfig")]
	public class ConductorConfig : ScriptableObject
	{
		[field: Header("Tempo")]
		[field: SerializeField, Range(30f, 300f)]
		public float BPM { get; private set; } = 120f;

		[field: Header("Time Signature")]
		[field: SerializeField, Range(1, 12)]
		public int BeatsPerMeasure { get; private set; } = 4;

		/// <summary>
		/// BeatUnit is not used by BeatDuration; the BPM counts beats whatever the beat unit.
		/// </summary>
		[field: SerializeField, Range(1, 16)]
		public int BeatUnit { get; private set; } = 4;

		/// <summary>
		/// 0 means straight timing; the value is only stored here.
		/// </summary>
		[field: Header("Feel")]
		[field: SerializeField, Range(0f, 1f)]
		public float SwingAmount { get; private set; } = 0f;

		/// <summary>
		/// seconds per beat
		/// </summary>
		public float BeatDuration => 60f / BPM;

		/// <summary>
		/// seconds per measure
		/// </summary>
		public float MeasureDuration => BeatDuration * BeatsPerMeasure;
	}
}
