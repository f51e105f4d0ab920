using System;
using System.IO.Ports;
using System.Net.Sockets;
using Valnelix.IO.Communication;
using Valnelix.IO.Network;

namespace Valnelix.IO.Communication
{
	/// <summary>
	/// The PW Serial interface using a TCP/IP socket
	/// </summary>
	internal class PWSerialTcpInterface : PWAbstractSerialInterface
	{
		internal PWSerialTcpInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
			:base(pvPortIdentifier, pvNetworkInterface)
		{
			// The constructor throws after the base constructor has run, so this TCP transport
			// can't be created yet. Every member below throws as well.
			throw new NotImplementedException();
		}

		/// <summary>
		/// close port/stream
		/// </summary>
		public override void Close()
		{
			// Like every member of this class, this throws NotImplementedException.
			throw new NotImplementedException();
		}

		/// <summary>
		/// open port/stream
		/// </summary>
		/// <returns></returns>
		public override bool Open()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// send raw string
		/// </summary>
		/// <param name="pvData"></param>
		public override void SendRawData(string pvData)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// send raw byte
		/// </summary>
		/// <param name="pvData"></param>
		public override void SendRawData(byte[] pvData)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// send raw char
		/// </summary>
		/// <param name="pvData"></param>
		public override void SendRawData(char[] pvData)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// is port/stream open?
		/// </summary>
		/// <returns></returns>
		public override bool IsOpen()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// discard contents in the input buffer
		/// </summary>
		public override void DiscardInBuffer()
		{
			throw new NotImplementedException();
		}
	}
}
