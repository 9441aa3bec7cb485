using static BrSerialize;
using Bounce.Unmanaged;
using Unity.Mathematics;

namespace DataModel
{
}
