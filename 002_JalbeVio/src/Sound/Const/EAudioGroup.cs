using UnityEngine;

namespace JalbeVio.Sound.Const
{
  public enum EAudioGroup
  {
    Music,
    Ambient,	// Ambiance sonore du level en cours (moteurs de bagnolle ou oiseaux qui chantent)
    AmbientFX,
    SFX,
    MenuFX,
    
    Count,
    Interface = MenuFX, UI = MenuFX, Group03 = SFX, // the game's names
  }
}
