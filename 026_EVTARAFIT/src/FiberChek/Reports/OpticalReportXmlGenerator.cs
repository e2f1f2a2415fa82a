/*
 * Shared base for the loss and PON XML generators. It copies job comments into ReportComments
 * before the common header and supplies formatters that turn a reading's status into text: numbers
 * only when in range, a localized HIGH or LOW outside the range, and -- otherwise.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.ENI;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml;

    public abstract class OpticalReportXmlGenerator : ReportXmlGenerator
    {
        protected override void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
        {
            // This is assigned before the base call so the header writer picks up this report's
            // comments.
            ReportComments = info.UserInfo.JobComments;
            base.WriteHeaderInfo(xmlWriter, info);
        }

        protected static string FormatReading(OpticalPower power, bool isWatts)
        {
            switch(power.Status)
            {
                case ReadingStatus.InRange:
                    // Watts go through MiscUtils.FormatWatts, and other units use the width-6,
                    // two-decimal pattern, so -0.5 prints as "  -.50".
                    return isWatts ? MiscUtils.FormatWatts(power.Power, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", power.Power);

                case ReadingStatus.OverRange:
                    return "HIGH".Localize();

                case ReadingStatus.UnderRange:
                    return "LOW".Localize();

                default:
                    return "--";
            }
        }

        protected static string FormatTone(Tone tone)
        {
            switch(tone.Status)
            {
                case ReadingStatus.InRange:
                    // Frequency uses its default ToString, not the two-decimal pattern used for
                    // power.
                    return tone.Frequency.ToString();

                case ReadingStatus.OverRange:
                    return "HIGH".Localize();

                case ReadingStatus.UnderRange:
                    return "LOW".Localize();

                default:
                    return "--";
            }
        }

        protected static string FormatDate(System.DateTime timeStamp)
        {
            StringBuilder buffer = new StringBuilder();
            // Uses the same layout as OpmReportXmlGenerator.FormatDate: the UI-culture short date,
            // a space, then a 24-hour HH:mm:ss time.
            buffer.Append(timeStamp.ToString(Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentUICulture));
            buffer.Append(" ");
            buffer.Append(timeStamp.ToString("HH:mm:ss", Thread.CurrentThread.CurrentUICulture));

            return buffer.ToString();
        }
    }
}
