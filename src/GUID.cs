using System;
using UnityEngine;

/// <summary>
/// An identifier that the server gives an offer, kept as its text in the OfferBundle asset and sent back to the server
/// with a claim. Two GUIDs are equal when their text is, without regard to case.
/// </summary>
[Serializable]
public class GUID : IEquatable<GUID>
{
	[SerializeField] private string m_value = string.Empty;

	public GUID()
	{
	}

	public GUID(string value)
	{
		m_value = value ?? string.Empty;
	}

	public bool Equals(GUID other)
	{
		return !ReferenceEquals(other, null) && string.Equals(m_value, other.m_value, StringComparison.OrdinalIgnoreCase);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as GUID);
	}

	public override int GetHashCode()
	{
		return m_value.ToLowerInvariant().GetHashCode();
	}

	public static bool operator ==(GUID a, GUID b)
	{
		return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
	}

	public static bool operator !=(GUID a, GUID b)
	{
		return !(a == b);
	}

	public override string ToString()
	{
		return m_value;
	}
}
