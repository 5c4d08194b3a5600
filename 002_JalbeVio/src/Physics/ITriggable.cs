using UnityEngine;

namespace JalbeVio.Physics
{
  ///
  /// Interface used by object that can be triggered.
  ///
  public interface ITriggable
  {
    //
    // Called when we enter the trigger
    void OnEnterTriggable(Collider collider);

    //
    // Called when we exit the trigger
    void OnExitTriggable(Collider collider);
  }
}
