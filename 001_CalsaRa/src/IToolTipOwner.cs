/*
 * Receives the ToolTip instance assigned to the owner.
 */
using UnityEngine;

public interface IToolTipOwner {
	void SetToolTip (ToolTip toolTip);
}
