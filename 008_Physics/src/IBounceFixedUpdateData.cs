/// <summary>
/// A fixed update whose function reads private data of type D, which the main thread writes
/// through the handle given out when T registers.
/// </summary>
public interface IBounceFixedUpdate<T, D> : IBounceFixedUpdate where T : IBounceFixedUpdate<T, D> where D : unmanaged
{
}
