/*
 * Starts the engine, passing Configuration.Apply to set up the game.
 */
namespace Raycast.Win32
{
    class Program
    {
        static void Main(string[] args)
        {
            MonoGame.FourEngine.EntryPoint.Run<Program>(Configuration.Apply);
        }
    }
}
