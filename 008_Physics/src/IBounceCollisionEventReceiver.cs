/// <summary>
/// Callbacks for when a collision between two bodies starts and ends, with the receiver's own body
/// passed first.
/// </summary>
public interface IBounceCollisionEventReceiver
{
   void OnBounceCollisionStart(BouncePhysicsBody thisBody, BouncePhysicsBody otherBody);
   void OnBounceCollisionEnd(BouncePhysicsBody thisBody, BouncePhysicsBody otherBody);
}
