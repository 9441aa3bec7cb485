/*
 * Describes a request with an id, a sender, texts and a list of option strings. It can be
 * late-initialized with a board, may give an optional focus point, and is told when it is
 * presented and which option index was picked.
 */
using System.Collections.Generic;
using Unity.Mathematics;

public interface IGmRequest
{
    GmRequestGuid Id { get; }
    ClientGuid SenderClientId { get; }
    string TitleText { get; }
    string BodyText { get; }
    string PendingText { get; }
    bool IsDirty { get; }
    IReadOnlyList<string> Options { get; }

    void LateInitialize(DataModel.Board board);
    float3? GetFocus();
    void OnOptionPicked(int optionIndex);
    void OnPresented();
}
