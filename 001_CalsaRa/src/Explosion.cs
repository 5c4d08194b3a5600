using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

/// <summary>
/// General explosion class for attacks and missiles.
/// </summary>
public class Explosion : XKBehaviour
{
    #region types
    /// <summary>
    /// Explosion caracteristics selection.
    /// </summary>
    public enum EType : byte
    {
        /// <summary>
        /// Nuclear explosion.
        /// </summary>
        Nuclear,
        /// <summary>
        /// AirStrike touching ground.
        /// </summary>
        AirStrike,
        /// <summary>
        /// Other none precised type.
        /// </summary>
        Other
    }

    #endregion

    #region fields

    /// <summary>
    /// In game state.
    /// </summary>
    private static InGameState s_InGameState;

    /// <summary>
    /// Gets Sprite component.
    /// </summary>
    protected tk2dBaseSprite m_Sprite;
    /// <summary>
    /// Auto release if set.
    /// </summary>
    protected byte m_AutoRelease;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Gets game state.
    /// </summary>
    protected InGameState InGame
    {
        get
        {
            if (s_InGameState == null)
            { s_InGameState = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>(); }
            return s_InGameState;
        }
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_AutoRelease = 1;
        m_Sprite = GetComponent<tk2dBaseSprite>();
        enabled = false;
    }
    #endregion

    #region display
    /// <summary>
    /// Release it self.
    /// </summary>
    protected virtual void SelfRelease()
    {
    }

    /// <summary>
    /// Starts explosion animation.
    /// </summary>
    /// <param name="selfRelease">Self release on animation ends?</param>
    /// <param name="clipName">Animation clip name.</param>
    /// <param name="scale">Agglomeration scale.</param>
    public virtual void StartAnimation(bool selfRelease, string clipName, float scale = 1f)
    {
        enabled = true;
        m_AutoRelease = selfRelease ? (byte)1 : (byte)0;
    }

    #endregion

    #endregion


}
