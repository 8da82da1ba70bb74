/// <summary>
/// Start-up step that runs before the connections load.
/// </summary>
public static class Bootstrapper
{
	/// <summary>
	/// Makes sure the connections folder exists, since loading lists its subfolders.
	/// </summary>
	public static void CreateConnectionsFolder()
	{
		AppUtilities.GetConnectionsFolder();
	}
}
