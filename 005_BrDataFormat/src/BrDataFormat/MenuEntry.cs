/*
 * Describes one menu button with its display strings and optional GM-approval request text, and
 * converts it to a packed form. Tokens such as {door} in the text fields can be collected with
 * AddOverridableStringsToSet and substituted by ApplyStringOverrides, which returns a new entry
 * and leaves this one unchanged. Pack then writes each string through the builder and assigns a
 * request id. Icon is skipped by both token steps.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BSR;

namespace BrDataFormat
{
	[System.Serializable]
	public class MenuEntry
	{
		/// <summary>
		/// Matches a brace pair around zero or more lowercase ASCII letters, so "{door}" and "{}"
		/// match but "{Door}" and "{door1}" do not.
		/// </summary>
		private static Regex _overridableStringRegex = new Regex(@"{[a-z]*}");
		public EntryKind Kind = EntryKind.Button;
		public string Name = "Title";
		public string Icon = "Open";
		public int GmRequestId;
		public bool RequiresGmApproval;
		public string RequestTitle = "Short Title";
		public string RequestMessage = "The explanation of the request.";
		public string ApproveButtonText = "Approve";
		public string RejectButtonText = "Reject";

		public enum EntryKind
		{
			Button = 0,
		}

		public void Pack<V>(ref Builder<V> builder, ref Packed bEntry, in Bounce.Unmanaged.NativeIdGeneratorInt64 idGen) where V: unmanaged
		{
			bEntry.Kind = Kind;
			builder.Pack(ref bEntry.Name, Name);
			builder.Pack(ref bEntry.Icon, Icon);
			// The id is drawn from the generator at pack time rather than taken from the
			// GmRequestId field, and entries that need no approval get -1; the 64-bit id is cast
			// to int.
			bEntry.GmRequestId = RequiresGmApproval ? (int)idGen.GenId() : -1;
			bEntry.RequiresGmApproval = RequiresGmApproval;
			builder.Pack(ref bEntry.RequestTitle, RequestTitle);
			builder.Pack(ref bEntry.RequestMessage, RequestMessage);
			builder.Pack(ref bEntry.ApproveButtonText, ApproveButtonText);
			builder.Pack(ref bEntry.RejectButtonText, RejectButtonText);
		}

		public struct Packed
		{
			public EntryKind Kind;
			public String Name;
			public String Icon;
			public int GmRequestId;
			public bool RequiresGmApproval;
			public String RequestTitle;
			public String RequestMessage;
			public String ApproveButtonText;
			public String RejectButtonText;
		}

		public MenuEntry ApplyStringOverrides(Dictionary<string, string> stringOverrides)
		{
			string ReplaceOverridables(string src, Dictionary<string, string> stringOverrides)
			{
				// Replacement is literal and follows dictionary order, so keys must include their
				// braces: with {"{door}": "Gate"}, "Open {door}" becomes "Open Gate". An override
				// value that contains another key can be replaced again by a later pair, and
				// String.Replace throws on an empty key.
				foreach(var (overridableToken, overrideStr) in stringOverrides)
					src = src.Replace(overridableToken, overrideStr);
				return src;
			}
			return new MenuEntry
			{
				Kind = Kind,
				Name = ReplaceOverridables(Name, stringOverrides),
				Icon = Icon,
				GmRequestId = GmRequestId,
				RequiresGmApproval = RequiresGmApproval,
				RequestTitle = ReplaceOverridables(RequestTitle, stringOverrides),
				RequestMessage = ReplaceOverridables(RequestMessage, stringOverrides),
				ApproveButtonText = ReplaceOverridables(ApproveButtonText, stringOverrides),
				RejectButtonText = ReplaceOverridables(RejectButtonText, stringOverrides),
			};
		}

		public void AddOverridableStringsToSet(HashSet<string> set)
		{
			void AddOverridables(string src, HashSet<string> set)
			{
				// Each match is added with its braces, and the set drops duplicates across fields
				// and across repeated calls.
				foreach(var match in _overridableStringRegex.Matches(src))
					set.Add(match.ToString());
			}
			AddOverridables(Name, set);
			AddOverridables(RequestTitle, set);
			AddOverridables(RequestMessage, set);
			AddOverridables(ApproveButtonText, set);
			AddOverridables(RejectButtonText, set);
		}
	}
}
