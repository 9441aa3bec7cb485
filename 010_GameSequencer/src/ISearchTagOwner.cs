/// <summary>
/// An owner of search tags that can remove a tag by name.
/// </summary>
public interface ISearchTagOwner
{
    void RemoveTag(string tagName);
}
