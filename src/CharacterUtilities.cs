/*
 * Turns a CharacterID into its display name through a fixed table of six entries; an ID not in the
 * table makes the indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;

public static class CharacterUtilities
{
	private static Dictionary< CharacterID , string > IDStringTable = new Dictionary< CharacterID , string >
	{
		{ CharacterID.None	, "None"	},
		{ CharacterID.Bip	, "Bip"		},
		{ CharacterID.ZenleTix	, "ZenleTix"	},
		{ CharacterID.Hoopa	, "Hoopa"	},
		{ CharacterID.Moo	, "Moo"		},
		{ CharacterID.Olette	, "Olette"	}
	};

	public static string AsString ( this CharacterID command )
	{
		return IDStringTable[ command ];
	}
}
