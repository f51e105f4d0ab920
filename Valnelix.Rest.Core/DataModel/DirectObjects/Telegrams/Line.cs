using Valnelix.Rest.Core.Helpers;
using System;
using System.Text.RegularExpressions;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams
{
    /// <summary>
    /// F¸r die Dokumentation der Codes: siehe http://oss.itron.com/files/library/plaintext_dataformat_v1.2.pdf
    /// </summary>
    public class Line
    {
        #region Properties

        /// <summary>
        /// Gets group A.
        /// </summary>
        /// <value>Group A.</value>
        public byte GroupA { get; internal set; }

        /// <summary>
        /// Gets group B.
        /// </summary>
        /// <value>Group B.</value>
        public byte GroupB { get; internal set; }

        /// <summary>
        /// Gets group C.
        /// </summary>
        /// <value>Group C.</value>
        public byte GroupC { get; internal set; }

        /// <summary>
        /// Gets group D.
        /// </summary>
        /// <value>Group D.</value>
        public byte GroupD { get; internal set; }

        /// <summary>
        /// Gets group E.
        /// </summary>
        /// <value>Group E.</value>
        public byte GroupE { get; internal set; }

        /// <summary>
        /// Gets group F.
        /// </summary>
        /// <value>Group F.</value>
        public byte GroupF { get; internal set; }

        /// <summary>
        /// Gets the raw value.
        /// </summary>
        /// <value>The raw value.</value>
        public string RawValue { get; internal set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; internal set; }

        #endregion

        #region Read only properties

        /// <summary>
        /// The code (as a string).
        /// </summary>
        public string Code
        {
            get
            {
                return String.Format(
                    "{0:D}-{1:D}:{2:D}.{3:D}.{4:D}.{5:D}",
                    GroupA, GroupB, GroupC, GroupD, GroupE, GroupF);
            }
        }

        /// <summary>
        /// The code (as a string).
        /// </summary>
        public string CodeShort
        {
            get
            {
                // Same as Code without F. Groups 1,0,1,8,0,255 give "1-0:1.8.0", so codes
                // differing only in F share this string.
                return String.Format(
                    "{0:D}-{1:D}:{2:D}.{3:D}.{4:D}",
                    GroupA, GroupB, GroupC, GroupD, GroupE);
            }
        }

        /// <summary>
        /// The code (as a string).
        /// </summary>
        public string CodeLeft
        {
            get
            {
                // Only A and B. Groups 1,0,… give "1-0".
                return String.Format(
                    "{0:D}-{1:D}",
                    GroupA, GroupB);
            }
        }

        /// <summary>
        /// The code (as a string).
        /// </summary>
        public string CodeRight
        {
            get
            {
                return String.Format(
                    "{0:D}.{1:D}.{2:D}.{3:D}",
                    GroupC, GroupD, GroupE, GroupF);
            }
        }

        /// <summary>
        /// The code (as a string).
        /// </summary>
        public string CodeRightShort
        {
            get
            {
                // C to E only, e.g. "1.8.0". It drops F, so it is not the key used by Description.
                return String.Format(
                    "{0:D}.{1:D}.{2:D}",
                    GroupC, GroupD, GroupE);
            }
        }

        /// <summary>
        /// The description of the code.
        /// </summary>
        public string Description
        {
            get
            {
                if (ObisHelper.Description.ContainsKey(CodeRight) == true)
                {
                    return ObisHelper.Description[CodeRight];
                }

                // Fallback when no entry exists for CodeRight; this getter never returns null
                // itself.
                return "<no description available>";
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="groupA">Group A.</param>
        /// <param name="groupB">Group B.</param>
        /// <param name="groupC">Group C.</param>
        /// <param name="groupD">Group D.</param>
        /// <param name="groupE">Group E.</param>
        /// <param name="groupF">Group F.</param>
        /// <param name="value">The value.</param>
        public Line(byte groupA, byte groupB, byte groupC, byte groupD, byte groupE, byte groupF, string value)
        {
            GroupA = groupA;
            GroupB = groupB;
            GroupC = groupC;
            GroupD = groupD;
            GroupE = groupE;
            GroupF = groupF;

            // Runs after all six groups are set, since ObisHelper.ParseValue is keyed on
            // CodeRight.
            SetValue(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="groupA">Group A.</param>
        /// <param name="groupB">Group B.</param>
        /// <param name="groupC">Group C.</param>
        /// <param name="groupD">Group D.</param>
        /// <param name="groupE">Group E.</param>
        /// <param name="groupF">Group F.</param>
        public Line(byte groupA, byte groupB, byte groupC, byte groupD, byte groupE, byte groupF)
            : this(groupA, groupB, groupC, groupD, groupE, groupF, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="groupA">Group A.</param>
        /// <param name="groupB">Group B.</param>
        /// <param name="groupC">Group C.</param>
        /// <param name="groupD">Group D.</param>
        /// <param name="groupE">Group E.</param>
        public Line(byte groupA, byte groupB, byte groupC, byte groupD, byte groupE)
            : this(groupA, groupB, groupC, groupD, groupE, 255, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="groupA">Group A.</param>
        /// <param name="groupB">Group B.</param>
        /// <param name="groupC">Group C.</param>
        /// <param name="groupD">Group D.</param>
        /// <param name="groupE">Group E.</param>
        /// <param name="groupF">Group F.</param>
        /// <param name="value">The value.</param>
        public Line(string groupA, string groupB, string groupC, string groupD, string groupE, string groupF, string value)
        {
            // A null, empty or non-numeric part, or one above 255, fails TryParse and becomes 0.
            // For example "300" gives 0, not an error.
            byte valueGroupA;
            if (Byte.TryParse(groupA, out valueGroupA) == false)
            {
                valueGroupA = 0;
            }

            byte valueGroupB;
            if (Byte.TryParse(groupB, out valueGroupB) == false)
            {
                valueGroupB = 0;
            }

            byte valueGroupC;
            if (Byte.TryParse(groupC, out valueGroupC) == false)
            {
                valueGroupC = 0;
            }

            byte valueGroupD;
            if (Byte.TryParse(groupD, out valueGroupD) == false)
            {
                valueGroupD = 0;
            }

            byte valueGroupE;
            if (Byte.TryParse(groupE, out valueGroupE) == false)
            {
                valueGroupE = 0;
            }

            byte valueGroupF;
            // F alone falls back to 255, matching the five-byte constructor. So the five-string
            // constructor, which passes null for F, also ends with F = 255.
            if (Byte.TryParse(groupF, out valueGroupF) == false)
            {
                valueGroupF = 255;
            }

            // Groups must be assigned before SetValue, because parsing reads CodeRight from them.
            GroupA = valueGroupA;
            GroupB = valueGroupB;
            GroupC = valueGroupC;
            GroupD = valueGroupD;
            GroupE = valueGroupE;
            GroupF = valueGroupF;

            SetValue(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="groupA">Group A.</param>
        /// <param name="groupB">Group B.</param>
        /// <param name="groupC">Group C.</param>
        /// <param name="groupD">Group D.</param>
        /// <param name="groupE">Group E.</param>
        /// <param name="groupF">Group F.</param>
        public Line(string groupA, string groupB, string groupC, string groupD, string groupE, string groupF)
            : this(groupA, groupB, groupC, groupD, groupE, groupF, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="groupA">Group A.</param>
        /// <param name="groupB">Group B.</param>
        /// <param name="groupC">Group C.</param>
        /// <param name="groupD">Group D.</param>
        /// <param name="groupE">Group E.</param>
        public Line(string groupA, string groupB, string groupC, string groupD, string groupE)
            : this(groupA, groupB, groupC, groupD, groupE, null, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="obisCode">The obis code.</param>
        /// <param name="value">The value.</param>
        public Line(string obisCode, string value)
        {
            // If the code does not match, the constructor returns early. Every group stays 0,
            // RawValue and Value stay null, and the value argument is dropped, so F is not 255
            // here.
            Match obisMatch = RegexHelper.ObisCode.Match(obisCode);
            if (obisMatch.Success == false)
            {
                return;
            }

            // Each named group is parsed separately. An empty or absent capture, or a number above
            // 255, fails TryParse and falls back to the same defaults as the string constructor.
            byte valueGroupA;
            if (Byte.TryParse(obisMatch.Groups["ValueGroupA"].Value, out valueGroupA) == false)
            {
                valueGroupA = 0;
            }

            byte valueGroupB;
            if (Byte.TryParse(obisMatch.Groups["ValueGroupB"].Value, out valueGroupB) == false)
            {
                valueGroupB = 0;
            }

            byte valueGroupC;
            if (Byte.TryParse(obisMatch.Groups["ValueGroupC"].Value, out valueGroupC) == false)
            {
                valueGroupC = 0;
            }

            byte valueGroupD;
            if (Byte.TryParse(obisMatch.Groups["ValueGroupD"].Value, out valueGroupD) == false)
            {
                valueGroupD = 0;
            }

            byte valueGroupE;
            if (Byte.TryParse(obisMatch.Groups["ValueGroupE"].Value, out valueGroupE) == false)
            {
                valueGroupE = 0;
            }

            byte valueGroupF;
            // F defaults to 255, as in the five-byte constructor, while A to E default to 0.
            if (Byte.TryParse(obisMatch.Groups["ValueGroupF"].Value, out valueGroupF) == false)
            {
                valueGroupF = 255;
            }
            
            GroupA = valueGroupA;
            GroupB = valueGroupB;
            GroupC = valueGroupC;
            GroupD = valueGroupD;
            GroupE = valueGroupE;
            GroupF = valueGroupF;

            SetValue(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="obisCode">The obis code.</param>
        public Line(string obisCode)
            : this(obisCode, null)
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetValue(string value)
        {
            // Kept exactly as passed, including null, so the original text survives whatever
            // ParseValue returns.
            RawValue = value;
            // Only C.D.E.F selects the parser, so A and B never change how a value is read.
            // Changing a group later does not re-parse; call SetValue again.
            Value = ObisHelper.ParseValue(CodeRight, value);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns the runtime type name, not the code; use Code for the textual identifier.
            return base.ToString();
        }

        #endregion
    }
}
