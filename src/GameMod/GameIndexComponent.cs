using UnityEngine;

namespace GameMod
{
	/// <summary>
	/// Carries an index on a spawned object (the goal star a flying star belongs to).
	/// </summary>
	public class GameIndexComponent : MonoBehaviour
	{
		public int gameId;
	}
}
