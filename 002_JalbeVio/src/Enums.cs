/*
 * Declares shared enums for update phase, difficulty, input device, player type, buttons, screen
 * resolution and continuous touch gestures.
 */
using UnityEngine;

namespace JalbeVio
{
  ///
  /// Update Modes for several components or objects.
  ///
  public enum EUpdateMode
  {
    FixedUpdate,
    Update,
    LateUpdate
  }
  
  ///
  /// Difficulty levels
  ///
  public enum EDifficulty
  {
    Easy,
    Medium,
    Hard,
    /// <summary>
    /// Count equals the number of levels before it, here 3.
    /// </summary>
    Count
  }
  
  ///
  /// Human Device
  ///
  public enum EController
  {
    Keyboard,
    GamePad,
    ArcadeStick,
    TouchScreen,
    Count
  }

  ///
  /// Player type
  /// 
  public enum EPlayerType
  {
    Human,
    LocalAI,
    NetworkableAI,
    Simulation,
    Replay,
    Network,
    
    Count,
  }

  public enum EButton
  {
    Left,
    Right,
    Up,
    Down,
    A,
    B,
    Start,
    Count,
  }

  public enum EResolution
  {
    IPhone,
    IPad,
    /// <summary>
    /// None comes last, so it takes the value 2.
    /// </summary>
    None
  }
  
  public enum EContinuousGesture
  {
    /// <summary>
    /// None is 0, the default value of an unset field.
    /// </summary>
    None,
    StationaryMove,
    LeftMove,
    RightMove,
    UpMove,
    DownMove,
    ShortTap,
    MediumTap,
    LongTap,
  }
}
