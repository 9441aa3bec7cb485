/*
 * Holds the type rules for IR values: the byte size of each value type, a common type for mixed
 * inputs, and float or int variants of a type. Cast wraps a node in conversion nodes, and Casts
 * tells in advance which casts succeed. Nodes travel as (IR, index) tuples, where the index picks
 * an entry of the node's Destinations. Casts only widen: Int to Float, Int3 or Float3; Float to
 * Float3; and Int3 to Float3. Every other change between types throws.
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.IntermediateRepresentation;
using Spaghet.Compiler.Ops;
using UnityEngine;

namespace Spaghet.Compiler
{
    public static class TypeHelpers
    {
        public static SpaghetType CommonType<T>(Func<T, SpaghetType> typeAccessor, params T[] nodes)
        {
           return CommonType(nodes, typeAccessor);
        }

        /// <summary>
        /// Int and Float take 32 bits, and Int3 and Float3 take 128 bits; Void, Curve and Unknown
        /// have no size and throw.
        /// </summary>
        public static SizeCode GetSizeCode(SpaghetType spaghetType)
        {
            switch (spaghetType)
            {
                case SpaghetType.Int:     return SizeCode.V32;
                case SpaghetType.Float:   return SizeCode.V32;
                case SpaghetType.Int3:    return SizeCode.V128;
                case SpaghetType.Float3:  return SizeCode.V128;
                case SpaghetType.Void:
                case SpaghetType.Curve:
                case SpaghetType.Unknown:
                default:
                    throw new Exception($"Spaghet type {spaghetType} does not have a size");
            };
        }
        
        /// <summary>
        /// Folds the node types left to right, starting from the first node's type. It needs at
        /// least one node, since nodes[0] is read unconditionally. Most mixes resolve to the type
        /// with the larger underlying enum value, so the result depends on the enum's order.
        /// </summary>
        public static SpaghetType CommonType<T>(this IReadOnlyList<T> nodes, Func<T, SpaghetType> typeAccessor)
        {
            var commonType = typeAccessor( nodes[0] );

            for (var i = 1; i < nodes.Count; i++)
            {
                var type = typeAccessor( nodes[i] );
                switch (type)
                {
                    case SpaghetType.Void:
                        throw new Exception($"Invalid type: {type}");
                    
                    case SpaghetType.Float:
                        // Float meeting Int3, in either order, gives Float3 rather than either
                        // input. Example: [Int3, Float] starts as Int3, then the Float case turns
                        // it into Float3.
                        commonType = commonType == SpaghetType.Int3 ? SpaghetType.Float3 : (SpaghetType)Mathf.Max( (int)type, (int)commonType );
                        break;
                    
                    case SpaghetType.Int3:
                        commonType = commonType == SpaghetType.Float ? SpaghetType.Float3 : (SpaghetType)Mathf.Max( (int)type, (int)commonType );
                        break;
                    
                    case SpaghetType.Curve:
                        // Curve combines only with Curve: once the running type is anything else,
                        // a later Curve throws.
                        if (commonType != SpaghetType.Curve)
                        {
                            throw new Exception($"No valid common type between {commonType} and {type}");
                        }
                        break;
                    
                    case SpaghetType.Int:
                    case SpaghetType.Float3:
                    case SpaghetType.Unknown:
                        // These take the larger underlying enum value, with no cross-case rule.
                        commonType = (SpaghetType)Mathf.Max( (int)type, (int)commonType );
                        break;
                    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        
            return commonType;
        }
        
        /// <summary>
        /// Overload for plain types, where each type is its own accessor value.
        /// </summary>
        public static SpaghetType CommonType(params SpaghetType[] nodes)
        {
            return CommonType( nodes, x => x );
        }
        
        /// <summary>
        /// Common type, then widened to float; for example, [Int, Int] gives Int, then Float.
        /// </summary>
        public static SpaghetType CommonFloatType<T>( Func<T, SpaghetType> typeAccessor, params T[] nodes )
        {
            return CommonFloatType(nodes, typeAccessor );
        }

        public static SpaghetType CommonFloatType<T>(IReadOnlyList<T> nodes, Func<T, SpaghetType> typeAccessor)
        {
            return ToFloatType( CommonType( nodes, typeAccessor ) );
        }
        
        public static SpaghetType CommonFloatType( params SpaghetType[] nodes )
        {
            return ToFloatType( CommonType( nodes, x => x ) );
        }

        public static SpaghetType CommonFloatType<T>(IReadOnlyList<SpaghetType> nodes)
        {
            return ToFloatType( CommonType( nodes, x => x ) );
        }
        
        /// <summary>
        /// Int becomes Float and Int3 becomes Float3. Float, Float3, Void and Unknown pass
        /// unchanged, and Curve throws.
        /// </summary>
        public static SpaghetType ToFloatType(this SpaghetType type)
        {
            switch (type)
            {
                case SpaghetType.Int:
                    type = SpaghetType.Float;
                    break;
                case SpaghetType.Int3:
                    type = SpaghetType.Float3;
                    break;
                case SpaghetType.Curve:
                    throw new Exception("Cannot convert curve to float type");
            }

            return type;
        }
        
        /// <summary>
        /// Only Float and Float3 change. Other types are returned unchanged, except Curve, which
        /// throws.
        /// </summary>
        /// <summary>
        /// A missing type (null) gives Unknown.
        /// </summary>
        public static SpaghetType ToFloatType(this SpaghetType? type) => type.HasValue ? type.Value.ToFloatType() : SpaghetType.Unknown;

        /// <summary>
        /// The reverse mapping: Float to Int and Float3 to Int3, with Curve throwing and other
        /// types unchanged. It only relabels the type and builds no node.
        /// </summary>
        public static SpaghetType ToIntType(this SpaghetType type)
        {
            switch (type)
            {
                case SpaghetType.Float:
                    type = SpaghetType.Int;
                    break;
                case SpaghetType.Float3:
                    type = SpaghetType.Int3;
                    break;
                case SpaghetType.Curve:
                    throw new Exception("Cannot convert curve to float type");
            }

            return type;
        }

        /// <summary>
        /// Casts each input in order into a new list of the same length; any input that cannot be
        /// cast throws.
        /// </summary>
        public static List<Tuple<IR, int>> Cast(this IReadOnlyList<Tuple<IR, int>> irNodes, SpaghetType typeToCastTo)
        {
            var result = new List<Tuple<IR, int>>(irNodes.Count);
            foreach (var irNode in irNodes)
            {
                result.Add(Cast(irNode, typeToCastTo));
            }
            
            return result;
        }
        
        /// <summary>
        /// Returns the same tuple when no conversion is needed. Otherwise it returns a new
        /// conversion node wrapping the input, paired with index 0, the first entry of its
        /// Destinations. Each new node has RefCount 1, so the single SetupStorage call from its one
        /// parent leaves it at 0. Int to Float3 builds two nodes: IntToFloat inside FloatToFloat3.
        /// </summary>
        public static Tuple<IR, int> Cast(this Tuple<IR, int> node, SpaghetType typeToCastTo)
        {
            switch ( node.Item1.Type )
            {
                // Void and Unknown sources throw whatever the target; the message shows the target
                // type.
                case SpaghetType.Void:
                    throw new Exception( "Invalid type: " + typeToCastTo );
                case SpaghetType.Unknown:
                    throw new Exception( "Invalid type: " + typeToCastTo );
                case SpaghetType.Int:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:
                            throw new Exception( "Invalid attempt to cast to void from " + node.Item1.Type );
                        case SpaghetType.Int:
                            return node;
                        case SpaghetType.Float:
                            return Tuple.Create(
                                (IR)new IntToFloat
                                {
                                    Input = node,
                                    RefCount = 1
                                }, 0);
                        case SpaghetType.Int3:
                            return Tuple.Create(
                                (IR)new IntToInt3
                                {
                                    Input    = node,
                                    RefCount = 1
                                }, 0 ); 
                        case SpaghetType.Float3:
                            return Tuple.Create(
                                (IR) new FloatToFloat3
                                {
                                    Input = Tuple.Create(
                                        (IR)new IntToFloat{Input = node, RefCount = 1}, 0 ),
                                    RefCount = 1
                                }, 0 );
                    }

                    break;
                case SpaghetType.Float:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:
                            throw new Exception( "Invalid attempt to cast to void from " + node.Item1.Type );
                        case SpaghetType.Int:
                            throw new Exception( "We don't support cast from float to int" );
                        case SpaghetType.Float:
                            return node;
                        case SpaghetType.Int3:
                            throw new Exception( "We don't support cast from float to int3" );
                        case SpaghetType.Float3:
                            return Tuple.Create(
                                (IR)new FloatToFloat3
                                {
                                    Input    = node,
                                    RefCount = 1
                                }, 0 );
                    }

                    break;
                case SpaghetType.Int3:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:
                            throw new Exception( "Invalid attempt to cast to void from " + node.Item1.Type );
                        case SpaghetType.Int:
                            throw new Exception( "We don't support cast from int3 to int" );
                        case SpaghetType.Float:
                            throw new Exception( "We don't support cast from int3 to float" );
                        case SpaghetType.Int3:
                            return node;
                        case SpaghetType.Float3:
                            return Tuple.Create(
                                (IR)new Int3ToFloat3
                                {
                                    Input    = node,
                                    RefCount = 1
                                }, 0 );
                    }

                    break;
                case SpaghetType.Float3:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:
                            throw new Exception( "Invalid attempt to cast to void from " + node.Item1.Type );
                        case SpaghetType.Int:
                            throw new Exception( "We don't support cast from float3 to int" );
                        case SpaghetType.Float:
                            throw new Exception( "We don't support cast from float3 to float" );
                        case SpaghetType.Int3:
                            throw new Exception( "We don't support cast from float3 to int3" );
                        case SpaghetType.Float3:
                            return node;
                    }

                    break;
            }

            // Reached when a case breaks out: a Curve source, or a target such as Curve or Unknown
            // that the inner switch does not list.
            throw new Exception( "BUG: Unhandled case in cast from " + node.Item1.Type + " to " + typeToCastTo );
        }

        /// <summary>
        /// Returns true exactly where Cast would return without throwing, so callers can check
        /// first. Void, Curve or Unknown on either side gives false.
        /// </summary>
        public static bool Casts( this SpaghetType typeToCastFrom, SpaghetType typeToCastTo )
        {
            switch (typeToCastFrom)
            {
                case SpaghetType.Void:
                    return false;
                case SpaghetType.Unknown:
                    return false;
                case SpaghetType.Int:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:   return false;
                        case SpaghetType.Int:    return true;
                        case SpaghetType.Float:  return true;
                        case SpaghetType.Int3:   return true;
                        case SpaghetType.Float3: return true;
                    }

                    break;
                case SpaghetType.Float:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:   return false;
                        case SpaghetType.Int:    return false;
                        case SpaghetType.Float:  return true;
                        case SpaghetType.Int3:   return false;
                        case SpaghetType.Float3: return true;
                    }

                    break;
                case SpaghetType.Int3:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:   return false;
                        case SpaghetType.Int:    return false;
                        case SpaghetType.Float:  return false;
                        case SpaghetType.Int3:   return true;
                        case SpaghetType.Float3: return true;
                    }

                    break;
                case SpaghetType.Float3:
                    switch (typeToCastTo)
                    {
                        case SpaghetType.Void:   return false;
                        case SpaghetType.Int:    return false;
                        case SpaghetType.Float:  return false;
                        case SpaghetType.Int3:   return false;
                        case SpaghetType.Float3: return true;
                    }
                    break;
            }
            
            return false;
        }
        
        
    }

}
