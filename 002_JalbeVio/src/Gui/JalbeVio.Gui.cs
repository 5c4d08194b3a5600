/*
 * Holds the inspector-set configuration of a scrolling list and turns it into runtime data. The
 * four serializable classes group touch, mouse-wheel, auto-scroll and editor-drawing values, and
 * ScrollSettings holds one instance of each. ScrollSettings hides its element templates in Awake
 * and recomputes the touch area as screen fractions on every Update. It draws the layout as
 * gizmos, and InstantiateTemplate clones templates on request, finding the element setting through
 * GetTemplate and then the template by its exact name.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using JalbeVio;

namespace JalbeVio.Gui
{
    /// <summary>
    /// Touch-input values; of its fields only m_TouchArea has an accessor, which ScrollSettings
    /// reads for gizmos and for the relative touch area.
    /// </summary>
    [Serializable]
    public class TouchSettings
    {
        [SerializeField]
        private Boolean m_ScrollIfAllVisible = false;

        /// <summary>
        /// Box in the object's local space; ComputeRelativeTouchAreas adds the object's world
        /// position to its center.
        /// </summary>
        [SerializeField]
        private Bounds m_TouchArea = new Bounds();

        protected internal virtual Bounds TouchArea { get { return m_TouchArea; } }

        [SerializeField]
        private Single m_AccumulatorDeceleration = 5.0f;

        [SerializeField]
        private Single m_OutOfRangeSpeed = 10.0f;
    }

    [Serializable]
    public class MouseWheelSettings
    {
        [SerializeField]
        private Single m_MouseWheelCoef = 60.0f;
    }

    [Serializable]
    public class AutoScrollSettings
    {
        [SerializeField]
        private Single m_AutoScrollSpeed = 0;

        [SerializeField]
        private Boolean m_AutoScrollLoop = false;

        [SerializeField]
        private Single m_AutoScrollWaitDuration = 1.0f;

        [SerializeField]
        private Single m_AutoScrollWaitLoopDuration = 1.0f;
    }

    /// <summary>
    /// Values that OnDrawGizmos reads to draw the scroll layout; the colour defaults are
    /// translucent red for touch, blue for fade and padding, and green for the element.
    /// </summary>
    [Serializable]
    public class ScrollSettingsEditor
    {
        [SerializeField]
        private Boolean m_HorizontalScrollArea = false;

        [SerializeField]
        private Boolean m_ReversedScrollArea = false;

        [SerializeField]
        private Color m_TouchAreaColor = new Color32(255, 0, 0, 100);

        [SerializeField]
        private Color m_FadeAreaColor = new Color32(0, 0, 255, 40);

        [SerializeField]
        private Color m_ElementAreaColor = new Color32(0, 255, 0, 40);

        [SerializeField]
        private Color m_PaddingAreaColor = new Color32(0, 0, 255, 40);

        /// <summary>
        /// Index into m_ElementSettings of the element drawn as a sample; when it is out of range,
        /// no element or padding is drawn.
        /// </summary>
        [SerializeField]
        private Int32 m_DrawElementIndex = 0;

        /// <summary>
        /// When true, the sample is moved from the touch-area center to the slot of the last
        /// element that fits, as computed in OnDrawGizmos.
        /// </summary>
        [SerializeField]
        private Boolean m_DrawElementAtLastPosition = false;

        internal Boolean HorizontalScrollArea	    { get { return m_HorizontalScrollArea; } }

        internal Boolean ReversedScrollArea		    { get { return m_ReversedScrollArea; } }

        internal Color TouchAreaColor				{ get { return m_TouchAreaColor; } }

        internal Color FadeAreaColor				{ get { return m_FadeAreaColor; } }

        internal Color ElementAreaColor				{ get { return m_ElementAreaColor; } }

        internal Color PaddingAreaColor				{ get { return m_PaddingAreaColor; } }

        internal Int32 DrawElementIndex             { get { return m_DrawElementIndex; } }

        internal Boolean DrawElementAtLastPosition  { get { return m_DrawElementAtLastPosition; } }
    }

    public class ScrollSettings : XKBehaviour
    {
        public enum EAtStart
        {
            Filled,
            Empty,
        }

        [SerializeField]
        private EAtStart m_AtStart = EAtStart.Filled;

        [SerializeField]
        private Single m_FadeSize = 0.0f;

        [SerializeField]
        private Single m_Padding = 0.0f;

        /// <summary>
        /// One entry per kind of element; GetTemplate searches them in array order.
        /// </summary>
        [SerializeField]
        private ScrollElementSettings[] m_ElementSettings = new ScrollElementSettings[0];

        [SerializeField]
        private Int32 m_ElementLoadedMin = 10;

        [SerializeField]
        private Single m_CameraHeight = 100.0f;

        /// <summary>
        /// Screen-relative point that ComputeRelativeTouchAreas adds the scaled touch-area minimum
        /// to, so (0.5, 0.5) puts world offset zero at the screen center.
        /// </summary>
        [SerializeField]
        private Vector2 m_CameraCenterRelative = new Vector2(0.5f, 0.5f);

        [SerializeField]
        private Quaternion m_CameraRot = Quaternion.identity;

        [SerializeField]
        private TouchSettings m_TouchSettings = null;

        [SerializeField]
        private MouseWheelSettings m_MouseWheelSettings = null;

        [SerializeField]
        private AutoScrollSettings m_AutoScrollSettings = null;

        [SerializeField]
        private ScrollSettingsEditor m_EditorSettings = null;

        /// <summary>
        /// Touch area as fractions of the screen, rebuilt by ComputeRelativeTouchAreas on every
        /// Update.
        /// </summary>
        private Rect m_RelativeTouchArea;

        /// <summary>
        /// For each setting with no assigned templates, asks Finder with this object and the
        /// setting's Name, and logs an error if none result; every template is then deactivated so
        /// it serves only as a source for clones.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (m_ElementSettings != null)
            {
                if (m_ElementSettings.Length == 0) { XKLog.Log("Warning", "The element settings array is empty"); }

                for (int i = 0; i < m_ElementSettings.Length; i++)
                {
                    ScrollElementSettings setting = m_ElementSettings[i];
                    if (setting.Templates.Length == 0) { setting.Templates = Finder.FindGameObjectsC(gameObject, m_ElementSettings[i].Name, false); }
                    if (setting.Templates.Length == 0) { XKLog.Log("Error", "ScrollSettings." + setting.Name + " is invalid"); }

                    for (int j = 0; j < setting.Templates.Length; j++) { setting.Templates[j].SetActive(false); }
                }

                ComputeRelativeTouchAreas();
            }
        }

        /// <summary>
        /// Recomputing each frame keeps the relative area in step with screen size, object position
        /// and the camera fields, which all have setters.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            ComputeRelativeTouchAreas();
        }

        /// <summary>
        /// Setting Gizmos.matrix to localToWorldMatrix makes every cube below use the object's
        /// local coordinates; drawing stops early if any of the three settings references is null.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (m_TouchSettings == null)     { return; }
            if (m_EditorSettings == null)    { return; }
            if (m_ElementSettings == null)   { return; }

            Bounds touchArea = m_TouchSettings.TouchArea;

            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = m_EditorSettings.TouchAreaColor;
            Gizmos.DrawCube(
                touchArea.center,
                touchArea.size
            );

            // Fade area :
            Gizmos.color = m_EditorSettings.FadeAreaColor;
            // Two fade bands are passed a coordinate half a fade size inside the max and min edges
            // of the scroll axis, with m_FadeSize as their size on that axis.
            if (m_EditorSettings.HorizontalScrollArea)     { Gizmos.DrawCube(touchArea.center.X(touchArea.max.x - m_FadeSize * 0.5f), touchArea.size.X(m_FadeSize)); }
            else                                           { Gizmos.DrawCube(touchArea.center.Y(touchArea.min.y + m_FadeSize * 0.5f), touchArea.size.Y(m_FadeSize)); }
            if (m_EditorSettings.HorizontalScrollArea)     { Gizmos.DrawCube(touchArea.center.X(touchArea.min.x + m_FadeSize * 0.5f), touchArea.size.X(m_FadeSize)); }
            else                                           { Gizmos.DrawCube(touchArea.center.Y(touchArea.max.y - m_FadeSize * 0.5f), touchArea.size.Y(m_FadeSize)); }

            // Element :
            if (m_ElementSettings.IsInRange(m_EditorSettings.DrawElementIndex))
            {
                ScrollElementSettings setting = m_ElementSettings[m_EditorSettings.DrawElementIndex];
                if (setting != null)
                {
                    float lastElementOffset = 0.0f;

                    // elemSize is one element plus all its padding, and the count is rounded up to
                    // include a partly visible one: vertical size 200, fade 10 and elemSize 40
                    // give ceil(180 / 40) = 5, so the offset is 100 - 200 = -100, or +100 when
                    // reversed; the horizontal signs are the opposite.
                    if (m_EditorSettings.DrawElementAtLastPosition)
                    {
                        float elemSize = setting.Height + m_Padding + setting.PaddingBefore + setting.PaddingAfter;
                        if (m_EditorSettings.HorizontalScrollArea)
                        {
                            int maxElemInLine = Mathf.CeilToInt((touchArea.size.x - m_FadeSize * 2.0f) / elemSize);
                            if (m_EditorSettings.ReversedScrollArea)    { lastElementOffset = touchArea.extents.x - maxElemInLine * elemSize; }
                            else                                        { lastElementOffset = maxElemInLine * elemSize - touchArea.extents.x; }
                        }
                        else
                        {
                            int maxElemInLine = Mathf.CeilToInt((touchArea.size.y - m_FadeSize * 2.0f) / elemSize);
                            if (m_EditorSettings.ReversedScrollArea)    { lastElementOffset = maxElemInLine * elemSize - touchArea.extents.y; }
                            else                                        { lastElementOffset = touchArea.extents.y - maxElemInLine * elemSize; }
                        }
                    }

                    Gizmos.color = m_EditorSettings.ElementAreaColor;
                    if (m_EditorSettings.HorizontalScrollArea)      { Gizmos.DrawCube(new Vector3(touchArea.center.x + lastElementOffset, touchArea.center.y, 0.0f), touchArea.size.X(setting.Height)); }
                    else                                            { Gizmos.DrawCube(new Vector3(touchArea.center.x, touchArea.center.y + lastElementOffset, 0.0f), touchArea.size.Y(setting.Height)); }

                    // Each padding band sits flush against the element: Height 30, Padding 4 and
                    // PaddingBefore 3 give a band of size 5 whose center is (30 + 2 + 3) * 0.5 =
                    // 17.5 from the element center, which is 15 + 2.5. The before band is on +y
                    // when vertical and on -x when horizontal.
                    Gizmos.color = m_EditorSettings.PaddingAreaColor;
                    float offset = (setting.Height + m_Padding * 0.5f + setting.PaddingBefore) * 0.5f;
                    float scale = m_Padding * 0.5f + setting.PaddingBefore;
                    if (m_EditorSettings.HorizontalScrollArea)      { Gizmos.DrawCube(new Vector3(touchArea.center.x + lastElementOffset - offset, touchArea.center.y, 0.0f), touchArea.size.X(scale)); }
                    else                                            { Gizmos.DrawCube(new Vector3(touchArea.center.x, touchArea.center.y + lastElementOffset + offset, 0.0f), touchArea.size.Y(scale)); }

                    offset = (setting.Height + m_Padding * 0.5f + setting.PaddingAfter) * 0.5f;
                    scale = m_Padding * 0.5f + setting.PaddingAfter;
                    if (m_EditorSettings.HorizontalScrollArea)      { Gizmos.DrawCube(new Vector3(touchArea.center.x + lastElementOffset + offset, touchArea.center.y, 0.0f), touchArea.size.X(scale)); }
                    else                                            { Gizmos.DrawCube(new Vector3(touchArea.center.x, touchArea.center.y + lastElementOffset - offset, 0.0f), touchArea.size.Y(scale)); }
                }
            }

            // Reset :
            Gizmos.color = Color.white;
            // Resetting the shared Gizmos state keeps later gizmo drawing out of this object's
            // local space.
            Gizmos.matrix = Matrix4x4.identity;
        }

        /// <summary>
        /// Returns a clone parented to this object at its local origin, or null when no template in
        /// the matched setting has exactly templateName.
        /// </summary>
        public GameObject InstantiateTemplate(string templateName)
        {
            GameObject newElement = null;

            ScrollElementSettings setting = GetTemplate(templateName);
            if (setting.IsValid("ScrollSettings." + templateName) && setting.Templates != null)
            {
                for (int i = 0; i < setting.Templates.Length; i++)
                {
                    GameObject template = setting.Templates[i];
                    if (template.name == templateName)
                    {
                        // The template is activated only around Instantiate so that the clone is
                        // created active while the template stays hidden afterwards.
                        template.SetActive(true);
                        Transform templateTR = template.transform;
                        newElement = Instantiate(template, templateTR.position, templateTR.rotation) as GameObject;
                        newElement.name = templateName;
                        newElement.transform.SetParent(transform);
                        newElement.transform.localPosition = Vector3.zero;
                        template.SetActive(false);
                        break;
                    }
                }
            }

            // On failure, the log lists the matched setting's template count and names to show
            // what was available.
            if (!newElement.IsValid("instance of " + templateName) && setting != null)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("{0} templates\n", setting.Templates.Length.ToString());
                for (int i = 0; i < setting.Templates.Length; i++) { builder.AppendLine(setting.Templates[i].name); }
                XKLog.Log("Error", builder.ToString());
            }

            return newElement;
        }

        /// <summary>
        /// Keeps the center and rotates the size vector into local space, without the
        /// world-position offset that ComputeRelativeTouchAreas adds.
        /// </summary>
        private Bounds ComputeTouchArea()
        {
            Bounds touchArea = m_TouchSettings.TouchArea;
            return new Bounds(touchArea.center, transform.InverseTransformDirection(touchArea.size));
        }

        /// <summary>
        /// A world length maps to length / (2 * CameraHeight) of the screen height, and to that
        /// times the aspect ratio for width. Height 100 on 1920x1080 gives ratio 0.0028125. Bounds
        /// min (-50, -40) and size (100, 80) with center (0.5, 0.5) then give x 0.359375, y 0.3, w
        /// 0.28125 and height 0.4.
        /// </summary>
        private void ComputeRelativeTouchAreas()
        {
            Bounds touchArea = m_TouchSettings.TouchArea;
            var bounds = new Bounds(touchArea.center + transform.position, transform.InverseTransformDirection(touchArea.size));

            float h = m_CameraHeight * 2.0f;
            float ratio = Screen.height / (h * Screen.width);

            float x = m_CameraCenterRelative.x + bounds.min.x * ratio;
            float y = m_CameraCenterRelative.y + bounds.min.y / h;
            float w = bounds.size.x * ratio;
            float z = bounds.size.y / h;
            m_RelativeTouchArea = new Rect(x, y, w, z);
        }

        /// <summary>
        /// Returns the first setting whose Name is a substring of templateName, so a setting named
        /// "Item" placed earlier shadows a later "ItemLarge". It returns null when none matches.
        /// </summary>
        public ScrollElementSettings GetTemplate(string templateName)
        {
            for (int i = 0; i < m_ElementSettings.Length; i++)
            {
                ScrollElementSettings settings = m_ElementSettings[i];
                if (templateName.Contains(settings.Name)) { return settings; }
            }

            return null;
        }

        public virtual ScrollElementSettings[] ElementSettings  { get { return m_ElementSettings; } }
        public virtual EAtStart AtStart                         { get { return m_AtStart; } set { m_AtStart = value; } }
        public virtual Int32 ElementLoadedMin                   { get { return m_ElementLoadedMin; } set { m_ElementLoadedMin = value; } }

        public virtual Single CameraHeight                      { get { return m_CameraHeight; } set { m_CameraHeight = value; } }
        public virtual Vector2 CameraCenterRelative             { get { return m_CameraCenterRelative; } set { m_CameraCenterRelative = value; } }
        public virtual Quaternion CameraRot                     { get { return m_CameraRot; } set { m_CameraRot = value; } }

        public virtual Bounds TouchArea                         { get { return m_TouchSettings.TouchArea; } }
        public virtual Rect RelativeTouchArea                   { get { return m_RelativeTouchArea; } }
        
        public virtual Single FadeSize                              { get { return m_FadeSize; } set { m_FadeSize = value; } }
        public virtual Single Padding                               { get { return m_Padding; } set { m_Padding = value; } }
        public         TouchSettings TouchSettings                  { get { return m_TouchSettings; } }
        public         MouseWheelSettings MouseWheelSettings        { get { return m_MouseWheelSettings; } }
        public         AutoScrollSettings AutoScrollSettings        { get { return m_AutoScrollSettings; } }
    }
}
