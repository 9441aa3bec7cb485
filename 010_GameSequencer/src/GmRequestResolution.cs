/// <summary>
/// The options a GM picks from when resolving a request, by their index: the approve button is
/// option 0 and the reject button option 1, as the requests' OnOptionPicked read them.
/// </summary>
public enum GmRequestResolution
{
    Result_Approved = 0,
    Result_Rejected = 1,
}
