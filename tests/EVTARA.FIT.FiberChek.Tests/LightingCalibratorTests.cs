using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EVTARA.FIT.FiberChek.Calibrations.Calibrator;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// The lighting calibration's steps on a scope whose captures are recorded.
    /// </summary>
    public class LightingCalibratorTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        /// <summary>A microscope that keeps its magnification, notes it at each capture and finds the ring only in the first one.</summary>
        private class RecordingScope : RealProxy
        {
            public readonly List<MagnificationType> CaptureMagnifications = new List<MagnificationType>();
            private MagnificationType magnification;

            public RecordingScope() : base(typeof(IMicroscope)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                if (call.MethodName == "set_Magnification")
                    magnification = (MagnificationType)call.Args[0];
                else if (call.MethodName == "get_Magnification")
                    result = magnification;
                else if (call.MethodName == "Capture")
                {
                    CaptureMagnifications.Add(magnification);
                    var frame = new MicroscopeFrameData { Width = 640, Height = 480 };
                    frame.Metadata.FiberCircle = new FiberCircle(320, 240, 60);
                    result = CaptureMagnifications.Count == 1 ? frame : null;
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void HighMagCalibrationFindsTheRingAtHighMagnificationAfterCenteringAtLow()
        {
            var scope = new RecordingScope();

            LightingCalibrator.LightingResult result = new LightingCalibrator((IMicroscope)scope.GetTransparentProxy()).RunHighMagLiveCalibration();

            Assert.Equal(LightingCalibrator.LightingResult.HighMagFindHoleFail, result);
            Assert.Equal(new List<MagnificationType> { MagnificationType.Low, MagnificationType.High }, scope.CaptureMagnifications);
        }
    }
}
