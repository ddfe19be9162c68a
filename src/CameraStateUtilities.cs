/*
 * Maps each CameraState value to a display string through a fixed lookup table; a value missing
 * from the table makes the indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;

public static class CameraStateUtilities
{
	private static Dictionary< CameraState , string > IDStringTable = new Dictionary< CameraState , string >
	{
		{ CameraState.None			, "None"			},
		{ CameraState.Idle			, "Idle"			},
		{ CameraState.Transitioning	, "Transitioning"	}
	};

	public static string AsString ( this CameraState value )
	{
		return IDStringTable[ value ];
	}
}
