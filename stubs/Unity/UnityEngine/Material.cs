// Stand-in for UnityEngine.Material (engine rendering): plain, it holds no shader.
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
