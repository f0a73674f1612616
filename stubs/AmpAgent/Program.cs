// Stand-in for the networked amplifier (a device that cannot be had here), for tests and runs on loopback.
namespace AmpAgent
{
    using System;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Runs one amplifier stand-in: AmpAgent &lt;ip-address&gt; &lt;model&gt; &lt;map-file&gt;...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: AmpAgent <ip-address> <model> <map-file>...");
                return 1;
            }

            using (var agent = new SnmpAgent(args[0], args[1], args.Skip(2)))
            {
                agent.Start();
                Console.WriteLine($"Amplifier stand-in {args[1]} listening on {args[0]}:161");
                if (Console.ReadLine() == null)
                {
                    // Stdin is closed (e.g. started in the background): run until killed.
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
