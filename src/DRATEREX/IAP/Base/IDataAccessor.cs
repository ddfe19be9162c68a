/*
 * Loads, saves and checks for stored string data, and accepts an Action for when the data is
 * altered.
 */
using System;

namespace DRATEREX.IAP.Base
{
	public interface IDataAccessor
	{
		void SetDataAlteredAction(Action action);

		string LoadData();

		void SaveData(string data);

		bool DataExists();
	}
}
