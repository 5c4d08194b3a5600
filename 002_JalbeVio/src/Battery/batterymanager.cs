/*
 * Declares two enums, battery profiles and performance settings, each ending in a Count member.
 */
using UnityEngine;

namespace JalbeVio.Battery
{
	public enum EBatteryProfile
	{
	  Scrooge,
	  Mild,
	  Typical,
	  NoLimit,
	  Custom,
	  
	  Count
	}

  public enum EPerfSetting
  {
    Static,
    Low,
    High,
    Custom1,
    Custom2,
    
    Count
  }
}
