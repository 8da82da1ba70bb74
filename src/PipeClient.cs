using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Client end of the helper service's named pipe. Every request opens its own connection, sends one
/// serialized string[] and reads the service's reply lines from the same pipe.
/// </summary>
public static class PipeClient
{
	/// <summary>
	/// The pipe the helper service listens on. The VPN_HELPER_PIPE environment variable replaces it, so
	/// a test can talk to a service of its own.
	/// </summary>
	public static readonly string PipeName = Environment.GetEnvironmentVariable("VPN_HELPER_PIPE") ?? "VpnHelperService";

	/// <summary>
	/// Connects (waiting up to 2 s for the service) and sends the request. Returns false, with all three
	/// out values null, if the pipe cannot be opened or the request cannot be written.
	/// </summary>
	public static bool TrySendRequest(string[] request, out NamedPipeClientStream pipe, out StreamReader reader, out StreamWriter writer)
	{
		pipe = null;
		reader = null;
		writer = null;
		try
		{
			pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
			pipe.Connect(2000);
			new BinaryFormatter().Serialize(pipe, request);
			pipe.Flush();
			reader = new StreamReader(pipe);
			writer = new StreamWriter(pipe)
			{
				AutoFlush = true
			};
			return true;
		}
		catch (Exception)
		{
			if (pipe != null)
			{
				pipe.Dispose();
				pipe = null;
			}
			return false;
		}
	}
}
