/*
 * Holds a value as a decimal digit string; the byte constructor pads it, so 7 becomes "07".
 */
using System;

namespace Valnelix.IO.DataTypes
{
	class BCD
	{
		public String Data { get; private set; }

		public BCD(byte pvValue)
		{
			this.SetData((String.Format("{0:00}", pvValue)));
		}

		public BCD()
		{

		}

		public void SetData(string pvData)
		{
			if (pvData == null || pvData.Length == 0)
			{
				this.Data = "";
			}
			else
			{
				Data = pvData;
			}
		}
	}
}
