/*
 * Serializable set of three car types, numbered 0 to 2 by declaration order.
 */
using System;

namespace Variables
{
	[Serializable]
	public enum CarType
	{
		FOXTROT,
		HYRICANNE,
		MARCLAURENT
	}
}
