/// <summary>
/// A visitor contract that is called with one Die at a time.
/// </summary>
public interface IDieVisitor
{
    void Visit(Die die);
}
