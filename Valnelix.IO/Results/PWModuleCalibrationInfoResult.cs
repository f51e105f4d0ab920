using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Results
{
	/// <summary>
	/// PWModuleCalibrationInfoResult contains the parsed value result for the calibration query item
	/// </summary>
	public class PWModuleCalibrationInfoResult : PWCommandResult
	{
		/// <summary>
		/// The module instance this result is related to
		/// </summary>
		public PWModuleInterface Module
		{
			get;
			private set;
		}

		/// <summary>
		/// The offset Noise calibration float value
		/// </summary>
		public float OffsetNoise
		{
			get 
			{
				return _OffNoise;
			}
		}
		/// <summary>
		/// The field initializers (-0.375 noise offset, gains of 1, total offset of 0) are always
		/// overwritten, since the only constructor sets every field.
		/// </summary>
		private float _OffNoise = -0.375f;

		/// <summary>
		/// The Gain A calibration float value
		/// </summary>
		public float GainA
		{
			get 
			{
				return _GainA;
			}
		}
		private float _GainA = 1;

		/// <summary>
		/// The Gain B calibration float value
		/// </summary>
		public float GainB
		{
			get 
			{
				return _GainB;
			}
		}
		private float _GainB = 1;

		/// <summary>
		/// The Offset Total calibration float value
		/// </summary>
		public float OffsetTotal
		{
			get
			{
				return _OffTot;
			}
		}
		private float _OffTot;
		
		/// <summary>
		/// internal constructor
		/// </summary>
		/// <param name="pvModule">The module instance this result is related to</param>
		/// <param name="pvOffNoise">The parsed value for Offset Noise</param>
		/// <param name="pvGainA">The parsed value for Gain A</param>
		/// <param name="pvGainB">The parsed value for Gain B</param>
		/// <param name="pvOffTot">The parsed value for Offset Total</param>
		internal PWModuleCalibrationInfoResult(PWModuleInterface pvModule, float pvOffNoise, float pvGainA, float pvGainB, float pvOffTot)
		{
			// Every value is set once here and the class exposes them read-only, so a result can't
			// change after parsing.
			Module = pvModule;
			_OffNoise = pvOffNoise;
			_GainA = pvGainA;
			_GainB = pvGainB;
			_OffTot = pvOffTot;
		}
		
	}
}
