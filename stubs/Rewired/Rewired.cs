// Stand-in for Rewired (the game's input library): src only imports the namespace.
namespace Rewired
{
    internal static class Placeholder
    {
    }
}
