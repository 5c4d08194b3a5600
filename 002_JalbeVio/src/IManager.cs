using UnityEngine;

namespace JalbeVio
{
  ///
  /// Interface for basic classes (sound, input, etc.)
  /// 
	public interface IManager
	{
    void Clear();
    
	  void Update();
    void LateUpdate();
    void FixedUpdate();

    void OnGUI();
	  void OnDrawGizmos();
	}
}
