// Stand-in for IPunObservable (PUN classic): a component whose state its view's owner writes to a PhotonStream at the serialization rate.
public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
