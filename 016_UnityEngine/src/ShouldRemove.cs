/// <summary>
/// Three-way result, False, True or Break, whose meaning is set by the code reading it.
/// </summary>
public enum ShouldRemove {
    False, True, Break
}
