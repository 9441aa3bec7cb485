/// <summary>
/// A visitor contract that is called with one CreatureBoardAsset at a time.
/// </summary>
public interface ICreatureAssetVisitor
{
    void Visit(CreatureBoardAsset creature);
}
