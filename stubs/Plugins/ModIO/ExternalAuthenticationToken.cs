// Stand-in for ModIO.ExternalAuthenticationToken (mod.io plug-in): the code and address a user signs in with, and the sign-in's outcome.
using System.Threading.Tasks;

namespace ModIO
{
    public class ExternalAuthenticationToken
    {
        public string url;
        public string code;
        public Task<Result> task;
    }
}
