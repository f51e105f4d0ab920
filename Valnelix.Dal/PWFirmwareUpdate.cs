/*
 * Tracks the state of one module's firmware update. One constructor starts from the module's
 * current firmware, the other describes a new image and registers itself as the module's
 * FirmwareUpdate. Setting Phase or Progress stores the value and then calls the module's update
 * handler, so observers see every change, including the initial values both constructors set.
 */
using System;

namespace Valnelix.Dal
{
    public class PWFirmwareUpdate
    {
        public PWModule Module;

        public string HardwareType;
        public string FirmwareDate;
        public DateTime? _imageTimeStamp;
        public string ImagePath;
        public int ImageSize;

        public bool NeedsImage;
        public bool ValidationFailed;
        public bool ReadyForActivate;
        public bool ReadyForReset;
        public bool IsActivated;
        public bool IsReset;
        public bool IsSkipped;

        public bool WasSwitchedOff;

        private string _phase;
        private int _progress;

        public int FailedCount;

        public int BootLoadAbortCount;

        public TimeSpan Duration;

        public int FailedCycles;

        static public string ToHardwareType(int modtype, string hwversion)
        {
            return string.Format("{0}_{1}", modtype, hwversion);
        }

        /// <summary>
        /// Copies the module's FirmwareVersion as the image time stamp, so IsUpToDate starts true
        /// when the module has a version and turns false if that version later changes; ImageSize
        /// -1 means no image.
        /// </summary>
        public PWFirmwareUpdate(PWModule mod)
        {
            Module = mod;

            HardwareType = ToHardwareType(mod.Type, mod.HardwareVersion);

            FirmwareDate = mod.FirmwareDate;
            ImagePath = null;
            ImageSize = -1;
            _imageTimeStamp = mod.FirmwareVersion;

            Phase = "";
            Progress = 0;
            FailedCount = 0;

            NeedsImage = ReadyForActivate = ReadyForReset = false;

            WasSwitchedOff = !mod.RelayClosed;
        }

        /// <summary>
        /// Registers itself on the module before Phase is set, so the handler call already finds
        /// this update; with no time stamp IsUpToDate stays false.
        /// </summary>
        public PWFirmwareUpdate(PWModule mod, string hwversion, string fwversion, string imagepath, int imagesize)
        {
            Module = mod;
            mod.FirmwareUpdate = this;

            HardwareType = ToHardwareType(mod.Type, hwversion);

            FirmwareDate = fwversion;
            ImagePath = imagepath;
            ImageSize = imagesize;
            _imageTimeStamp = null;

            Phase = "";
            Progress = 0;
            FailedCount = 0;

            NeedsImage = ReadyForActivate = ReadyForReset = false;

            WasSwitchedOff = !mod.RelayClosed;
        }

        virtual public DateTime? ImageTimeStamp
        {
            get
            {
                if (!_imageTimeStamp.HasValue)
                {
                    return null;
                }
                return _imageTimeStamp;
            }
        }

        public bool IsUpToDate
        {
            get
            {
                if (ImageTimeStamp.HasValue)
                {
                    return Module.FirmwareVersion == ImageTimeStamp;
                }
                return false;
            }
        }

        public string Phase
        {
            get
            {
                return _phase;
            }
            set
            {
                _phase = value;
                Module.CallUpdateHandler(false);
            }
        }

        /// <summary>
        /// A value strictly between 0 and 100 marks this module as the network's module being
        /// updated; 0 and 100 leave that mark as it was.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;

                if (_progress > 0 && _progress < 100)
                    Module.Network.ModuleBeingUpdated = Module;

                Module.CallUpdateHandler(false);
            }
        }
    }
}
