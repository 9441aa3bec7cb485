/*
 * Empty Unity property attribute carrying no data or settings.
 */
namespace KinematicCharacterController
{
    public class ReadOnlyAttribute : UnityEngine.PropertyAttribute
    {
        public ReadOnlyAttribute()
        {
        }
    }
}
