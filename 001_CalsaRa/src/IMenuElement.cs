/*
 * A touchable menu entry that can be activated, registered or unregistered for touch, and exposes
 * its visual element.
 */
using UnityEngine;

public interface IMenuElement:ITouchable
{


    void Activate(bool b);
    void RegisterTouchable(bool b);

    IVisualMenuElement IElement { get; }
}
