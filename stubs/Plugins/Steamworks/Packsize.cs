// Stand-in for Steamworks.Packsize (Steamworks.NET): the struct packing check; the stand-in's structs are the managed ones, so it passes.
namespace Steamworks
{
    public static class Packsize
    {
        public static bool Test() => true;
    }
}
