// Stand-in for Steamworks.EResult (Steamworks.NET): the result of a Steam call.
namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2
    }
}
