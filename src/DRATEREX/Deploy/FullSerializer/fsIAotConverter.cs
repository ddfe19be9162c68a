/*
 * Exposes the Type a converter handles and its fsAotVersionInfo.
 */
using System;

namespace DRATEREX.Deploy.FullSerializer
{
	public interface fsIAotConverter
	{
		Type ModelType
		{
			get;
		}

		fsAotVersionInfo VersionInfo
		{
			get;
		}
	}
}
