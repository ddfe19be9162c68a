/*
 * Maps each CameraTargetTag value, including None and Any, to a display string through a fixed
 * dictionary. AsString is an extension method, so callers write tag.AsString(). A value absent
 * from the table makes the indexer throw KeyNotFoundException rather than return null.
 */
using System.Collections.Generic;

public static class CameraTargetUtilities
{
	private static Dictionary< CameraTargetTag , string > IDStringTable = new Dictionary< CameraTargetTag , string >
	{
		{ CameraTargetTag.Overview	, "Overview"	},
		{ CameraTargetTag.Table		, "Table"		},
		{ CameraTargetTag.Stove		, "Stove"		},
		{ CameraTargetTag.Slice		, "Slice"		},
		{ CameraTargetTag.Recipe		, "Recipe"		},
		{ CameraTargetTag.Sink		, "Sink"		},
		{ CameraTargetTag.Oven		, "Oven"		},
		{ CameraTargetTag.Fridge		, "Fridge"		},
		{ CameraTargetTag.Blender		, "Blender"		},
		{ CameraTargetTag.Feeding	, "Feeding"	},
		{ CameraTargetTag.Barbecue	, "Barbecue"	},
		{ CameraTargetTag.Cleaning	, "Cleaning"	},
		{ CameraTargetTag.TrashBin	, "TrashBin"	},
		{ CameraTargetTag.MichelinAward	, "MichelinAward"	},
		{ CameraTargetTag.None		, "None"		},
		{ CameraTargetTag.Any		, "Any"			},
	};
	
	public static string AsString ( this CameraTargetTag value )
	{
		return IDStringTable[ value ];
	}
}
