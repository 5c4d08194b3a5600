/*
 * Full-screen black cover that serves as the IFadable for FadeFSM. Awake finds the child text
 * meshes and the cancel button once, then deactivates the object until a fade in starts. Once the
 * screen is black, the loading text and an optional hint sentence are shown and real-time timers
 * start. The fade out hides and resets all of this. Text and SentenceEnabled are read only when
 * the fade in ends. Update shows the cancel button after a delay if an action is set.
 */
using UnityEngine;
using JalbeVio;

//==================================================
public sealed class Fader : XKBehaviour, IFadable
{
    static readonly Color c_Color = Color.black;
    
    //------
    static readonly Vector3 c_Scale = new Vector3((512f + Constants.SCREEN_TK2D_DEATH_ZONE) * 2, 768f, 1);
    
    //------
    const string c_BlackScreenName = "BlackScreen";
    const string c_LoadingTextName = "LoadingText";
    const string c_AdditionalTextName = "AdditionalText";
    const string c_SentenceName = "Sentence";
    const string c_ButtonName = "Button";

    //------
    const float c_CancelWidth = 250;
    const float c_CancelHeight = 50;

    //------
    const float c_WaitCancelDuration = 11;
    const float c_WaitSentenceDuration = 5;

    const int c_SentenceMin = 1;
    const int c_SentenceMax = 7;

    //------
    tk2dBaseSprite m_Background = null;
    tk2dTextMesh m_TextMesh = null;
    tk2dTextMesh m_AdditionalTextMesh = null;
    tk2dTextMesh m_SentenceTextMesh = null;

    IMenuElement m_Button = null;

    //------
    byte m_SentenceEnabled = 0;
    byte m_PreviousSentenceId = 0;

    //------
    System.Action m_ButtonAction = null;

    //------
    string m_Text = string.Empty;

    /// <summary>
    /// A negative value means stopped. Otherwise it holds the realtimeSinceStartup value at which
    /// the wait began.
    /// </summary>
    float m_CancelTimer = -1;
    float m_SentenceTimer = -1;

    //-----------
    protected override void Awake()
    {
        base.Awake();

        transform.position = new Vector3(0, 0, 1);

        //------
        m_Background = Finder.FindComponent<tk2dBaseSprite>(transform, c_BlackScreenName);

        if (m_Background.IsValid(c_BlackScreenName)) {
            m_Background.color = c_Color;
            m_Background.scale = c_Scale;
        }

        //------
        m_TextMesh = Finder.FindComponent<tk2dTextMesh>(transform, c_LoadingTextName);

        if (m_TextMesh.IsValid(c_LoadingTextName))
        {
            m_TextMesh.gameObject.SetActive(false);
        }

        //------
        m_AdditionalTextMesh = Finder.FindComponent<tk2dTextMesh>(transform, c_AdditionalTextName);

        if(m_AdditionalTextMesh.IsValid(c_AdditionalTextName)){
            m_AdditionalTextMesh.gameObject.SetActive(false);
        }

        //------
        tk2dTextMesh cancel = Finder.FindComponent<tk2dTextMesh>(transform, c_ButtonName);

        if (cancel.IsValid(c_ButtonName))
        {
            m_Button = new MenuElement<VisualMenuElementText>(OnButtonPressed, new VisualMenuElementText(cancel), c_CancelWidth, c_CancelHeight);
            // The button is created hidden. Update activates it once the wait is over.
            m_Button.Activate(false);
        }

        //------
        m_SentenceTextMesh = Finder.FindComponent<tk2dTextMesh>(transform, c_SentenceName);

        if (m_SentenceTextMesh.IsValid(c_SentenceName))
        {
            m_SentenceTextMesh.gameObject.SetActive(false);
        }

        //------
        gameObject.SetActive(false);
    }

