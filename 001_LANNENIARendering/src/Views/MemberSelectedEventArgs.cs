using System;
using LANNENIA.Rendering.Builders;

namespace LANNENIA.Rendering.Views;

/// <summary>
/// Event args for member selection events
/// </summary>
public class MemberSelectedEventArgs : EventArgs
{
    /// <summary>
    /// The member that was selected, as passed to the constructor; no null check is made here.
    /// </summary>
    public MemberData Member { get; }

    public MemberSelectedEventArgs(MemberData member)
    {
        Member = member;
    }
}
