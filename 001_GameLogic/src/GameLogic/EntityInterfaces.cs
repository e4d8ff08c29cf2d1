/*
 * Declares the contracts entities implement: a position and bounding sphere for selection,
 * collision notification, and per-object control.
 */
using Microsoft.Xna.Framework;

namespace GameLogic {
  /// <summary>
  /// reports colision if occured
  /// </summary>
  public interface ICollider : ISelectable {
    void OnCollide(ICollider collider);
  }

  public interface IController {
    void Control(ControllableObject obj);
  }

  public interface ISelectable {
    BoundingSphere GetBoundingSphere();
    Vector3 GetPosition();
  }
}
