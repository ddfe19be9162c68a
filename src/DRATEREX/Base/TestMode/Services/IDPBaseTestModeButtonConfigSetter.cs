/*
 * Write-only setters for a test mode button's text and color.
 */
using UnityEngine;

namespace DRATEREX.Base.TestMode.Services
{
	public interface IDPBaseTestModeButtonConfigSetter
	{
		string ButtonText
		{
			set;
		}

		Color ButtonColor
		{
			set;
		}
	}
}
