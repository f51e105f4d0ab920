/*
 * Holds a string of a fixed length, given either directly or as bytes written out in hex. Input of
 * any other length is ignored, and the old value is kept.
 */
namespace Valnelix.IO.DataTypes
{
    using System;

    internal class PWStringData
    {
        #region Fields (3) 

        public int Length { get; protected set; }
        public string StringValue { get; protected set; }

        #endregion

        #region Constructors (3) 

        public PWStringData(int pvLength)
        { 
            this.Length = pvLength;
        }

        public PWStringData(byte[] pvData)
        {
            // Each byte becomes two hex characters, so three bytes set Length to 6.
            this.Length = pvData.Length * 2;
            this.SetData(pvData);
        }

        public PWStringData(string pvData)
        { 
            this.Length = pvData.Length;
            this.SetData(pvData);
        }

        #endregion

        #region Methods (3) 

        // Public Methods (3) 

        public virtual object GetValue()
        {
            return this.StringValue;
        }

        public virtual void SetData(string pvData)
        { 
            // A value of the wrong length is dropped, so StringValue stays null if it was never
            // set.
            if (pvData.Length != this.Length)
            { 
                return;
            }

            this.StringValue = pvData;
        }

        public virtual void SetData(byte[] pvData)
        {
            if ((pvData.Length * 2) != this.Length)
            {
                return;
            }

            // BitConverter gives text such as "0A-FF"; removing the dashes leaves "0AFF", with
            // uppercase hex digits.
            this.StringValue = BitConverter.ToString(pvData).Replace("-", string.Empty);
        }

        #endregion
    }
}
