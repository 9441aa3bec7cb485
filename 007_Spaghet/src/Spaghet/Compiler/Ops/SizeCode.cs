/*
 * Operand size codes for compiled ops: V32 is 0, V128 is 1.
 */
namespace Spaghet.Compiler.Ops
{
    public enum SizeCode 
     {
         V32 = 0,
         V128 = 1,
     }
}
