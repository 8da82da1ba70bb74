/// <summary>
/// Decides whether a registrant's licence key is genuine for a product.
/// </summary>
public static class LicenseValidator
{
	/// <summary>
	/// The scheme that makes a genuine key belongs to the vendor and is not part of these sources,
	/// so no key can be verified here and every serial is refused. Fails closed and never throws.
	/// </summary>
	public static bool smethod_1(string registrant, string licenseKey, string productCode)
	{
		return false;
	}
}
