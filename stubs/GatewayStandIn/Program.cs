// Stand-in (stubs/GatewayStandIn): console start of the stand-in Smile gateway.
//   mono bin/Debug/GatewayStandIn.exe [--id <gateway id>] [--port <port>] [--days <days of logs>]
//          [--firmware <version>]
// Listens on 127.0.0.1 only; the gateway id is also the password of user "smile".
using System;
using System.Threading;

namespace Valnelix.Stubs.Gateway
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string id = "standin1";
            int port = 8080;
            int days = 7;
            string firmware = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--id": id = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--days": days = int.Parse(args[i + 1]); break;
                    case "--firmware": firmware = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: GatewayStandIn.exe [--id <gateway id>] [--port <port>] [--days <days of logs>] [--firmware <version>]");
                        return 1;
                }
            }
            var gateway = new GatewayStandIn(id, port);
            if (firmware != null) gateway.FirmwareVersion = firmware;
            gateway.AddSampleHouse(days);
            gateway.Start();
            Console.WriteLine("Gateway stand-in {0} on http://{1}:{2}/ (user \"smile\", password \"{0}\")", id, gateway.Address, gateway.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
