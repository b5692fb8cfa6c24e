// Stand-in for the app's content server: starts CmsServer on 127.0.0.1:<argv[0] or CMS_PORT, default a free port> [seed folder = argv[1]] and runs until killed.
using System;
using System.Threading;

class Program {
	static void Main(string[] args) {
		int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CMS_PORT") ?? "0");
		CmsServer server = CmsServer.Start(port, args.Length > 1 ? args[1] : null);
		Console.WriteLine("listening on " + server.Url);
		Thread.Sleep(Timeout.Infinite);
	}
}
