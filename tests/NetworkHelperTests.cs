/*
 * Checks the network helpers: mask-based route matching for both families, prefix-to-mask
 * conversion, the system IPv6 route table, IPv6 text validation, literal resolution with family
 * filters, and rounded-rectangle paths with chosen corners.
 */
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net;
using Xunit;

public class NetworkHelperTests
{
	[Fact]
	public void RouteMatchingUsesTheMask()
	{
		IPAddress mask24 = IPAddress.Parse("255.255.255.0");
		Assert.True(RouteMatcher.IsInNetwork(IPAddress.Parse("192.168.1.20"), IPAddress.Parse("192.168.1.0"), mask24));
		Assert.False(RouteMatcher.IsInNetwork(IPAddress.Parse("192.168.2.20"), IPAddress.Parse("192.168.1.0"), mask24));
		Assert.True(RouteMatcher.IsInNetwork(IPAddress.Parse("8.8.8.8"), IPAddress.Any, IPAddress.Any));
		// An IPv4 any network with an any mask matches every IPv4 address, but an IPv6 address
		// still fails because the families differ.
		Assert.False(RouteMatcher.IsInNetwork(IPAddress.Parse("::1"), IPAddress.Any, IPAddress.Any));
		Assert.True(RouteMatcher.IsInNetwork(IPAddress.Parse("2001:db8::5"), IPAddress.Parse("2001:db8::"), NetmaskConverter.PrefixToMask(32)));
		Assert.False(RouteMatcher.IsInNetwork(IPAddress.Parse("2001:db9::5"), IPAddress.Parse("2001:db8::"), NetmaskConverter.PrefixToMask(32)));
	}

	[Fact]
	public void PrefixBecomesSixteenByteMask()
	{
		// Prefix 24 sets three leading bytes to ff and the rest to zero, which prints as
		// ffff:ff00::.
		Assert.Equal(IPAddress.Parse("ffff:ff00::"), NetmaskConverter.PrefixToMask(24));
		Assert.Equal(IPAddress.IPv6Any, NetmaskConverter.PrefixToMask(0));
		Assert.Equal(IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff"), NetmaskConverter.PrefixToMask(128));
	}

	[Fact]
	public void RouteTableHoldsTheLoopbackRoute()
	{
		// Expects the host to hold the ::1/128 loopback route on interface index 1.
		Assert.Contains(NetworkInfoProvider.GetIpv6Routes(), route => route.GetDestination().Equals(IPAddress.IPv6Loopback) && route.GetPrefixLength() == 128 && route.GetInterfaceIndex() == 1);
	}

	[Fact]
	public void OnlyIpv6DnsServersAreAccepted()
	{
		Assert.True(IpValidator.IsIpv6Address("2001:4860:4860::8888"));
		Assert.False(IpValidator.IsIpv6Address("8.8.8.8"));
		Assert.False(IpValidator.IsIpv6Address("2001:::zz"));
	}

	[Fact]
	public void ResolverKeepsLiteralsAndFiltersFamilies()
	{
		Assert.Equal(new[] { IPAddress.Parse("10.0.0.1") }, DnsResolver.Resolve("10.0.0.1", true, false, false));
		// With these flags, an IPv6 literal is filtered out and the result is empty.
		Assert.Empty(DnsResolver.Resolve("::1", true, true, false));
	}

	[Fact]
	public void OnlyTheRequestedCornersAreRounded()
	{
		GraphicsPath none = RoundedPathFactory.Create(0, 0, 100, 40, 8, RoundedPathFactory.CornerStyle.None);
		// Without rounding, the path has only its four corner points.
		Assert.Equal(4, none.PathPoints.Distinct().Count());
		GraphicsPath left = RoundedPathFactory.Create(0, 0, 100, 40, 8, RoundedPathFactory.CornerStyle.Left);
		// Points one pixel inside the left corners fall outside the rounded arcs, while the same
		// points at the square right corners stay inside.
		Assert.False(left.IsVisible(1, 1));
		Assert.False(left.IsVisible(1, 38));
		Assert.True(left.IsVisible(98, 1));
		Assert.True(left.IsVisible(98, 38));
	}
}
