using System;
using System.Collections.Generic;
using System.Linq;

using WSI = EVTARA.FIT.FiberChek;

namespace EVTARA.FIT.FiberChek {
    /// <summary>
    /// Conversions to and from WSI fiber types.  The only need for this seems to be the "Custom" type, which seems to not be defined
    /// in wstypes.h.
    /// </summary>
    public static class FiberTypeUtils {
        /// <summary>
        /// WSI FiberKindType to FiberType.
        /// </summary>
        private static Dictionary<WSI.FiberKindType, FiberType> fromWSIMap = new Dictionary<WSI.FiberKindType, FiberType>();

        /// <summary>
        /// Inverse of fromWSIMap; both are filled in the static constructor and must stay in step,
        /// or a round trip through the library type throws.
        /// </summary>
        private static Dictionary<FiberType, WSI.FiberKindType> toWSIMap = new Dictionary<FiberType, WSI.FiberKindType>();

        private static Dictionary<FiberType, string> toStringMap = new Dictionary<FiberType, string>();

        /// <summary>
        /// Two names map to SFP here ("SFP Fiber Stub" and "SFP"), so FromString accepts both,
        /// while ToString and GetName only ever return "SFP".
        /// </summary>
        private static Dictionary<string, FiberType> fromStringMap = new Dictionary<string, FiberType>();

        /// <summary>
        /// Every FiberType must be added to all four maps; a value missing from a map makes the
        /// matching lookup throw KeyNotFoundException.
        /// </summary>
        static FiberTypeUtils() {
            fromWSIMap[WSI.FiberKindType.FK_BallLens] = FiberType.BallLens;
            fromWSIMap[WSI.FiberKindType.FK_Custom] = FiberType.Custom;
            fromWSIMap[WSI.FiberKindType.FK_E2000] = FiberType.E2000;
            fromWSIMap[WSI.FiberKindType.FK_FlatLens] = FiberType.FlatLens;
            fromWSIMap[WSI.FiberKindType.FK_Jewel] = FiberType.Jewel;
            fromWSIMap[WSI.FiberKindType.FK_Ribbon] = FiberType.Ribbon;
            fromWSIMap[WSI.FiberKindType.FK_SFP] = FiberType.SFP;
            fromWSIMap[WSI.FiberKindType.FK_Simplex] = FiberType.Simplex;

            toWSIMap[FiberType.BallLens] = WSI.FiberKindType.FK_BallLens;
            toWSIMap[FiberType.Custom] = WSI.FiberKindType.FK_Custom;
            toWSIMap[FiberType.E2000] = WSI.FiberKindType.FK_E2000;
            toWSIMap[FiberType.FlatLens] = WSI.FiberKindType.FK_FlatLens;
            toWSIMap[FiberType.Jewel] = WSI.FiberKindType.FK_Jewel;
            toWSIMap[FiberType.Ribbon] = WSI.FiberKindType.FK_Ribbon;
            toWSIMap[FiberType.SFP] = WSI.FiberKindType.FK_SFP;
            toWSIMap[FiberType.Simplex] = WSI.FiberKindType.FK_Simplex;

            fromStringMap["Ball Lens"] = FiberType.BallLens;
            fromStringMap["Custom"] = FiberType.Custom;
            fromStringMap["E2000"] = FiberType.E2000;
            fromStringMap["Flat Lens"] = FiberType.FlatLens;
            fromStringMap["Jewel"] = FiberType.Jewel;
            fromStringMap["Ribbon"] = FiberType.Ribbon;
            fromStringMap["SFP Fiber Stub"] = FiberType.SFP;			//LOC_KEY=STUB.SCREENTYPE.NAME
            fromStringMap["SFP"] = FiberType.SFP;
            fromStringMap["Simplex"] = FiberType.Simplex;

            toStringMap[FiberType.BallLens] = "Ball Lens";
            toStringMap[FiberType.Custom] = "Custom";
            toStringMap[FiberType.E2000] = "E2000";
            toStringMap[FiberType.FlatLens] = "Flat Lens";
            toStringMap[FiberType.Jewel] = "Jewel";
            toStringMap[FiberType.Ribbon] = "Ribbon";
            toStringMap[FiberType.SFP] = "SFP";
            toStringMap[FiberType.Simplex] = "Simplex";

            // The position in this array is the hardware's integer fiber type: 0 is Simplex, 3 is
            // Ball Lens, 7 is SFP. The order matches GetScreenNames, so index N here and name N
            // there are the same type.
            IntToWSIArray = new WSI.FiberKindType[] { WSI.FiberKindType.FK_Simplex, WSI.FiberKindType.FK_Ribbon, WSI.FiberKindType.FK_Jewel, WSI.FiberKindType.FK_BallLens, WSI.FiberKindType.FK_Custom, WSI.FiberKindType.FK_E2000, WSI.FiberKindType.FK_FlatLens, WSI.FiberKindType.FK_SFP };
        }

