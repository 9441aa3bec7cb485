// Stand-in for ModIO.MaturityOptions (mod.io plug-in): the mature content a mod has.
using System;

namespace ModIO
{
    [Flags]
    public enum MaturityOptions
    {
        None = 0,
        Alcohol = 1,
        Drugs = 2,
        Violence = 4,
        Explicit = 8
    }
}
