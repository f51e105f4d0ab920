/*
 * Connects a Modbus ethernet gateway record to a live ModbusDevice and turns parsed meter readings
 * into meter values. Get(EthernetDevice) finds or creates the stored PWGateway and fetches the one
 * cached ModbusGateway for its UUId. It then applies any matching model settings from
 * EthernetConfig.xml, copies the device's connection fields, stores them and runs Init again. Init
 * pushes host, port and timeout into the base device and subscribes to ResponseParsed. Parsed
 * responses are queued from that event and applied to meters only when ProcessResponses is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Valnelix.Debug;
using Valnelix.Core.Meters;
using Valnelix.Dal;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.Settings;
using Valnelix.Util;
using ModbusMeter = Valnelix.Core.Meters.ModbusMeter;

namespace Valnelix.Core.Gateways {
	public class ModbusGateway : ModbusDevice {
		/// <summary>
		/// Shared by all instances and null until the file has been found at least once.
		/// </summary>
		private static XmlDocument _ethernetSettingsXmlDoc;
		private PWGateway _gateway;

		public static ModbusGateway Get ( EthernetDevice ethernetDevice ) {
			PWGateway gateway = PWClassObject.GetByUuid ( typeof ( PWGateway ), ethernetDevice.Guid ) as PWGateway;
			// A gateway not yet in the database (Id 0) gets the type "modbus" here, so the type
			// check in Init accepts it.
			if ( gateway.Id == 0 )
				gateway.Type = "modbus";

			ModbusGateway mgw = Get ( gateway );

			// The cached instance may wrap a PWGateway object from an earlier call, so later edits
			// go to the object that instance actually uses rather than to the fresh lookup.
			gateway = mgw.Gateway;

			try {
				// The model settings file is loaded again on each call, so the types the meter
				// wizard has just saved apply. If the file is missing, the copy loaded last is
				// used, or model settings are skipped until the file appears.
				if ( File.Exists ( PWSettings.ModBusConfigFolder + "EthernetConfig.xml" ) ) {
					_ethernetSettingsXmlDoc = new XmlDocument ( );
					_ethernetSettingsXmlDoc.Load ( PWSettings.ModBusConfigFolder + "EthernetConfig.xml" );
				}


				if ( _ethernetSettingsXmlDoc != null ) {
					EthernetSettings settings = null;
					// The model GUID is tried first; the model name is the fallback when the GUID
					// is empty or matches nothing.
					if ( !string.IsNullOrEmpty ( ethernetDevice.ModelGuid ) )
						settings = WizardUtils.GetEthernetSettingByGUId ( _ethernetSettingsXmlDoc, ethernetDevice.ModelGuid );

					if ( null == settings )
						settings = WizardUtils.GetEthernetSettingByName ( _ethernetSettingsXmlDoc, ethernetDevice.Model );

					if ( null != settings )
						mgw.RefreshSettings ( settings );
				}
			} catch ( Exception ) {

			}

			// Connection fields from the device overwrite the stored ones on every call, and a
			// null or empty host becomes an empty string.
			gateway.Name = ethernetDevice.Name;
			gateway.Model = ethernetDevice.Model;
			gateway.Host = String.IsNullOrEmpty ( ethernetDevice.Host ) ? "" : ethernetDevice.Host;
			gateway.Port = ethernetDevice.Port;
			gateway.SetParameter ( "etti", ethernetDevice.SocketTimeout );
			gateway.Store ( );

			// Init runs again so the new host, port and timeout reach the base device and the
			// settings object.
			mgw.Init ( gateway );

			return mgw;
		}

		/// <summary>
		/// Returns one instance per UUId; the lock keeps two threads from each creating an instance
		/// for the same new UUId.
		/// </summary>
		public static ModbusGateway Get ( PWGateway gway ) {
			ModbusGateway mgw;
			lock ( _modbusGateways ) {
				if ( !_modbusGateways.TryGetValue ( gway.UUId, out mgw ) ) {
					mgw = new ModbusGateway ( gway );
					_modbusGateways [ gway.UUId ] = mgw;
				}
			}

			return mgw;
		}

		private static List<ModbusGateway> List {
			get { return new List<ModbusGateway> ( _modbusGateways.Values ); }
		}
		private static Dictionary<string, ModbusGateway> _modbusGateways = new Dictionary<string, ModbusGateway> ( );

        private Dictionary<int, ModbusMeter> _meterAddressIndex = new Dictionary<int, ModbusMeter>();

		private Queue<ExternalDeviceResponseParsedEventArgs> _responseQueue = new Queue<ExternalDeviceResponseParsedEventArgs> ();

		private ModbusGateway ( PWGateway gway ) : base (gway.UUId) {
			Init ( gway );
		}

		public void Delete ( ) {
			_modbusGateways.Remove ( _gateway.UUId );
			_gateway.Delete ( );
		}

		/// <summary>
		/// Runs from the constructor and again on every Get(EthernetDevice); a gateway with Id 0 is
		/// stored first so it has an identity.
		/// </summary>
		private void Init ( PWGateway gway ) {
			if ( !gway.Type.Contains ( "modbus" ) )
				throw new PWException ( String.Format ( "{0}: Wrong gateway type: {1}", "ModbusGateway", gway.ToString ( ) ) );

			if ( gway.Id == 0 )
				gway.Store ( );

			_gateway = gway;

			Host = _gateway.Host;
			TcpPort = _gateway.Port;
			ReadTimeout = _gateway.GetParameter ( "etti", ReadTimeout );

			// An EthernetSettings set earlier, for example by RefreshSettings, is reused and its
			// fields are overwritten from the gateway record; otherwise a blank one is created.
			EthernetSettings settings = Settings as EthernetSettings ?? new EthernetSettings ( "" );
			Settings = settings;

			settings.Model = _gateway.Model;
			settings.Host = _gateway.Host;
			settings.Port = _gateway.Port;
			settings.Guid = _gateway.GetParameter ( "etse", "" );
			settings.Mode = _gateway.GetParameter ( "mode", "" );
			settings.SocketTimeout = _gateway.GetParameter ( "etti", 10 );
			settings.Remarks = _gateway.CustomInfo;

			// Removing the handler before adding it keeps a single subscription however often Init
			// runs, so each response is queued once.
			ResponseParsed -= _device_ResponseParsed;
			ResponseParsed += _device_ResponseParsed;
		}

		/// <summary>
		/// Besides swapping the settings, this records the model name and its GUID under "etse" on
		/// the record; Get stores them, and Init then reads the GUID back into settings.Guid.
		/// </summary>
		private void RefreshSettings ( EthernetSettings settings ) {
			Settings = settings;

			_gateway.Model = settings.Name;
			_gateway.SetParameter ( "etse", settings.Guid );
		}

		/// <summary>
		/// Raised by the device; it only enqueues under the lock, so meter updates happen on
		/// whichever thread calls ProcessResponses.
		/// </summary>
		void _device_ResponseParsed ( object sender, ExternalDeviceResponseParsedEventArgs e ) {
			lock ( _responseQueue ) {
				_responseQueue.Enqueue ( e );
			}
		}

		/// <summary>
		/// Drains the queue one item at a time, holding the lock only for each dequeue so
		/// ProcessResponse runs unlocked.
		/// </summary>
		public void ProcessResponses() {
			while (_responseQueue.Count > 0) {
				ExternalDeviceResponseParsedEventArgs e;

				lock (_responseQueue) {
					e = _responseQueue.Dequeue ();
				}

				ProcessResponse(e);
			}
		}

		/// <summary>
		/// The response Tag must be the ModbusMeter that was polled; any other response is logged
		/// and dropped.
		/// </summary>
		private void ProcessResponse(ExternalDeviceResponseParsedEventArgs e) {
			ModbusMeter mm = e.Response.Tag as ModbusMeter;
			if (mm == null) {
				PWCore.dbgWrite ( "ModBusThread: Response from unknown meter: {0}", e.Response.ToString ( ) );
				return;
			}

			PWCustomMeter meter = mm.CustomMeter;

			if (PWSettings.TraceToWindow)
				Tracing.Trace ( Gateway.Name + "_" + e.Response.Address, " <-- ", e.Response.ToString ( ).Split ( new char[ ] { '{', '}' } ) [ 1 ] + "\r\n." );

			switch ( e.Response.DataType ) {
			// Power is scaled by 1000 and one direction excludes the other: an Import value of 2.5
			// sets usage to 2500 and production to 0.
			case DataType.kW:
				switch ( e.Response.DirectionType ) {
				case DirectionType.Import:
					meter.CurrentUsage = (double) e.Response.Value * 1000;
					meter.CurrentProduction = 0;
					break;
				case DirectionType.Export:
					meter.CurrentUsage = 0;
					meter.CurrentProduction = (double) e.Response.Value * 1000;
					break;
				default:
					meter.CurrentUsage = meter.CurrentProduction = 0;
					break;
				}
				break;

			// Energy totals are stored unscaled, and a direction other than Import or Export
			// leaves both totals unchanged.
			case DataType.kWh:
				switch ( e.Response.DirectionType ) {
				case DirectionType.Import:
					meter.TotalUsage = (double) e.Response.Value;
					break;
				case DirectionType.Export:
					meter.TotalProduction = (double) e.Response.Value;
					break;
				}
				break;
			}

			// Keeps the text between the first '{' and the next '}', trimmed: "Resp { 12.5 kW }"
			// gives "12.5 kW".
			meter.LastTelegram = e.Response.ToString ( ).Split ( new char[ ] { '{' }, 2 ) [ 1 ].Split ( new char[ ] { '}' }, 2 ) [ 0 ].Trim ( );

			// The module returned by ProcessMeter runs its update handler after the new values are
			// set.
			PWModule module = PWCustomMeter.ProcessMeter ( meter, true );
			module.CallUpdateHandler ( true );
		}

		public string UUId
		{
			get { return _gateway.UUId; }
		}

		public string Name
		{
			get { return _gateway.Name; }
			set { _gateway.Name = value; }
		}

		public PWGateway Gateway
		{
			get { return _gateway; }
		}

        /// <summary>
        /// Does nothing if the meter already belongs to this gateway, so adding it twice does not
        /// add the module twice.
        /// </summary>
        public void AddMeter(ModbusMeter meter) {
            if (meter.Gateway == this)
                return;

            Gateway.AddModule(meter.Module);
            meter.Gateway = this;
        }

        /// <summary>
        /// Only detaches a meter owned by this gateway; any other meter is left untouched.
        /// </summary>
        public void RemoveMeter( ModbusMeter meter ) {
            if (meter.Gateway != this)
                return;

            Gateway.RemoveModule(meter.Module);
            meter.Gateway = null;
        }
	}
}
