/*
 * Maps every ContainerType listed in IDStringTable, from None through SaladDressing, to a display
 * string, using a static dictionary built once when the class is first used.
 */
using System.Collections.Generic;

public static class ContainerUtilities
{
	private static Dictionary< ContainerType , string > IDStringTable = new Dictionary< ContainerType , string >
	{
		{ ContainerType.None			, "None"		},
		{ ContainerType.TinyGlass       , "TinyGlass"   },
		{ ContainerType.Glass			, "Glass"       },
		{ ContainerType.TinyPlastic     , "TinyPlastic" },
		{ ContainerType.Plastic         , "Plastic"     },
		{ ContainerType.Organic			, "Organic"     },
		{ ContainerType.PastaSauce      , "PastaSauce"  },
		{ ContainerType.PizzaSauce      , "PizzaSauce"  },
		{ ContainerType.Cheese			, "Cheese"      },
		{ ContainerType.CheeseStick     , "CheeseStick" },
		{ ContainerType.FlagStick       , "FlagStick"   },
		{ ContainerType.OliveStick      , "OliveStick"  },
		{ ContainerType.Rice			, "Rice"        },
		{ ContainerType.Salt			, "Salt"        },
		{ ContainerType.Pepper          , "Pepper"      },
		{ ContainerType.ChiliPowder     , "ChiliPowder" },
		{ ContainerType.SaladDressing   , "SaladDressing" },
	};
	
	/// <summary>
	/// Extension lookup; an enum value not entered in the table throws KeyNotFoundException here
	/// instead of returning a fallback.
	/// </summary>
	public static string AsString ( this ContainerType value )
	{
		return IDStringTable[ value ];
	}
}