        /// <summary>
        /// To convert an WSI.FiberKindType to an FiberType.
        /// </summary>
        /// <param name="wsiFiberType">Fiber type as specified by an WSI.FiberKindType.</param>
        /// <returns>Fiber type as a FiberType.</returns>
        public static FiberType FromWSI(WSI.FiberKindType wsiFiberType) {
            // Throws KeyNotFoundException for a library value that has no entry in fromWSIMap.
            return fromWSIMap[wsiFiberType];
        }

        /// <summary>
        /// Array that get EnumToInt position to WSI.
        /// </summary>
        private static WSI.FiberKindType[] IntToWSIArray;

        /// <summary>
        /// Convert ardware fiber type value to WSI
        /// </summary>
        /// <param name="enumInt">Hardware fiber type</param>
        /// <returns>Fiber type as a FiberType.</returns>
        public static FiberType FromWSI(int enumInt) {
            // enumInt must be 0 to 7; anything else throws IndexOutOfRangeException before the
            // dictionary lookup.
            return fromWSIMap[IntToWSIArray[enumInt]];
        }

        /// <summary>
        /// To convert an FiberType to an WSI.FiberKindType.
        /// </summary>
        /// <param name="fiberType">Fiber type as a FiberType.</param>
        /// <returns>Fiber type as specified by an WSI.FiberKindType.</returns>
        public static WSI.FiberKindType ToWSI(FiberType fiberType) {
            return toWSIMap[fiberType];
        }

        /// <summary>
        /// To convert a string to a FiberType.
        /// </summary>
        public static FiberType FromString(string fiberType) {
            // The lookup is exact and case-sensitive; a localized or mistyped name throws
            // KeyNotFoundException.
            return fromStringMap[fiberType];
        }

        /// <summary>
        /// To convert a fiber type to its a string.
        /// </summary>
        public static string ToString(FiberType fiberType) {
            return toStringMap[fiberType];
        }

        /// <summary>
        /// Gets the array of names for the screen types.
        /// </summary>
        /// <returns>collection of fiber type names</returns>
        public static string[] GetScreenNames() {
            // Returns a new array on each call, so callers can change it without affecting others.
            // Index 7 reads "SFP Fiber Stub", which FromString maps back to SFP.
            return new string[] { "Simplex", "Ribbon", "Jewel", "Ball Lens", "Custom", "E2000", "Flat Lens", "SFP Fiber Stub" };
        }

        /// <summary>
        /// Gets the array of names for the screen types.
        /// </summary>
        public static string[] AllScreenNames {
            get { return GetScreenNames(); }
        }

        /// <summary>
        /// To get the name of the fiber type.
        /// </summary>
        /// <returns>name of thee fiber type</returns>
        public static string GetName( this FiberType fiberType) {
            // Returns the same short name as ToString, so SFP gives "SFP" and not the screen name.
            return toStringMap[fiberType];
        }
    }
}
