using UnityEngine;

namespace JalbeVio
{
  ///
  /// Interface for objects affected by the wind.
  ///
  public interface IWindable
  {
    void UpdateWind(float force);
    void ComputeValueVector(Vector3 windDirectionVector);
  }
}
