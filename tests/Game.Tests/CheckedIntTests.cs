using System.Reflection;
using Xunit;

/// <summary>The anti-tamper int: a masked value checked against an encrypted copy.</summary>
public class CheckedIntTests : SceneTest
{
	[Fact]
	public void KeepsItsValueSeesAChangeBehindItsBackAndFixesIt()
	{
		ZalnoviaCheckedInt coins = new ZalnoviaCheckedInt(120);
		Assert.Equal(120, coins.Value);
		coins.Value = -35;
		Assert.Equal(-35, coins.Value);
		Assert.True(coins.Valid);

		// A memory editor flips a bit of the masked value.
		FieldInfo masked = typeof(ZalnoviaCheckedInt).GetField("m_val", BindingFlags.Instance | BindingFlags.NonPublic);
		masked.SetValue(coins, (ulong)masked.GetValue(coins) ^ (1UL << 20));
		Assert.NotEqual(-35, coins.Value);
		Assert.False(coins.Valid);

		Assert.False(coins.CheckAndFix());
		Assert.Equal(-35, coins.Value);
		Assert.True(coins.CheckAndFix());
	}
}
