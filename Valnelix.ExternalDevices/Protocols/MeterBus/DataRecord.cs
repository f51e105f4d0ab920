/*
 * Data holder for one parsed meter-bus data record: the raw bytes, the information and value
 * fields with their extensions, the record bytes and a decoded value in Data. It does no parsing,
 * and nothing here checks that the parts agree with RawData.
 */
using System;
using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    public class DataRecord
    {
        public object Data;

        public byte[] RawData
        {
            get;
            set;
        }

        public DataRecordType Type
        {
            get;
            set;
        }

        public byte[] DataInformation
        {
            get;
            set;
        }

        public byte DataInformationField
        {
            get;set;
        }

        public byte[] DataInformationFieldExtension
        {
            get;
            set;
        }

        public byte[] ValueInformation
        {
            get;
            set;
        }

        public byte ValueInformationField
        {
            get;
            set;
        }

        public byte[] ValueInformationFieldExtension
        {
            get;
            set;
        }

        public byte[] RecordData
        {
            set;get;
        }
    }
}
