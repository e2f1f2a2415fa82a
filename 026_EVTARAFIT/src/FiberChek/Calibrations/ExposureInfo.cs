/*
 * Holds one exposure reading: a double Exposure, an integer BelowBin and a Saturated flag, all set
 * through the constructor and each readable and writable through its matching property.
 */
namespace EVTARA.FIT.FiberChek.Calibrations
{
	public class ExposureInfo
	{
		private double m_Exposure;
		private int m_BelowBin;
		private bool m_Saturated;

		public ExposureInfo(double exposure, int belowBin, bool saturated)
		{
			m_Exposure = exposure;
			m_BelowBin = belowBin;
			m_Saturated = saturated;
		}
		public bool Saturated
		{
			get { return m_Saturated; }
			set { m_Saturated = value; }
		}
		public int BelowBin
		{
			get { return m_BelowBin; }
			set { m_BelowBin = value; }
		}
		public double Exposure
		{
			get { return m_Exposure; }
			set { m_Exposure = value; }
		}
	}
}
