using UnityEngine;

namespace JalbeVio.Pause
{
  ///
  /// Interface used by object that can pause.
  ///
  public interface IPausable
  {
    //
    // Called to pause the component.
    //
    object[] Pause(object layer);

    //
    // Called to resume the component.
    //
    void Resume(object[] param, object layer);
  }
}
