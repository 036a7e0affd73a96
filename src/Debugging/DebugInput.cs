/*
 * An empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace _Project.Code.Gameplay.Debugging
{
	public class DebugInput : MonoBehaviour
	{
	}
}
