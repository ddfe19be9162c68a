/*
 * Serialization hooks; the two that take fsData by ref may replace the data being written or read.
 */
using System;

namespace DRATEREX.Base.FullSerializer
{
	public interface fsISerializationCallbacks
	{
		void OnBeforeSerialize(Type storageType);

		void OnAfterSerialize(Type storageType, ref fsData data);

		void OnBeforeDeserialize(Type storageType, ref fsData data);

		void OnAfterDeserialize(Type storageType);
	}
}
