/// <summary>
/// Marker for unmanaged types whose stored bytes may still be reinterpreted after their layout
/// changed: the sized unmanaged serializers then cast the old bytes with a warning instead of
/// returning default.
/// </summary>
public interface IUnsafelyCastsForSizedUnmanagedSerializers
{
}
