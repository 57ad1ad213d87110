// Stand-in for the game's outside servers (not any real server's code): the start of the one app
// that serves, on one port of this machine, every path the game's online clients call.

namespace TacticsFootball.Servers
{
    /// <summary>
    /// Entry point: <c>dotnet run --project stubs/Servers -- --urls http://127.0.0.1:5080</c>.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerApp.Build(args).Run();
        }
    }
}
