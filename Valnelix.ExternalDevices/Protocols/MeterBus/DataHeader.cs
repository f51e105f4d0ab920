/*
 * Wraps a fixed 12-byte M-Bus header and reads its fields at fixed offsets: bytes 0-3
 * identification, 4-5 manufacturer, 6 version, 7 medium, 8 access number, 9 status and 10-11
 * signature.
 */
using System;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
	public class DataHeader
	{
        public DataHeader()
            {
                RawData = new byte[12];
            }
        /// <summary>
        /// Null, or any length other than 12, gives an all-zero header instead of an error; a valid
        /// array is kept as is, so later changes to it show through.
        /// </summary>
        public DataHeader(byte[] data)
            {
            if(data == null || data.Length != 12)
            {
                RawData = new byte[12];
            }
            else
            {
                RawData = data;
            }
            }


		public byte[] RawData
        {
            get;
            private set;
        }

        public byte[] Identification
        {
            get 
            { 
                // The array properties return a new copy on each read, unlike RawData, which
                // returns the stored array.
                byte[] ident = new byte[4];
                Array.Copy(RawData, 0, ident, 0, ident.Length);
                return ident;
            }
        }

        public byte[] Manufacturer
        {
            get 
            { 
                byte[] man = new byte[2];
                Array.Copy(RawData, 4, man, 0, man.Length);
                return man;
            }
        }

        public byte Version
        {
            get { return RawData[6]; }
        }

        public MediumType Medium
        {
            // Any byte value is cast, including values the MediumType enum does not name.
            get { return (MediumType)RawData[7]; }
        }

        public Int32 AccessNumber
        {
            get { return Convert.ToInt32(RawData[8]); }
        }

        public MeterStatus Status
        {
            get { return new MeterStatus(RawData[9]); }
        }

        public byte[] Signature
        {
            get 
            { 
                byte[] sign = new byte[2];
                Array.Copy(RawData, 10, sign, 0, sign.Length);
                return sign;
            }
        }
	}
}
