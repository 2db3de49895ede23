/*
 * Creates the game, runs its loop, and disposes of it on exit.
 */
namespace Nonsentience
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (NonsentienceGame nonsentience = new NonsentienceGame())
            {
                nonsentience.Run();
            }
        }
    }
}
