using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Entry point: the elevated helper modes, the single-instance check and the hand-over of the
/// arguments to the running instance, then the main window.
/// </summary>
public static class Program
{
	[STAThread]
	public static void Main(string[] args)
	{
		// The elevated helper modes are started by the running instance, which waits for them, so
		// they do their work and exit before any instance or pipe step.
		if (args.Length > 0 && args[0] == "testAdminPrivs")
		{
			return;
		}
		if (args.Length > 1 && args[0] == "setBypassUnsafeCommands")
		{
			if (args[1] == "EnaBle")
			{
				File.WriteAllText(AppUtilities.GetUnsafeCommandsFlagPath(), string.Empty);
			}
			else if (args[1] == "DisaBle")
			{
				File.Delete(AppUtilities.GetUnsafeCommandsFlagPath());
			}
			return;
		}
		bool createdNew;
		SingleInstanceGuard.InstanceMutex = new Mutex(true, "VpnClientInstance" + Environment.UserName, out createdNew);
		// Mono's named mutexes don't reach other processes, so a listening pipe also marks a
		// running instance.
		if (SendToRunningInstance(createdNew ? 500 : 10000))
		{
			return;
		}
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		Application.Run(new CMainForm());
	}

	/// <summary>
	/// Hands this start's arguments (GiveFocus when there are none) to the running instance and
	/// prints its reply. False when no instance answers within the timeout.
	/// </summary>
	private static bool SendToRunningInstance(int timeout)
	{
		string[] request = Environment.GetCommandLineArgs();
		if (request.Length < 2)
		{
			request = new string[] { request[0], "GiveFocus" };
		}
		else if (File.Exists(request[1]))
		{
			// The running instance resolves a relative path against its own folder.
			request[1] = Path.GetFullPath(request[1]);
		}
		using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", CMainForm.PipeName + Environment.UserName, PipeDirection.InOut))
		{
			try
			{
				pipe.Connect(timeout);
			}
			catch (Exception)
			{
				return false;
			}
			new BinaryFormatter().Serialize(pipe, request);
			pipe.Flush();
			try
			{
				// "exit" ends the running instance before it replies.
				Console.WriteLine(new StreamReader(pipe).ReadLine());
			}
			catch (IOException)
			{
			}
		}
		return true;
	}
}
