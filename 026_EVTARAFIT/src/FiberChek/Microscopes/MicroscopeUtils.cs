/*
 * Translates between the MicroscopeType enum and its name strings, and sorts types into families.
 * FC2 short names are the enum member names. FCPro short names come from the MicroscopeNames
 * collection once it is set, whose setter builds a map from type to name, and from a built-in
 * table otherwise. GetEnumFromFCProShortName also needs MicroscopeNames to be set.
 * GetMicNameFromFC2FullName reads the application's database instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static EVTARA.FIT.FiberChek.FCProCore;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    public static class MicroscopeUtils
    {
        public static string GetFCProShortName(this MicroscopeType type)
        {
            // Once names are set, every lookup goes through the map. A type with no entry there
            // throws KeyNotFoundException rather than falling back to the table below.
            if (MicroscopeNames != null)
            {
                return m_micTypeToFCPShortMap[type];
            }

            // Fall back to the default names when no microscope names have been loaded.
            switch (type)
            {
                case MicroscopeType.FBP:
                    return "FBP-P5000";
                case MicroscopeType.FV:
                    return "FVD-2400";
                case MicroscopeType.FV200X:
                    return "FVD-2200";
                case MicroscopeType.FV400XL:
                    return "FVD-2400-L";
                case MicroscopeType.FV80X:
                    return "FVD-2080";
                case MicroscopeType.FBPi:
                    return "FBP-P5000i";
                case MicroscopeType.FVi:
                    return "FVDi-2400";
                case MicroscopeType.FV200Xi:
                    return "FVDi-2200";
                case MicroscopeType.FV80Xi:
                    return "FVDi-2080";
                case MicroscopeType.FV400XLi:
                    return "FVDi-2400-L";
                default:
                    return null;
            }
        }

        public static string GetFC2ShortName(this MicroscopeType type)
        {
            // Gives the enum member name, for example FV400XLi, which GetEnumFromFC2ShortName maps
            // back to the same type.
            return type.ToString();
        }

        public static bool IsFVFamily(this MicroscopeType scopeType)
        {
            return scopeType == MicroscopeType.FV || scopeType == MicroscopeType.FV400XL ||
                   scopeType == MicroscopeType.FV200X || scopeType == MicroscopeType.FV80X ||
                   scopeType == MicroscopeType.FVi || scopeType == MicroscopeType.FV400XLi ||
                   scopeType == MicroscopeType.FV200Xi || scopeType == MicroscopeType.FV80Xi;
        }

        public static bool IsFV2400Family(this MicroscopeType scopeType)
        {
            return scopeType == MicroscopeType.FV || scopeType == MicroscopeType.FVi;
        }

        /// <summary>
        /// Covers the types without the i suffix; none of the i variants count as legacy.
        /// </summary>
        public static bool IsLegacy(this MicroscopeType scopeType)
        {
            return scopeType == MicroscopeType.FV || scopeType == MicroscopeType.FV400XL ||
                   scopeType == MicroscopeType.FV200X || scopeType == MicroscopeType.FV80X ||
                   scopeType == MicroscopeType.FBP;
        }

        public static MicroscopeType GetEnumFromFC2ShortName(string fc2ShortName)
        {
            switch (fc2ShortName)
            {
                case "FV":
                    return MicroscopeType.FV;
                case "FBP":
                    return MicroscopeType.FBP;
                case "FV400XL":
                    return MicroscopeType.FV400XL;
                case "FV200X":
                    return MicroscopeType.FV200X;
                case "FV80X":
                    return MicroscopeType.FV80X;
                case "FBPi":
                    return MicroscopeType.FBPi;
                case "FVi":
                    return MicroscopeType.FVi;
                case "FV400XLi":
                    return MicroscopeType.FV400XLi;
                case "FV200Xi":
                    return MicroscopeType.FV200Xi;
                case "FV80Xi":
                    return MicroscopeType.FV80Xi;
                // Any unknown or null string, including a different letter case such as fv, falls
                // back to FV instead of failing.
                default:
                    return MicroscopeType.FV;
            }
        }

        public static MicroscopeType GetEnumFromFCProShortName(string fcproShortName)
        {
            // First throws InvalidOperationException when no loaded name has this FCPro short
            // name. The FC2 short name of the first match decides the type.
            return GetEnumFromFC2ShortName(
                MicroscopeNames.Where(n => n.FCProShortName == fcproShortName).First().FC2ShortName);
        }

        internal static MicroscopeName GetMicNameFromFC2FullName(string fc2FullName)
        {
            // Single throws unless exactly one database entry has this FC2 full name.
            return FCProCore.App.FCPDatabase.MicroscopeNameEntries.Where(e => e.FC2FullName == fc2FullName).Single();
        }

        /// <summary>
        /// Equals the number of types that the switches in this class handle.
        /// </summary>
        public const int NumMicTypes = 10;

        /// <summary>
        /// The known microscope names. Setting them also builds the mapping 
        /// from MicroscopeType to FCProShortName.
        /// </summary>
        internal static IEnumerable<MicroscopeName> MicroscopeNames
        {
            set
            {
                // The map is rebuilt from scratch on each assignment. Only the first name for each
                // type is kept: if two entries resolve to FV, the later one is ignored. An FC2
                // short name the parser does not know also resolves to FV, so it can take the FV
                // slot if it comes first.
                m_microscopeNames = value;
                m_micTypeToFCPShortMap = new Dictionary<MicroscopeType, string>();
                foreach (MicroscopeName name in m_microscopeNames)
                {
                    MicroscopeType type = GetEnumFromFC2ShortName(name.FC2ShortName);
                    if (!m_micTypeToFCPShortMap.ContainsKey(type))
                    {
                        m_micTypeToFCPShortMap[type] = name.FCProShortName;
                    }
                }
            }

            get { return m_microscopeNames; }
        }

        /// <summary>
        /// Lists only the i variants; the legacy types are left out.
        /// </summary>
        public static readonly MicroscopeType[] SupportedMicroscopeTypes = new[]
        {
            MicroscopeType.FBPi,
            MicroscopeType.FVi,
            MicroscopeType.FV400XLi,
            MicroscopeType.FV200Xi,
            MicroscopeType.FV80Xi
        };

        static IEnumerable<MicroscopeName> m_microscopeNames = null;
        static IDictionary<MicroscopeType, string> m_micTypeToFCPShortMap = null;
    }
}
