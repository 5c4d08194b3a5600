/*
 * The visual side of a menu element: its GameObject, activation flag, name, center and color.
 */
using UnityEngine;

public interface IVisualMenuElement
{
    GameObject Obj { get; }
    bool Activated { get; set; }
    string Name { get; }
    Vector3 TouchableCenter { get; }
    Color VisualColor { get; set; }
}
