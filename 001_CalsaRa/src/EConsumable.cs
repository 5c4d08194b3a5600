/*
 * Identifies the two purchasable credit pack kinds.
 */
using UnityEngine;



public enum EConsumable{
	credits_x10, credits_x30

	}
