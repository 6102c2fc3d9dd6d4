// Stand-in for HG (Hopoo Games' utility library): src only imports the namespace.
namespace HG
{
    internal static class Placeholder
    {
    }
}
