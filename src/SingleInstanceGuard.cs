using System.Threading;

/// <summary>
/// Holds the per-user mutex that marks this process as the running instance. It is created at
/// start and kept for the life of the process; exiting disposes it so a new launch can start.
/// </summary>
public static class SingleInstanceGuard
{
	public static Mutex InstanceMutex;
}
