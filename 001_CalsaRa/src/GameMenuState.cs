/*
 * Base for menu screens: it keeps a list of touchable menu elements and switches them on and off
 * with the state. Enter activates the listed elements and turns touch off; touch comes back
 * through the no-touch timer once the fade-out ends. Helpers build text or sprite elements from
 * localized keys, already-localized text or GUI prefab children. Most helpers add the element to
 * the list; the OutsideList variants return it without adding it. The OK and yes/no popups make
 * the listed elements untouchable while they are open, and the yes/no popup holds one pending
 * callback with its parameters until a button is pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public abstract class GameMenuState : GameState {
    private const string c_LargeBackgroundMenuPath = "Prefabs/Interface/MenuUpgradesBackgroundLarge";
    private const string c_LittleBackgroundMenuPath = "Prefabs/Interface/MenuUpgradesBackground";
    private const string c_EndBackgroundMenuPath = "Prefabs/Interface/MenuEndBackground";

    public enum EBackground : byte {
        Large,
        Little,
        End
    }

    private static readonly Vector3 c_BackgroundPos = new Vector3(-5, 0, 0.1f);

    protected const float c_MenuElementHeight = 50f;
    /// <summary>
    /// Only elements in this list are affected by ActivateMenuElements and
    /// RegisterElementsAsTouchable.
    /// </summary>
    protected readonly List<IMenuElement> m_MenuElements = new List<IMenuElement>();
    /// <summary>
    /// Set by OpenPopupYN and cleared after any popup button press, so a yes callback runs at most
    /// once.
    /// </summary>
    private Action<object[]> m_PopupYNYesButtonPressed;
    private object[] m_YesButtonParams;

    protected GameMenuState() {
    }

    public override void Enter() {
        base.Enter();
        ActivateMenuElements(true);
        // Touch stays off during the transition; OnEndFadeOut starts the no-touch timer instead.
        MonoBehaviourPersistantSingleton<TouchManager>.Instance.DeactivateTouch();
    }

    public override void Leave() {
        // Deactivates the elements before the base class hides the root and destroys the GUI.
        ActivateMenuElements(false);
        base.Leave();
    }

    public override void OnEndFadeOut() {
        base.OnEndFadeOut();
        MonoBehaviourPersistantSingleton<TouchManager>.Instance.ActivateNoTouchTimer();
    }

    /// <summary>
    /// Called by GameState.DestroyGui after the GUI prefab instance is destroyed, so the list never
    /// keeps elements from a destroyed GUI.
    /// </summary>
    protected override void OnDestroyGui() {
        ClearMenuElements();
    }

    protected void ActivateMenuElements(bool b) {
        int count = m_MenuElements.Count;
        for (int i = 0; i < count; ++i) {
            m_MenuElements[i].Activate(b);
        }
    }

    protected virtual void RegisterElementsAsTouchable(bool b = true) {
        int count = m_MenuElements.Count;
        for (int i = 0; i < count; ++i) {
            m_MenuElements[i].RegisterTouchable(b);
        }
    }
    
    protected void ClearMenuElements() {
        m_MenuElements.Clear();
    }

    protected GameObject CreateMenuElementBackground(IMenuElement parent, EBackground background) {
        string bgPath;
        switch (background) {
            case EBackground.Large:
                bgPath = c_LargeBackgroundMenuPath;
                break;
            case EBackground.Little:
                bgPath = c_LittleBackgroundMenuPath;
                break;
            case EBackground.End:
                bgPath = c_EndBackgroundMenuPath;
                break;
            default:
                // Any value outside the three enum members, for example a cast byte, throws
                // instead of loading a prefab.
                throw new NotImplementedException(background.ToString());
        }

        Transform parentTrans = parent.IElement.Obj.transform;
        // The background is placed in the parent's local space, slightly behind it on z (0.1) and
        // offset 5 units to the left.
        GameObject bgObj = Singleton<AssetManager>.Instance.InstantiatePrefab(bgPath, c_BackgroundPos, Quaternion.identity, Vector3.one, parentTrans, Space.Self);
        // Runs after instantiation so that the new background child also receives the parent's
        // layer.
        XKScene.SetLayerRecursively(parentTrans, 9);
        return bgObj;
    }
    
    protected void SetupMenuElementSprite(Transform element, Action onPressed, Vector3 position, float width, float height) {
        tk2dBaseSprite sprite = element.gameObject.GetComponent<tk2dBaseSprite>();
        // Skips the element when the object has no sprite; IsValid is given the object name for
        // identification.
        if (!sprite.IsValid(element.name + ".tk2dBaseSprite")) return;
        IMenuElement menuElt = new MenuElement<VisualMenuElementSprite>(onPressed, new VisualMenuElementSprite(sprite), width, height);
        SetupMenuElement(menuElt, position);
    }
    
    protected void SetupMenuElementText(Transform element, Action onPressed, Vector3 position, float width) {        
        tk2dTextMesh textMesh = element.gameObject.GetComponent<tk2dTextMesh>();
        if (!textMesh.IsValid(element.name + ".tk2dTextMesh")) return;
        IMenuElement menuElt = new MenuElement<VisualMenuElementText>(onPressed, new VisualMenuElementText(textMesh), width, c_MenuElementHeight);
        SetupMenuElement(menuElt, position);
    }
    
    /// <summary>
    /// The z coordinate is always forced to 3, whatever the caller passed. The element is then
    /// added to the list.
    /// </summary>
    protected void SetupMenuElement(IMenuElement element, Vector3 position) {
        Transform trans = element.IElement.Obj.transform;
        Vector3 pos = position;
        pos.z = 3f;
        trans.position = pos;

        m_MenuElements.Add(element);
    }
    
    /// <summary>
    /// Returns null when the named text mesh is not found under root, so callers must check the
    /// result. The element keeps the text mesh's current world position.
    /// </summary>
    protected MenuElement<VisualMenuElementText> CreateMenuElement(GameObject root, string objName, Action onPressed, float width = 400f) {
        MenuElement<VisualMenuElementText> elt = null;
        var textMesh = Finder.FindComponent<tk2dTextMesh>(root, objName);

        if (textMesh.IsValid(objName)) {
            elt = new MenuElement<VisualMenuElementText>(onPressed, new VisualMenuElementText(textMesh), width, c_MenuElementHeight);
            SetupMenuElement(elt, textMesh.transform.position);
        }

        return elt;
    }

    protected MenuElement<VisualMenuElementText> CreateMenuElement(string name, Vector3 pos, Color col, float scale, float rotationZ, float width, Action onPressedEvent) {
        // Treats name as a localization key; the Localized variant expects text that is already
        // translated.
        string localized = Localization.GetLocalizedText(name);
        return CreateMenuElementLocalized(localized, pos, col, scale, rotationZ, width, onPressedEvent);
    }

    protected MenuElement<VisualMenuElementText> CreateMenuElementLocalized(string name, Vector3 pos, Color col, float scale, float rotationZ, float width, Action onPressedEvent) {
        MenuElement<VisualMenuElementText> element = CreateMenuElementOutsideList(name, pos, col, scale, rotationZ, width, onPressedEvent);
        m_MenuElements.Add(element);
        return element;
    }

    protected MenuElement<VisualMenuElementText> CreateMenuElementOutsideList(string name, Vector3 pos, Color col, float scale, float rotationZ, float width, Action onPressedEvent) {
        // The new text mesh object is named after the displayed text and parented under the state
        // root, then rotated around z only.
        tk2dTextMesh textMesh = tk2dExtension.InstantiateTk2dTextMesh(name, Root, pos);
        textMesh.SetupTk2dTextMesh(name, col, scale, TextAnchor.MiddleCenter);
        textMesh.transform.rotation = Quaternion.Euler(0f, 0f, rotationZ);
        var element = new MenuElement<VisualMenuElementText>(onPressedEvent, new VisualMenuElementText(textMesh), width, c_MenuElementHeight);
        return element;
    }

    protected MenuElement<VisualMenuElementText> CreateMenuElement(tk2dTextMesh textMesh, string name, float width, Action onPressedEvent) {
        string localized = Localization.GetLocalizedText(name);
        return CreateMenuElementLocalized(textMesh, localized, width, onPressedEvent);
    }

    protected MenuElement<VisualMenuElementText> CreateMenuElementLocalized(tk2dTextMesh textMesh, string name, float width, Action onPressedEvent) {
        MenuElement<VisualMenuElementText> element = CreateMenuElementOutsideList(textMesh, name, width, onPressedEvent);
        m_MenuElements.Add(element);
        return element;
    }

    protected MenuElement<VisualMenuElementText> CreateMenuElementOutsideList(tk2dTextMesh textMesh, string name, float width, Action onPressedEvent) {
        // Overwrites the text of an existing mesh and keeps its current position and style.
        textMesh.SetupTk2dTextMesh(name);
        var element = new MenuElement<VisualMenuElementText>(onPressedEvent, new VisualMenuElementText(textMesh), width, c_MenuElementHeight);
        return element;
    }

    protected virtual void OnMainMenuBtnPressed() {
        AskForNewState<MainMenuState>();
    }

    protected void OpenPopupOk(string txt) {
        m_Owner.PopupOK.InitializePopup(Constants.SCREEN_MIDDLE, txt, OnPopupOkBtnPressed, true);
        // Menu elements stay untouchable until OnPopupOkBtnPressed restores them.
        RegisterElementsAsTouchable(false);
    }

    protected void OpenPopupYN(string txt, Action<object[]> onYesButtonPressed, params object[] parameters) {
        m_Owner.PopupYN.InitializePopup(Constants.SCREEN_MIDDLE, txt, OnPopupYNBtnPressed, true);
        RegisterElementsAsTouchable(false);
        m_PopupYNYesButtonPressed = onYesButtonPressed;
        m_YesButtonParams = parameters;
    }

    private void OnPopupOkBtnPressed(string btnName) {
        RegisterElementsAsTouchable(true);
    }

    private void OnPopupYNBtnPressed(string btnName) {
        // Any button name containing "Y" counts as yes. Other buttons only close the popup and
        // drop the stored callback.
        if (btnName.Contains("Y")) {
            if (m_PopupYNYesButtonPressed != null) {
                m_PopupYNYesButtonPressed(m_YesButtonParams);
            }
        }
        m_PopupYNYesButtonPressed = null;
        m_YesButtonParams = null;
        RegisterElementsAsTouchable(true);
    }
}
