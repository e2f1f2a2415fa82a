/*
 * Holds a circle as a centre point and a radius in plain doubles. The parameterless constructor
 * leaves all three at zero, and the setters fill them in later.
 */
using System;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A circle given by its centre and radius.
    /// </summary>
    [Serializable]
    public class Circle
    {
        public Circle()
        {
        }

        public Circle(double xCenter, double yCenter, double radius)
        {
            XCenter = xCenter;
            YCenter = yCenter;
            Radius = radius;
        }

        public double XCenter { get; set; }

        public double YCenter { get; set; }

        public double Radius { get; set; }
    }
}
