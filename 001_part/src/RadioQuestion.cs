using System;
using System.Collections.Generic;
using Bounce.Unmanaged;

// The prepopulation half of RadioQuestion: a suggestion fills in at most one answer.
public partial class RadioQuestion
{
    /// <summary>
    /// Like SelectQuestion, but only one option may stay selected: when the suggestion matches,
    /// the previous answer is cleared and the first matching option is kept.
    /// </summary>
    public override bool Prepopulate(NGuid[][] tags, NGuid[] activatedFollowups)
    {
        if (PrepopulateImpl(tags, activatedFollowups, true).Count == 0)
        {
            return false;
        }

        SetIndexAndClearSelection();
        PrepopulateImpl(tags, activatedFollowups, false);
        SetIndexAndClearSelection(Array.IndexOf(Selected, true));
        return true;
    }
}
