// Stand-in for the UniRx library: Unit, the value of a stream that carries no data.
using System;

namespace UniRx
{
	public struct Unit
	{
		public static readonly Unit Default = new Unit();

		public override bool Equals(object obj) { return obj is Unit; }
		public override int GetHashCode() { return 0; }
		public override string ToString() { return "()"; }
	}
}
