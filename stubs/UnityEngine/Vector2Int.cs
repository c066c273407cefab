// Stand-in for Unity's engine: Vector2Int, a 2D vector of ints.
using System;

namespace UnityEngine
{
	public struct Vector2Int : IEquatable<Vector2Int>
	{
		public int x { get; set; }
		public int y { get; set; }

		public Vector2Int(int x, int y) { this.x = x; this.y = y; }

		public static Vector2Int zero => new Vector2Int(0, 0);

		public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);

		public bool Equals(Vector2Int other) => this == other;
		public override bool Equals(object other) => other is Vector2Int v && this == v;
		/// <summary>
		/// Seeded per process here; Unity's hash depends on x and y only.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => string.Format("({0}, {1})", x, y);
	}
}
