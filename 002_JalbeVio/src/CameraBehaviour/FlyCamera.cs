/*
 * Moves and turns a free-flying debug camera each frame from keyboard and mouse input. Update
 * runs, in order, lock toggling, speed-modulation keys, movement and orientation, then F1–F12
 * preset handling. With no parent node the camera moves with the arrows and PageUp/PageDown and
 * turns with mouse deltas. A parent node makes it copy that node's position and, unless free
 * targeting is on, its rotation; a target node replaces the rotation with LookAt. Presets keep
 * position and rotation in PlayerPrefs and can be stored, jumped to, or previewed while a function
 * key is held, and OnGUI draws a help overlay with the lock state.
 */
using UnityEngine;
using JalbeVio.UnityGUI;
using JalbeVio.Data;


namespace JalbeVio.CameraBehaviour
{
    [AddComponentMenu("FenmetraTools/Camera/FlyCamera")]
    public class FlyCamera : XKBehaviour
    {
        [SerializeField]
        private Color m_HelpColor = Color.red;
      
        [SerializeField]
        private float m_MainSpeed = 25f; //regular speed
        [SerializeField]
        private float m_ShiftModulation = 0.1f;
        [SerializeField]
        private float m_Shift = 0.5f;
        [SerializeField]
        private float m_MouseSensitivity = 0.25f; //how sensitive it with mouse

        [SerializeField]
        private bool m_DisplayGuiAtStart = true;
        private bool m_DisplayGui = true;

        [SerializeField]
        private Transform m_ParentNode;
        [SerializeField]
        private Transform m_TargetNode;
        [SerializeField]
        private bool m_FreeTargeting;

        [SerializeField]
        private bool m_Locked;

        #region Properties
        public float MainSpeed { get { return m_MainSpeed; } set { m_MainSpeed = value; } }
        public float MouseSensitivity { get { return m_MouseSensitivity; } set { m_MouseSensitivity = value; } }

        public Transform ParentNode     { get { return m_ParentNode; }      set { m_ParentNode = value; } }
        public Transform TargetNode     { get { return m_TargetNode; }      set { m_TargetNode = value; } }
        public bool      FreeTargeting  { get { return m_FreeTargeting; }   set { m_FreeTargeting = value; } }
        
        #endregion

        /// <summary>
        /// Mouse position from the previous frame. OrientateCamera also uses it as scratch space
        /// before UpdateTransform overwrites it with the current position.
        /// </summary>
        private Vector3 m_LastMouse = Vector3.zero;

        /// <summary>
        /// Transform saved when a preset preview starts and restored when its key is released.
        /// </summary>
        private Vector3 m_LastPosition = Vector3.zero;
        private Quaternion m_LastRotation = Quaternion.identity;


        protected override void Start()
        {
            base.Start();

            m_LastMouse = Input.mousePosition;
        }

        protected override void Update()
        {
            UpdateLocking();
            UpdateShiftModulation();
            UpdateTransform();
            SaveAndLoadPresets();

            if (Input.GetKeyDown(KeyCode.H))
            {
                m_DisplayGui = !m_DisplayGui;
            }
        }

        private void OnEnable()
        {
            // Each enable resets help visibility to the inspector value, so any earlier H toggling
            // is lost.
            m_DisplayGui = m_DisplayGuiAtStart;
        }

        private void OnGUI()
        {
            if (m_DisplayGui)
            {
                GUIStyle style = new GUIStyle();
                style.alignment = TextAnchor.UpperRight;
                Rect rect = ScreenDevice.CreateRect(0.05f, 0.05f, 0.9f, 0.9f);

                // Help
                string text = "";

                // The help text starts with an empty line so that the Locked label, drawn in the
                // same rect with the same alignment, sits on the first line above it.
                text += "\n";
                text += "FlyCamera shortcuts...\n";
                text += "\n";
                text += "Move: Arrows\n";
                text += "Modulate move speed: Shift\n";
                text += "Modulate move speed modulation: + and -\n";
                text += "\n";
                text += "Create Preset: Control + F1 - F12\n";
                text += "Goto Preset: Shift + F1 - F12\n";
                text += "Previsualize Preset: F1 - F12\n";
                text += "\n";
                text += "Lock / Unlock Camera: Right Click\n";
                text += "\n";
                text += "\n";
                text += "A few more ajustments can be made on this script (Look for Camera3D)\n";
                text += "\n";
                text += "\n";
                text += "\n";
                text += "Deactivate FlyCam: F + C\n";
                text += "Show / Hide Help: H\n";

                style.normal.textColor = m_HelpColor;
                GUI.Label(rect, text, style);

                // Lock
                text = "Locked: " + m_Locked + "\n";
                style.normal.textColor = m_Locked ? Color.red : Color.green;
                GUI.Label(ScreenDevice.CreateRect(0.05f, 0.05f, 0.9f, 0.9f), text, style);
            }
        }
        
        /// <summary>
        /// Adds up the unit direction vectors of the held keys without normalizing. Opposite keys
        /// cancel, and diagonals are longer: forward plus right has a length of about 1.414, so
        /// diagonal motion is faster.
        /// </summary>
        private Vector3 GetBaseInput()
        { //returns the basic values, if it's 0 than it's not active.
            Vector3 v_velocity = new Vector3();
            if (Input.GetKey(KeyCode.UpArrow))
            {
                v_velocity += transform.forward;
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                v_velocity -= transform.forward;
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                v_velocity -= transform.right;
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                v_velocity += transform.right;
            }
            if (Input.GetKey(KeyCode.PageUp))
            {
                v_velocity += transform.up;
            }
            if (Input.GetKey(KeyCode.PageDown))
            {
                v_velocity -= transform.up;
            }
            return v_velocity;
        }

