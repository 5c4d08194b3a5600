/*
 * An equipment slot with an open call taking a flag, plus a selection state.
 */
using UnityEngine;

public interface ISlotEquipment {
	void OpenSlotWithAnim (bool b);
	bool IsSelected { get; }
}
