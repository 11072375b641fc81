/*
 * Creates the Metronome game, adds a VirtualGamePad component, runs it, then disposes it.
 */
namespace MetroProject
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new Metronome())
            {
                // Added before Run so the component is registered when the game starts.
                game.Components.Add(new VirtualGamePad(game));
                game.Run();
            }
        }
    }
}
