// Stand-in for ModIO.ModId (mod.io plug-in): a mod's id.
namespace ModIO
{
    public struct ModId
    {
        public long id;

        public ModId(long id) => this.id = id;

        public static implicit operator long(ModId modId) => modId.id;

        public override string ToString() => id.ToString();
    }
}
