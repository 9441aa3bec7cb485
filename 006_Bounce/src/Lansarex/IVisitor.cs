/*
 * Visitor callbacks receiving an item by writable or read-only reference.
 */
namespace Lansarex
{
    public interface IRefVisitor<T>
    {
        void Visit(ref T thing);
    }

    public interface IVisitor<T>
    {
        void Visit(in T thing);
    }
}
