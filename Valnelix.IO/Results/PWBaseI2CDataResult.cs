namespace Valnelix.IO.Results
{
    using System;
    using Valnelix.IO.Network;

    /// <summary>
    /// Base for replies that carry an MSP result code and a raw I2C response string; subclasses
    /// turn ResponseData into typed values.
    /// </summary>
    public abstract class PWBaseI2CDataResult : PWCommandResult
    {
        #region Properties (5) 

        public PWModuleInterface Module { get; private set; }
        
        public MSP_Result MSPResult { get; protected set; }

        protected PWCommandResultHandler ResultHandler { get; private set; }
        internal string ResponseData { get; private set; }

        #endregion

        #region Constructors (2) 

        /// <summary>
        /// Handler-only form, used for the local result that later copies its data from a received
        /// result in ProcessResultHandler.
        /// </summary>
        internal PWBaseI2CDataResult(PWCommandResultHandler pvResultHandler)
        { 
            this.ResultHandler = pvResultHandler;
        }

        protected PWBaseI2CDataResult(PWCommandResultHandler pvResultHandler, PWModuleInterface pvModule, byte pvMspResult, string pvI2CResponse)
            : this(pvResultHandler)
        { 
            this.Module = pvModule;
            
            // A code byte outside the enum maps to Unknown instead of becoming an undefined enum
            // value.
            if (Enum.IsDefined(typeof(MSP_Result), pvMspResult))
            { 
                this.MSPResult = (MSP_Result)pvMspResult;
            }
            else
            { 
                this.MSPResult = MSP_Result.Unknown;
            }

            this.ResponseData = pvI2CResponse;
        }

        #endregion

        #region Methods (2) 

        // Protected Methods (1) 

        protected abstract void ParseResultData();

        // Internal Methods (1) 

        internal void ProcessResultHandler(PWBaseI2CDataResult pvBaseI2CDataResult, object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            // Copies module, MSP code and raw data from the received result before parsing, so
            // ParseResultData sees the received ResponseData. With null, nothing is copied or
            // parsed but the handler still runs.
            if (pvBaseI2CDataResult != null)
            { 
                this.Module = pvBaseI2CDataResult.Module;
                this.MSPResult = pvBaseI2CDataResult.MSPResult;
                this.ResponseData = pvBaseI2CDataResult.ResponseData;

                this.ParseResultData();
            }

            if (this.ResultHandler != null)
            {
                // The handler receives this local, parsed instance as the command result, not the
                // received one.
                e.CommandResult = this;
                this.ResultHandler(sender, commandHandle, e);
            }
        }

        #endregion

        /// <summary>
        /// Status of the MSP exchange; only Success means the response data is meaningful.
        /// </summary>
        public enum MSP_Result : byte
        {
            /// <summary>
            /// Result not known, response not received by storm
            /// </summary>
            Unknown = 0x00,

            /// <summary>
            /// Communication with MSP failed because of invalid payload (is preceding command actually from MSP)
            /// </summary>
            Invalid_ZigBee_Payload = 0x01,

            /// <summary>
            /// I2C is busy
            /// </summary>
            I2C_Busy = 0x02,

            /// <summary>
            /// I2C connection failure
            /// </summary>
            Connection_Failure = 0x03,

            /// <summary>
            /// Could not write to I2C
            /// </summary>
            Write_Failed = 0x04,
            
            /// <summary>
            /// Could not read from I2C
            /// </summary>
            Read_Failed = 0x05,

            /// <summary>
            /// Communication with MSP successful, report for more info
            /// </summary>
            Success = 0x06,

            /// <summary>
            /// Could not parse command
            /// </summary>
            Parse_Error = 0xFF
        }
    }
}
