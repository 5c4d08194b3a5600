/*
 * Base for every game screen. It owns a root GameObject that stays inactive except between Enter
 * and Leave, and it loads an optional GUI prefab named after the state on each Enter. Leave
 * destroys that prefab and stops one sound group. Transitions go through AskForNewState, which
 * first sets up the fader text and activity flag.
 */
using System;
using UnityEngine;
using JalbeVio;
using JalbeVio.Sound;

public abstract class GameState : BaseState<GameManager>, IGameState {
    private const string c_GuiPath = "Prefabs/Interface/";

    private readonly GameObject m_RootObj;
    private GameObject m_GuiObj;

    protected GameState() {
        // The root is named after the concrete state type and is hidden at once, so states can be
        // built before they are entered.
        m_RootObj = new GameObject(GetType().ToString());
        m_RootObj.transform.position = Vector3.zero;

        Activate(false);
    }

    public Transform Root {
        get { return m_RootObj.transform; }
    }

    public override void Enter() {
        base.Enter();
        LoadGui();
        Activate(true);
        m_Owner.GetHighlighter().Initialize();
    }

    public override void Leave() {
        base.Leave();
        m_Owner.GetHighlighter().Shutdown();
        Activate(false);

        // Unity's null check is also true for a destroyed object, so a state whose prefab failed
        // to load skips DestroyGui here.
        if (m_GuiObj != null)
            DestroyGui();

        JalbeVio.Sound.Const.EAudioGroup audioGroup = JalbeVio.Sound.Const.EAudioGroup.Group03;        
        Singleton<SoundManager>.Instance.StopAllSoundsFromGroup(audioGroup, false, false);       
    }

    public abstract void OnEscape();

    protected override void AskForNewState<S>() {
        AskForNewState<S>(string.Empty, false);
    }

    protected void AskForNewState<S>(string fadeText) where S : BaseState<GameManager>, new() {
        AskForNewState<S>(fadeText, false);
    }

    protected void AskForNewState<S>(string fadeText, bool needActivity) where S : BaseState<GameManager>, new() {
        var gameFSM = (GameFSM)m_Owner.GetFSM();
        Fader fader = gameFSM.Fader;
        fader.Text = fadeText;
        // The fader sentence is shown only when a non-empty text is given; the plain overloads
        // pass string.Empty, so they show none.
        fader.SentenceEnabled = !string.IsNullOrEmpty(fadeText);
        gameFSM.NeedActivity = needActivity;

        base.AskForNewState<S>();
    }

    protected virtual void OnGuiLoaded(GameObject root) {
    }

    protected virtual void OnDestroyGui() {
    }

    protected virtual string GuiName {
        // By default the prefab is looked up under "Prefabs/Interface/" plus the type name.
        // Returning null or empty skips GUI loading.
        get { return GetType().ToString(); }
    }

    private void Activate(bool b) {
        m_RootObj.SetActive(b);
    }

    protected void LoadGui() {
        string guiName = GuiName;
        if (string.IsNullOrEmpty(guiName))
            return;

        string path = c_GuiPath + guiName;
        var guiPrefab = Resources.Load(path);
        // When no prefab exists at the path, the state runs without GUI and OnGuiLoaded is not
        // called.
        if (guiPrefab == null)
            return;

        m_GuiObj = (GameObject)UnityEngine.Object.Instantiate(guiPrefab);
        if (m_GuiObj != null)
            OnGuiLoaded(m_GuiObj);
    }

    protected void DestroyGui() {
        UnityEngine.Object.Destroy(m_GuiObj);
        OnDestroyGui();
    }
}
