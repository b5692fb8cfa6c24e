// Stand-in for the app's content server: starts CmsServer on 127.0.0.1:<argv[0], default a free port> and runs until killed.
using System;
using System.Threading;

class Program {
	static void Main(string[] args) {
		CmsServer server = CmsServer.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
		Console.WriteLine("listening on " + server.Url);
		Thread.Sleep(Timeout.Infinite);
	}
}
