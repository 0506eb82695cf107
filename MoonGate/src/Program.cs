/*
 * Creates the game, runs it, and disposes it when Run returns.
 */
namespace MoonGate
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new MoonGateGame())
            {
                game.Run();
            }
        }
    }
}
