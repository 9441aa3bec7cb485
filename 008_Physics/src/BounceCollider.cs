/*
 * Base component for the shape colliders. A physics body registers it under a collider index. That
 * index lets it fetch its built collider or mark just that collider dirty when a subclass setter
 * changes a value. Enabling or disabling the component tells the registered body that its state
 * changed.
 */
using Bounce;
using Bounce.UnsafeViews;
using System;
using Unity.Physics;
using UnityEngine;

[Serializable]
public abstract class BounceCollider : MonoBehaviour
{
    public abstract bool CanRebuild { get; }

    /// <summary>
    /// -1 means no body has assigned an index yet.
    /// </summary>
    private int _registeredColliderId = -1;


    [SerializeField] public PhysicMaterial SharedMaterial;


    public BouncePhysicsBody AttachedPhysicsBody { get; private set; }
    public Transform Transform { get; private set; }

    public virtual bool HasRequirements => true;


    private void Awake()
    {
        // Transform stays null until Awake has run.
        Transform = transform;
    }

    private void OnEnable()
    {
        if (AttachedPhysicsBody != null)
            AttachedPhysicsBody.NoteComponentStateChange();
    }

    private void OnDisable()
    {
        if (AttachedPhysicsBody != null)
            AttachedPhysicsBody.NoteComponentStateChange();
    }

    /// <summary>
    /// Attempts to get a collider by index from the body
    /// </summary>
    public bool TryGetInternalCollider(out PhysicsBlobReference<Unity.Physics.Collider> col)
    {
        if (!HasBody() || _registeredColliderId == -1)
        {
            col = default;
            return false;
        }

        return AttachedPhysicsBody.TryGetInternalColliderByIndex(_registeredColliderId, out col);
    }

    private bool HasBody()
    {
        return AttachedPhysicsBody != null;
    }

    internal void Register(BouncePhysicsBody body, int colliderId)
    {
        AttachedPhysicsBody = body;
        _registeredColliderId = colliderId;
    }

    internal void Unregister()
    {
        AttachedPhysicsBody = null;
        _registeredColliderId = -1;
    }

    /// <summary>
    /// Tells the parent body to rebuild just this collider
    /// </summary>
    public void RequestColliderRebuild()
    {
        // Does nothing before registration, or when the subclass reports it cannot rebuild, as a
        // mesh collider does on a static body.
        if (HasBody() && CanRebuild)
        {
            AttachedPhysicsBody.MarkColliderDirty(_registeredColliderId);
        }
    }

    public void EditorOnly_MarkDirty()
    {
        if (HasBody() && CanRebuild)
        {
            AttachedPhysicsBody.MarkColliderDirty(_registeredColliderId);
        }
    }

    protected static void HandleOriginal(UnityEngine.Collider col, bool destroy)
    {
        if (!destroy)
            return;

        // In play mode Destroy defers removal to the end of the frame. Outside play mode Unity
        // requires DestroyImmediate.
        if (Application.isPlaying)
        {
            Destroy(col);
        }
        else
        {
            DestroyImmediate(col);
        }
    }
}
