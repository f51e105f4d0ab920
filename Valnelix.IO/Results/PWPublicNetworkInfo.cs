using System;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Information about a Valnelix scan for public networks
    /// </summary>
    public class PWPublicNetworkInfo : PWToStringObject
    {
        /// <summary>
        /// All fields are set once in the constructor and have no setters, so an instance is a
        /// fixed snapshot of one scan entry.
        /// </summary>
        private Byte _Channel;

        /// <summary>
        /// The Channel on which the network was found. Used to set module channel.
        /// </summary>
        /// <value>The channel.</value>
        internal Byte Channel
        {
            get
            {
                return this._Channel;
            }
        }

        private UInt64 _SourceMAC;

        /// <summary>
        /// The source mac.
        /// </summary>
        /// <value>The source MAC.</value>
        internal UInt64 SourceMAC
        {
            get
            {
                return this._SourceMAC;
            }
        }

        /// <summary>
        /// Public, unlike the MAC and channel fields, so callers can tell scanned networks apart by
        /// this id.
        /// </summary>
        private UInt64 _ExtendedPanID;
        /// <summary>
        /// The network's Extended Pan Id.
        /// </summary>
        /// <value>The extended pan id.</value>
        public UInt64 ExtendedPanId
        {
            get
            {
                return this._ExtendedPanID;
            }
        }

        /// <summary>
        /// Kept separate from ExtendedPanId although both are 64-bit identifiers; the constructor
        /// never merges or derives one from the other.
        /// </summary>
        private UInt64 _UniqueNetworkID;
        /// <summary>
        /// The network's unique id.
        /// </summary>
        /// <value>The unique network ID.</value>
        internal UInt64 UniqueNetworkID
        {
            get
            {
                return this._UniqueNetworkID;
            }
        }

        private UInt64 _NcMAC;
        /// <summary>
        /// The network module MAC
        /// </summary>
        /// <value>The Network module's MAC</value>
        public UInt64 NCMacId
        {
            get 
            { 
                return _NcMAC; 
            }
        }

        private UInt16 _PanId;
        /// <summary>
        /// Pan ID of the network 
        /// </summary>
        /// <value>The pan id.</value>
        public UInt16 PanId
        {
            get
            {
                return this._PanId;
            }
        }

        /// <summary>
        /// Position of this entry in the scan result, fixed when the entry is built and never
        /// recomputed.
        /// </summary>
        private Byte _Index;
        /// <summary>
        /// Gets the index of the network in the scan result. 
        /// </summary>
        /// <value>The index.</value>
        internal Byte Index
        {
            get
            {
                return this._Index;
            }
        }

        /// <summary>
        /// Arguments are stored as given, with no checks, so zero or duplicate values pass through
        /// unchanged.
        /// </summary>
        internal PWPublicNetworkInfo(Byte channel,
            UInt64 sourceMAC,
            UInt64 extendedPanID,
            UInt64 uniqueNetworkID,
            UInt64 NC,
            UInt16 panId,
            Byte index)
        {
            this._Channel = channel;
            this._SourceMAC = sourceMAC;
            this._ExtendedPanID = extendedPanID;
            this._UniqueNetworkID = uniqueNetworkID;
            this._NcMAC = NC;
            this._PanId = panId;
            this._Index = index;
        }

    }



}
