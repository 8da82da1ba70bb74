using System.Net.NetworkInformation;
using System.Reflection;
using Xunit;

public class NetworkStateTests
{
	[Fact]
	public void FirstCallTakesBaselineAndADifferentAdapterSetIsAChange()
	{
		FieldInfo snapshot = typeof(NetworkState).GetField("activeInterfaces", BindingFlags.NonPublic | BindingFlags.Static);
		snapshot.SetValue(null, null);
		Assert.False(NetworkState.IsNetworkChanged(true));
		Assert.False(NetworkState.IsNetworkChanged(true));
		NetworkInterface[] current = (NetworkInterface[])snapshot.GetValue(null);
		if (current.Length > 0)
		{
			snapshot.SetValue(null, new NetworkInterface[0]);
			Assert.True(NetworkState.IsNetworkChanged(true));
		}
	}
}
