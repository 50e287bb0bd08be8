/*
 * Serializable set of four purchasable power-ups, implicitly numbered 0 to 3.
 */
using System;

namespace Variables
{
	[Serializable]
	public enum PurchasablePowerupType
	{
		HEADSTART,
		SAFETYGEAR,
		MAGNETBOOST,
        ENERGYDRINK
	}
}
