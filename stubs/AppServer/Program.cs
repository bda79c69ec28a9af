// Stand-in for the application server, not the real one: started as
// dotnet run --project stubs/AppServer -- <port> <user>:<password> ...
using System;
using System.Collections.Generic;
using System.Threading;
namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> usuarios = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                string[] par = args[i].Split(':', 2);
                usuarios[par[0]] = par[1];
            }
            ServidorAplicacion servidor = new ServidorAplicacion(int.Parse(args[0]), usuarios, Console.Out);
            servidor.Iniciar();
            Console.WriteLine("Escuchando en 127.0.0.1:" + servidor.Puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
