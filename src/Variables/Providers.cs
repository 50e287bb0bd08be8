/*
 * Serializable carrier list; LORROLIA is 0 here but 1 in TELCO_HOST.
 */
using System;

namespace Variables
{
	[Serializable]
	public enum Providers
	{
		LORROLIA,
		TELDERIA,
		QUALAZO,
		MELREVEX,
		FENTETOR,
		FREE
	}
}
