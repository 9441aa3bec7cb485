// Stand-in for Steamworks.AppId_t (Steamworks.NET): an app id.
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) => m_AppId = value;

        public static explicit operator AppId_t(uint value) => new AppId_t(value);

        public override string ToString() => m_AppId.ToString();
    }
}
