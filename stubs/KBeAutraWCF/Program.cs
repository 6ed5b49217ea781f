// Stand-in for the application server: starts Servidor with the port, data folder and
// user=password pairs given on the command line, and serves until stopped.
namespace KBeAutraWCF
{
    using System;
    using System.Linq;
    using System.Threading;

    public static class Program
    {
        public static void Main(string[] args)
        {
            var usuarios = args.Skip(2).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
            new Servidor(int.Parse(args[0]), args[1], usuarios).Start();
            Console.WriteLine("KBeAutraWCF stand-in listening on net.tcp://127.0.0.1:" + args[0] + "/<database>");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