        private void UpdateLocking()
        {
            if (Input.GetMouseButtonDown(1))
            {
                m_Locked = !m_Locked;
            }
        }

        /// <summary>
        /// At most one step runs per frame, and minus wins if both keys go down together. Steps
        /// compound, so minus then plus turns 0.5 into 0.495, not back into 0.5.
        /// </summary>
        private void UpdateShiftModulation()
        {
            if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
            {
                m_Shift *= (1f - m_ShiftModulation);
                return;
            }
            if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Plus))
            {
                m_Shift *= (1f + m_ShiftModulation);
                return;
            }
        }

        private void UpdateTransform()
        {
            if (!m_Locked)
            {
                // A target node always overrides free targeting, so the flag is cleared on every
                // unlocked frame that has a target.
                if (m_TargetNode != null)
                {
                    m_FreeTargeting = false;
                }

                MoveCamera();
                OrientateCamera();
            }
            
            // Updated even while locked, so the first unlocked frame sees only the latest small
            // delta and not all the mouse movement made during the lock.
            m_LastMouse = Input.mousePosition;
        }

        private void OrientateCamera()
        {
            // Rotation priority: the target node first, then mouse look when there is no parent or
            // free targeting is on, and otherwise a copy of the parent's rotation.
            if (m_TargetNode != null)
            {
                transform.LookAt(m_TargetNode);
            }
            else if (!m_ParentNode || m_FreeTargeting)
            {
                // The screen delta becomes Euler increments: horizontal movement changes yaw,
                // vertical movement changes pitch with the sign flipped, and roll is forced to 0.
                // With sensitivity 0.25, moving 40 pixels right adds 10 degrees of yaw, and moving
                // 20 pixels up subtracts 5 degrees of pitch.
                m_LastMouse = Input.mousePosition - m_LastMouse;
                m_LastMouse = new Vector3(-m_LastMouse.y * m_MouseSensitivity, m_LastMouse.x * m_MouseSensitivity, 0);
                m_LastMouse = new Vector3(transform.eulerAngles.x + m_LastMouse.x, transform.eulerAngles.y + m_LastMouse.y, 0);
                transform.eulerAngles = m_LastMouse;
            }
            else if (m_ParentNode != null)
            {
                transform.eulerAngles = m_ParentNode.eulerAngles;
            }
        }

        private void MoveCamera()
        {
            if (m_ParentNode != null)
            {
                transform.position = m_ParentNode.position;
            }
            else
            {
                Vector3 v_velocity = GetBaseInput();

                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    // Example: with the default speed of 25 and a Shift factor of 0.5, holding
                    // Shift moves 12.5 units per second instead of 25.
                    v_velocity *= m_Shift;
                }

                v_velocity *= m_MainSpeed;

                v_velocity *= UnityEngine.Time.deltaTime;

                //Just moves the camera left/right/up/down
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                { //If player wants to move on X and Z axis only
                    // Holding Ctrl zeroes the world Y of this frame's step, so height stays
                    // constant.
                    v_velocity.y = 0;
                }

                transform.position = transform.position + v_velocity;
            }
        }

        private void SaveAndLoadPresets()
        {
            // Depends on F1 to F12 being consecutive KeyCode values. The key name, such as "F3",
            // prefixes the PlayerPrefs entries "F3Pos" and "F3Rot".
            for (KeyCode key = KeyCode.F1; key <= KeyCode.F12; ++key)
            {
                if (Input.GetKeyDown(key))
                {
                    string skeyName = key.ToString();

                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    {
                        StoreKey(skeyName);
                    }
                    else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        if (HasKey(skeyName))
                        {
                            RevertKey(skeyName);
                            m_Locked = true;
                        }
                    }
                    else if (HasKey(skeyName) && m_PrevisualizeKey == KeyCode.None)
                    {
                        m_LastPosition = transform.position;
                        m_LastRotation = transform.rotation;

                        m_PrevisualizeKey = key;
                        RevertKey(skeyName);
                    }
                }
                else if (Input.GetKeyUp(key) && m_PrevisualizeKey == key)
                {
                    transform.position = m_LastPosition;
                    transform.rotation = m_LastRotation;

                    m_PrevisualizeKey = KeyCode.None;
                }
            }
        }

        /// <summary>
        /// Key currently being previewed, or None when no preview is running.
        /// </summary>
        KeyCode m_PrevisualizeKey = KeyCode.None;

        /// <summary>
        /// A preset counts as present when its Pos entry exists; the Rot entry is not checked.
        /// </summary>
        private bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key + "Pos");
        }

        private void StoreKey(string key)
        {
            string position = Str.ToString(transform.position);
            string rotation = Str.ToString(transform.rotation);

            PlayerPrefs.SetString(key + "Pos", position);
            PlayerPrefs.SetString(key + "Rot", rotation);
        }

        private void RevertKey(string key)
        {
            string position = PlayerPrefs.GetString(key + "Pos", "");
            string rotation = PlayerPrefs.GetString(key + "Rot", "");

            transform.position = Str.FromString(position, Vector3.up);
            transform.rotation = Str.FromString(rotation, Quaternion.identity);
        }

    }
}
