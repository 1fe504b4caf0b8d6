/*
 * RTF's \fs counts half-points, so the size is doubled and then truncated toward zero: 10.75
 * becomes 21.
 */
using System;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfChangeFontSize : RtfControlWord<double>
    {
        public RtfChangeFontSize(double size) : base("fs", size) { }

        protected override object GetFinalParameter(RtfContext context)
        {
            return Math.Truncate(ControlParameter * 2.0);
        }
    }
}
