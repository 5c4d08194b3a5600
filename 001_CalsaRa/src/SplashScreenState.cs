/*
 * Splash screen shown at startup. Enter instantiates the splash prefab, splits the owner's splash
 * duration evenly across the sprites in its collection, and starts the owner's initialization.
 * Update counts each sprite's time down and advances through sprites named "1", "2" and so on.
 * Once the owner is initialized, a touch or key press skips ahead, or the main menu opens at once
 * if no wait is wanted. Leave destroys the sprite and unloads its collection's textures.
 */
using System;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class SplashScreenState : GameState
{
    private const string c_PathToPrefabs = "Prefabs/Utilities/Splash";

    private tk2dSprite m_SplashSprite;
    private byte m_SpriteCount;
    private float m_SplashScreenTimer;
    private float m_SplashScreenDuration;
    private byte m_CurrentSplash;

    public SplashScreenState()
	{
	}

	public override void Enter()
	{
		base.Enter();

        GameObject splash = Singleton<AssetManager>.Instance.InstantiatePrefab(c_PathToPrefabs, Root);
        // Places the splash at z 2, the value of EZOrder.SplashScreen.
        splash.transform.position = new Vector3(512.0f, 384.0f, 2.0f);
        m_SplashSprite = splash.GetComponent<tk2dSprite>();
        if (m_SplashSprite.IsValid())
        {
            m_SpriteCount = (byte)m_SplashSprite.Collection.Count;
        }
        m_SplashScreenDuration = m_Owner.SplashScreenDuration;
        m_CurrentSplash = 0;

        // Per-sprite time: for example, a 6-second duration with 3 sprites gives 2 seconds each.
        m_SplashScreenDuration /= m_SpriteCount;

        m_Owner.Initialize();
	}

    public override void Update()
    {
        base.Update();

        // Skipping and the early exit are allowed only after the owner reports it is initialized.
        if (IsReadyToLeave())
        {
            if (!m_Owner.WaitSplashScreenDuration)
            {
                AskForNewState<MainMenuState>();
                return;
            }

            if ((Uninput.TouchCount > 0 && Uninput.Touches[0].Phase == Uninput.EPhase.Began)
                || Input.anyKeyDown)
            {
                NextSplash();
                return;
            }
        }

        // The timer field begins at zero on the first entry, so the first Update goes negative and
        // shows sprite "1".
        m_SplashScreenTimer -= Time.deltaTime;
        if (m_SplashScreenTimer < 0.0f)
        {
            NextSplash();
        }
    }

    public override void Leave()
	{
		base.Leave();

        // The collection reference is kept before the sprite is destroyed so its textures can
        // still be unloaded afterwards.
        var collec = m_SplashSprite.Collection;
        UnityEngine.Object.DestroyImmediate(m_SplashSprite.gameObject);
        m_SplashSprite = null;

        collec.UnloadTextures();
    }

    public override void OnEscape()
    {
    }

    private void NextSplash()
    {
        // Pre-increment shows sprites "1" up to m_SpriteCount. After the last one, the state
        // leaves only when initialization is done; otherwise the last sprite stays on screen until
        // a later call finds the owner ready.
        if (m_CurrentSplash < m_SpriteCount)
        {
            m_SplashScreenTimer = m_SplashScreenDuration;
            m_SplashSprite.SetSprite((++m_CurrentSplash).ToString());
        }
        else if (IsReadyToLeave())
        {
            AskForNewState<MainMenuState>();
        }
    }

    private bool IsReadyToLeave()
    {
        return m_Owner.IsInitialized;
    }

    public enum EZOrder : byte
    {
        Invalid = 0,
        Near = 1,
        SplashScreen = 2,
        Far = 3,
    }
}
