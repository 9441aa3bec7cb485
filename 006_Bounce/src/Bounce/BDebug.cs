/*
 * Runtime checks and profiler markers for the rest of the code. The Assert overloads throw
 * AssertFailure and exist only in builds that define DEBUG. The AssertHard overloads and
 * ThrowFailure throw HardAssertFailure in every build. BeginSample and EndSample wrap Unity's
 * profiler only when BOUNCE_PROFILING is defined. Every method carries BurstDiscard, so none of
 * them runs inside Burst-compiled code, and the formatted overloads call string.Format only after
 * a test has failed.
 */
using BounceData;
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using System.Diagnostics;
using BounceOS;
using System;
using BounceCurrency;
using System.Numerics;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Burst;

namespace Bounce
{
	/// <summary>
	/// Debug helper functions. Assert and the profiler samples are compiled out unless their symbol is defined.
	/// Burst is told to discard all of these.
	/// </summary>
	public static class BDebug
	{
		/// <summary>
		/// This exception is thrown in an Assert failure.
		/// </summary>
		public class AssertFailure : Exception { public AssertFailure(string message) : base(message) { } }

		/// <summary>
		/// Because of Conditional("DEBUG"), calls to every Assert overload are removed at the call
		/// site when DEBUG is not defined, and so is the evaluation of their arguments. A test
		/// expression must therefore have no side effects that the program relies on.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert(bool test)
		{
			// Falls back to a generic message when the caller supplies none.
			Assert(test, "Assert Failed");
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert(bool test, string failureMessage)
		{
			if (!test) { throw new AssertFailure(failureMessage); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert<A>(bool test, string failureMessage, A arg)
		{
			// The arguments are passed as generic values and reach string.Format only when the
			// test fails, so a passing assert does no formatting work. A placeholder index beyond
			// the supplied arguments makes string.Format throw FormatException instead of
			// AssertFailure.
			if (!test) { throw new AssertFailure(string.Format(failureMessage, arg)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert<A, B>(bool test, string failureMessage, A arg0, B arg1)
		{
			if (!test) { throw new AssertFailure(string.Format(failureMessage, arg0, arg1)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert<A, B, C>(bool test, string failureMessage, A arg0, B arg1, C arg2)
		{
			if (!test) { throw new AssertFailure(string.Format(failureMessage, arg0, arg1, arg2)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert<A, B, C, D>(bool test, string failureMessage, A arg0, B arg1, C arg2, D arg3)
		{
			if (!test) { throw new AssertFailure(string.Format(failureMessage, arg0, arg1, arg2, arg3)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert<A, B, C, D, E>(bool test, string failureMessage, A arg0, B arg1, C arg2, D arg3, E arg4)
		{
			if (!test) { throw new AssertFailure(string.Format(failureMessage, arg0, arg1, arg2, arg3, arg4)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("DEBUG"), BurstDiscard]
		public static void Assert<A, B, C, D, E, F>(bool test, string failureMessage, A arg0, B arg1, C arg2, D arg3, E arg4, F arg5)
		{ 
			if (!test) { throw new AssertFailure(string.Format(failureMessage, arg0, arg1, arg2, arg3, arg4, arg5)); }
		}

		/// <summary>
		/// This exception is thrown in a HardAssert failure.
		/// </summary>
		public class HardAssertFailure : Exception { public HardAssertFailure(string message) : base(message) { } }

		/// <summary>
		/// Unlike Assert, AssertHard has no Conditional attribute, so the check and the evaluation
		/// of its arguments stay in release builds. Only Burst-compiled callers skip it.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard(bool test)
		{
			// Uses the same default message as Assert, but a different exception type.
			AssertHard(test, "Assert Failed");
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard(bool test, string failureMessage)
		{
			// Throws HardAssertFailure, so callers can tell a hard failure from a debug-only
			// AssertFailure.
			if (!test) { throw new HardAssertFailure(failureMessage);  }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard<A>(bool test, string failureMessage, A arg)
		{
			if (!test) { throw new HardAssertFailure(string.Format(failureMessage, arg)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard<A, B>(bool test, string failureMessage, A arg0, B arg1)
		{
			if (!test) { throw new HardAssertFailure(string.Format(failureMessage, arg0, arg1)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard<A, B, C>(bool test, string failureMessage, A arg0, B arg1, C arg2)
		{
			if (!test) { throw new HardAssertFailure(string.Format(failureMessage, arg0, arg1, arg2)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard<A, B, C, D>(bool test, string failureMessage, A arg0, B arg1, C arg2, D arg3)
		{
			if (!test) { throw new HardAssertFailure(string.Format(failureMessage, arg0, arg1, arg2, arg3)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard<A, B, C, D, E>(bool test, string failureMessage, A arg0, B arg1, C arg2, D arg3, E arg4)
		{
			if (!test) { throw new HardAssertFailure(string.Format(failureMessage, arg0, arg1, arg2, arg3, arg4)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void AssertHard<A, B, C, D, E, F>(bool test, string failureMessage, A arg0, B arg1, C arg2, D arg3, E arg4, F arg5)
		{
			if (!test) { throw new HardAssertFailure(string.Format(failureMessage, arg0, arg1, arg2, arg3, arg4, arg5)); }
		}

		/// <summary>
		/// Always throws. This is intended to be used in places where the bounce code expects the game code to set something up for it that it didn't set up.
		/// </summary>
		/// <exception cref="HardAssertFailure"></exception>
		[MethodImpl(MethodImplOptions.AggressiveInlining), BurstDiscard]
		public static void ThrowFailure(string failureMessage)
		{
			// It is unconditional, so callers can use it for a setup error that must be reported
			// in every build.
			throw new HardAssertFailure(failureMessage);
		}

		/// <summary>
		/// Each BeginSample needs a matching EndSample. Both are removed together when
		/// BOUNCE_PROFILING is undefined, which keeps the profiler's sample stack balanced.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("BOUNCE_PROFILING"), BurstDiscard]
		public static void BeginSample(string name)
		{
			UnityEngine.Profiling.Profiler.BeginSample(name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), Conditional("BOUNCE_PROFILING"), BurstDiscard]
		public static void EndSample()
		{
			// Closes the innermost open sample begun by BeginSample.
			UnityEngine.Profiling.Profiler.EndSample();
		}
	}
}