    //-----------
    protected override void Update()
    {
        base.Update();

        //------
        float curTime = Time.realtimeSinceStartup;
        
        //------
        if(m_CancelTimer >= 0 && m_ButtonAction != null)
        {
            // Real time is used so the 11 s wait still passes while Time.timeScale is zero. The
            // button appears only if an action was set.
            if (curTime - m_CancelTimer > c_WaitCancelDuration)
            {
                m_CancelTimer = -1;
                m_Button.Activate(true);
            }
        }

        //------
        if(m_SentenceTimer >= 0)
        {
            if(curTime - m_SentenceTimer > c_WaitSentenceDuration)
            {
                // The timer is cleared and not restarted here, so the sentence changes at most
                // once per fade in, 5 s after it ends.
                m_SentenceTimer = -1;
                
                //------
                int rnd = UnityEngine.Random.Range(c_SentenceMin, c_SentenceMax + 1);
                // Steps to another id in 1..7. With previous id 5 and a roll of 3, (5 + 3) % 7 + 1
                // = 2. A roll of 6 lands on the same id again.
                m_PreviousSentenceId = (byte)(((m_PreviousSentenceId + rnd) % c_SentenceMax) + c_SentenceMin);
                
                //------
                UpdateSentence();
            }
        }
    }

    //------
    public void StartFadingIn()
    {
        gameObject.SetActive(true);

        //------
        this.ClearAdditionalText();
    }

    //-----------
    public void EndFadingIn()
    {
        // The loading text comes from Text only at this point, once the screen is fully black.
        m_TextMesh.SetupTk2dTextMesh(m_Text);
        m_TextMesh.gameObject.SetActive(true);

        //----------
        float curTime = Time.realtimeSinceStartup;

        if(m_SentenceEnabled != 0){
            
            //------
            m_SentenceTimer = curTime;
            
            //------
            int levelId = GameManager.Instance.CurrentLevel.LevelId;

            // A valid level id picks a fixed first sentence: level 10 gives 10 % 7 + 1 = 4. A
            // negative id picks one at random.
            if(levelId < 0){
                m_PreviousSentenceId = (byte)UnityEngine.Random.Range(c_SentenceMin, c_SentenceMax + 1);
            }else{
                m_PreviousSentenceId = (byte)((levelId % c_SentenceMax) + c_SentenceMin);
            }

            //------
            UpdateSentence();
            
            //------
            m_SentenceTextMesh.gameObject.SetActive(true);
        }

        //------
        m_CancelTimer = curTime;
    }

    //-----------
    public void StartFadingOut()
    {
        m_TextMesh.gameObject.SetActive(false);
        m_SentenceTextMesh.gameObject.SetActive(false);

        //------
        this.ClearAdditionalText();
        // This also drops the action, so ButtonAction must be set again for the next fade.
        DeactivateButton();

        //------
        m_CancelTimer = -1;
        m_SentenceTimer = -1;
    }

    //-----------
    public void EndFadingOut()
    {
        gameObject.SetActive(false);

        //------
        m_ButtonAction = null;
    }

    //-----------
    public float Alpha
    {
        set {
            // Only the background sprite fades. The texts are shown or hidden instead.
            m_Background.SetAlpha(value);
        }
    }

    //-----------
    public string Text
    {
        set {
            m_Text = value;
        }
    }

    //-----------
    public bool SentenceEnabled
    {
        set {
            m_SentenceEnabled = value ? (byte)1 : (byte)0;
        }
    }

    //-----------
    public System.Action ButtonAction
    {
        set {
            m_ButtonAction = value;
        }
    }

    //-----------
    public void UpdateProgressBarPercent(float val)
    {
    }

    //-----------
    public void UpdateAdditionalText(string text)
    {
        GameObject updateText = m_AdditionalTextMesh.gameObject;

        if(!updateText.activeSelf){
            updateText.SetActive(true);
        }

        // The new text is appended to what is already shown. StartFadingIn and StartFadingOut
        // clear it.
        m_AdditionalTextMesh.SetupTk2dTextMesh(string.Format("{0}{1}", m_AdditionalTextMesh.text, text));
    }

    //-----------
    public void ClearAdditionalText()
    {
        m_AdditionalTextMesh.SetupTk2dTextMesh(string.Empty);
        m_AdditionalTextMesh.gameObject.SetActive(false);
    }
    
    //-----------
    public void OnButtonPressed()
    {
        if(m_ButtonAction != null)
        {
            m_ButtonAction();
        }
    }

    //-----------
    public void DeactivateButton()
    {
        m_ButtonAction = null;

        m_Button.Activate(false);
    }

    //-----------
    void UpdateSentence()
    {
        // The id is formatted with two digits, so the keys run from Sentence_01 to Sentence_07.
        m_SentenceTextMesh.SetupTk2dTextMesh(Localization.GetLocalizedText(string.Format("Sentence_{0}", m_PreviousSentenceId.ToString("D2"))));
    }
}
