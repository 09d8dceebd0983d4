using System;
using ProtoBuf;

namespace GameModel
{
	/// <summary>
	/// A grid point of a level. A value type, so it compares and hashes by its coordinates.
	/// </summary>
	[ProtoContract]
	public struct Point : IEquatable<Point>
	{
		[ProtoMember(100)]
		public int X;

		[ProtoMember(200)]
		public int Y;

		public Point(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		public bool Equals(Point other)
		{
			return this.X == other.X && this.Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is Point && Equals((Point) obj);
		}

		public override int GetHashCode()
		{
			return (this.X * 397) ^ this.Y;
		}

		public static bool operator ==(Point a, Point b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Point a, Point b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return "(" + this.X + ", " + this.Y + ")";
		}
	}
}
