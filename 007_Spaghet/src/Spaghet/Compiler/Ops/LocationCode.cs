/*
 * Operand location codes: Global 0, Private 1, Stack 2.
 */
namespace Spaghet.Compiler.Ops
{
    public enum LocationCode 
     {
         Global = 0,
         Private = 1,
         Stack = 2,
     }
}
