/*
 * Four serializable byte fields, b1 to b4, held by value.
 */
using System;

namespace DRATEREX.IAP.Base
{
	[Serializable]
	public struct ACTkByte4
	{
		public byte b1;

		public byte b2;

		public byte b3;

		public byte b4;
	}
}
