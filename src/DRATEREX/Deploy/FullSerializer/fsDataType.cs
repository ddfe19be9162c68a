using System;

namespace DRATEREX.Deploy.FullSerializer
{
	/// <summary>
	/// A distinct type from DRATEREX.Base.FullSerializer.fsDataType with the same members. The two
	/// are not assignable to each other without a cast.
	/// </summary>
	public enum fsDataType
	{
		Array,
		Object,
		Double,
		Int64,
		Boolean,
		String,
		Null
	}
}
