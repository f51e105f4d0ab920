/*
 * Reads a fixed-length field as a decimal integer; text that does not parse, or a value that was
 * never set, gives 0.
 */
namespace Valnelix.IO.DataTypes
{
    internal class IntegerData : PWStringData
    {
        public IntegerData(int pvLength) : base(pvLength)
        { 
        }

        public int IntegerValue
        {
            get
            {
                int iData = 0;

                // int.TryParse without a style argument reads decimal digits only, so hex text
                // such as "1A" also gives 0.
                if (int.TryParse(this.StringValue, out iData))
                {
                    return iData;
                }
                else
                {
                    return 0;
                }
            }
        }

        #region Methods (1) 

        // Public Methods (1) 

        public override object GetValue()
        {
            return this.IntegerValue;
        }

        #endregion
    }
}
