/*
 * Exposes the raw contents of a flash read as one string and as bytes. DataString joins each
 * LogData entry's Data in list order, and DataBytes hex-decodes that string; both are rebuilt on
 * every access.
 */
using System;
using System.Linq;
using System.Text;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Results.Flash
{
    public class PWRawReadFlashResult : PWReadFlashResult<PWFlashEntry>
    {

        public byte[] DataBytes
        {
            get
            {
                Int32 ret = 0;
                // The decoded count returned through ret is discarded.
                return PWHexEncoding.GetBytes(DataString, out ret);
            }
        }

        public String DataString
        {
            get
            {
                StringBuilder ret = new StringBuilder();
                for (Int32 i = 0; i < LogData.Count; i++)
                {
                    ret.Append(LogData[i].Data);
                }
                return ret.ToString();
            }
        }

        internal override void ParseAndAddData(PWFlashEntry pvEntry)
        {

            // Adds no parsing of its own; entries are stored as the base class does.
            base.ParseAndAddData(pvEntry);
        }
    }
}
