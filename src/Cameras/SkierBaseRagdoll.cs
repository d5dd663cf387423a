using UnityEngine;

namespace Cameras
{
  public abstract partial class SkierBase
  {
    /// <summary>
    /// The ragdoll at rest: every body kinematic, without gravity or collisions, its colliders off
    /// (EnableRagdoll switches them on again).
    /// </summary>
    public void ResetPhysicsState()
    {
      if (this.ModelInstance == null)
        return;
      foreach (Rigidbody body in this.ModelInstance.GetComponentsInChildren(typeof (Rigidbody)))
      {
        body.velocity = Vector3.zero;
        body.isKinematic = true;
        body.useGravity = false;
        body.detectCollisions = false;
        foreach (Collider collider in body.GetComponents<Collider>())
          collider.enabled = false;
      }
    }
  }
}
