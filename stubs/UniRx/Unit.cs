// Stand-in for UniRx.Unit (UniRx): the value of an observable that only tells that something happened.
using System;

namespace UniRx
{
	[Serializable]
	public struct Unit : IEquatable<Unit>
	{
		public static readonly Unit Default = new Unit();

		public bool Equals(Unit other)
		{
			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is Unit;
		}

		public override int GetHashCode()
		{
			return 0;
		}
	}
}
