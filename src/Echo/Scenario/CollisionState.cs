/*
 * Collision status: None, which is 0 and the default, or Colliding.
 */
namespace Echo.Scenario {
    public enum CollisionState {
        None,
        Colliding,
    }
}
