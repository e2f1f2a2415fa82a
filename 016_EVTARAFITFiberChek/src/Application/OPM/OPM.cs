/*
 * Declares the wavelength selection modes and reference-setting methods for the power meter.
 */
using System.Xml.Serialization;
using EVTARA.FIT.FiberChek.Config;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public enum OPMWavelengthMode { MANUAL, AUTO_SELECT };
    public enum RefMethod { TAKE_REF, ENTER_REF };
}
