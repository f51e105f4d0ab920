using System;
using System.Globalization;
using Valnelix.Dal;

namespace Valnelix.Core
{
    /// <summary>
    /// A firmware update of one module as the portal offers it (PWPortal.CheckForFirmwareUpdate)
    /// or as the update wizard records it. The new image's time stamp is the firmware version the
    /// portal names, until a validation of the module reports another one.
    /// </summary>
    public class FirmwareUpdate : PWFirmwareUpdate
    {
        public FirmwareUpdate(PWModule mod)
            : base(mod)
        {
        }

        public FirmwareUpdate(PWModule mod, string hwversion, string fwversion, string imagepath, int imagesize)
            : base(mod, hwversion, fwversion, imagepath, imagesize)
        {
        }

        public override DateTime? ImageTimeStamp
        {
            get
            {
                if (_imageTimeStamp.HasValue)
                    return _imageTimeStamp;
                DateTime dt;
                if (!String.IsNullOrEmpty(FirmwareDate) && DateTime.TryParse(FirmwareDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt))
                    return dt;
                return null;
            }
        }

        /// <summary>
        /// The downloaded image for this module's hardware (PWPortal.FirmwareFiles), or null.
        /// </summary>
        public string ImageFile
        {
            get
            {
                string file;
                return PWPortal.FirmwareFiles.TryGetValue(HardwareType, out file) ? file : null;
            }
        }
    }
}
