using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Calibrations
{
	/// <summary>
	/// A calibration for a single microscope at a particular magnification
	/// </summary>
	[Serializable]
	public class Calibration : IFCProDBPersistable, IEquatable<Calibration>, ICopyable<Calibration>, ICopyableWithMetadata<Calibration>, IEqualityComparer<Calibration>
	{
		// We want to use this for comparison against, but we don't want everyone to
		// be able to manipulate it.
		public static readonly Calibration Auto;

		/// <summary>
		/// Default constructor
		/// </summary>
		public Calibration()
		{
			// Metadata must exist before any property below, since MicroscopeName and FiberType
			// read and write through it.
			Metadata = new CalibrationMetadata(this);

			Metadata.IsActive = true;
			// A SortIndex of -1 marks a calibration not yet placed; the static Auto calibration
			// uses 32767 so it sorts after real entries.
			Metadata.SortIndex = -1;

			Name = String.Empty;
			Metadata.OriginalName = String.Empty;

			// init to default blank FiT calibration values
			HighMagExposureLive = 15;
			// All four exposures start at 15 and MicronsPerPixel at 1.0, so a blank calibration
			// still gives a usable scale and exposure.
			LowMagExposureLive = 15;
			HighMagExposureStill = 15;
			LowMagExposureStill = 15;
			MicronsPerPixel = 1.0;
		}

		/// <summary>
		/// Creates a default calibration, optionally marked as the automatic one
		/// </summary>
		/// <param name="isAuto">Whether this is the automatic calibration</param>
		public Calibration(bool isAuto)
			: this()
		{
			IsAuto = isAuto;
		}
		
		/// <summary>
		/// Full ctor
		/// </summary>
		public Calibration(string microscopeName, string name, double claddingDiameterUM, double coreDiameterUM, double highMagExpLive, double highMagExpStill, double lowMagExpLive, double lowMagExpStill, double mpp, FiberType fiberType)
		{
			// This constructor does not chain to the default one, so every field it needs is set
			// here; Metadata still has to come first.
			Metadata = new CalibrationMetadata(this);

			Metadata.IsActive = true;
			Metadata.SortIndex = -1;

			MicroscopeName = microscopeName;
			Name = name;
			// OriginalName keeps the name as created, so a later rename can be told apart from the
			// stored one.
			Metadata.OriginalName = name;
			HighMagExposureLive = highMagExpLive;
			LowMagExposureLive = lowMagExpLive;
			HighMagExposureStill = highMagExpStill;
			LowMagExposureStill = lowMagExpStill;
			MicronsPerPixel = mpp;
			FiberType = fiberType;
		}

		/// <summary>
		/// Calibration name, or label.
		/// NOTE: as of FiberChek Pro 2.4, we no longer have anything like "FiT" and "FiberChek" calibrations.
		/// </summary>
		[XmlElement()]
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		} private string m_name;

		/// <summary>
		/// Microscope identifier
		/// </summary>
		[XmlIgnore()]
		public string MicroscopeName
		{
			// MicroscopeName and FiberType live only in Metadata and are written with it, which is
			// why they are XmlIgnore here.
			get { return Metadata.MicroscopeName; }
			set { Metadata.MicroscopeName = value; }
		}

		/// <summary>
		/// Fiber type
		/// </summary>
		[XmlIgnore()]
		public FiberType FiberType
		{
			get { return Metadata.FiberType; }
			set { Metadata.FiberType = value; }
		}
		/// <summary>
		/// Stores the exposure to use when using high magnification LIVE
		/// </summary>
		[XmlElement()]
		public double HighMagExposureLive { get; set; }

		/// <summary>
		/// Stores the exposure to use when using high magnification STILL
		/// </summary>
		[XmlElement()]
		public double HighMagExposureStill { get; set; }

		/// <summary>
		/// Stores the exposure to use when using low magnification LIVE
		/// </summary>
		[XmlElement()]
		public double LowMagExposureLive { get; set; }

		/// <summary>
		/// Stores the exposure to use when using low magnification STILL
		/// </summary>
		[XmlElement()]
		public double LowMagExposureStill { get; set; }

		/// <summary>
		/// Stores the microns per pixel value
		/// </summary>
		[XmlElement()]
		public double MicronsPerPixel { get; set; }

		/// <summary>
		/// Marks this calibration for deletion.  When saving it will be deleted from the db.
		/// </summary>
		[XmlIgnore()]
		public bool IsMarkedForDeletion { get; set; }

		/// <summary>
		/// Nominal or true focus raw value
		/// </summary>
		public double NominalRawFocus { get; set; }

		public double MinRawFocus { get; set; }

		/// <summary>
		/// General overall gain calibration value
		/// </summary>
		public double Gain { get; set; }

		/// <summary>
		/// Whether or not this calibration uses dynamic MPPs
		/// </summary>
		public bool DynamicMPP { get; set; }

		/// <summary>
		/// Dynamic MPP focus offset
		/// </summary>
		public int AutoFocusOffset { get; set; }
		
		/// <summary>
		/// Only the constructors and the static Auto instance can set this; other code can compare
		/// against it but not change it.
		/// </summary>
		public bool IsAuto
		{
			get;
			private set;    // We want to use this for comparison against, but we don't want everyone to be able to manipulate it.
		}

		public override string ToString()
		{
			return Name;
		}

		public string DebugInfo
		{
			get
			{
				// The hash is formatted as eight hex digits of its unsigned value, e.g. -1 shows
				// as FFFFFFFF, to tell instances apart in logs.
				return String.Format("{0} ({1}, {2})", Name, Metadata.SortIndex, ((uint)this.GetHashCode()).ToString("X8"));
			}
		}

		[XmlElement()]
		public CalibrationMetadata Metadata { get; private set; }

		#region IFCProDBPersistable Members

		/// <summary>
		/// Writes this object out as an XML element.  This is part
		/// of the contract to satisfy FCProDB persistence for objects.
		/// </summary>
		public System.Xml.Linq.XElement ToXElement()
		{
			var elem = new XElement("Calibration"
				, new XAttribute("Name", Name.ToString())
				, new XElement("HighMagExposureLive", HighMagExposureLive.ToString(CultureInfo.InvariantCulture))
				, new XElement("HighMagExposureStill", HighMagExposureStill.ToString(CultureInfo.InvariantCulture))
				, new XElement("LowMagExposureLive", LowMagExposureLive.ToString(CultureInfo.InvariantCulture))
				, new XElement("LowMagExposureStill", LowMagExposureStill.ToString(CultureInfo.InvariantCulture))
				, new XElement("MicronsPerPixel", Math.Round(MicronsPerPixel, 6).ToString(CultureInfo.InvariantCulture))
			);
			// Optional values are written only when non-zero, so zero round-trips by omission:
			// FromXElement leaves an absent element at its default of 0 or false.
			if (MinRawFocus != 0 || NominalRawFocus != 0)
			{
				elem.Add(new XElement("NominalRawFocus", Math.Round(NominalRawFocus, 6).ToString(CultureInfo.InvariantCulture)),
						 new XElement("MinRawFocus", Math.Round(MinRawFocus, 6).ToString(CultureInfo.InvariantCulture)));
			}
			if (Gain != 0)
			{
				elem.Add(new XElement("Gain", Math.Round(Gain, 6).ToString(CultureInfo.InvariantCulture)));
			}
			if (DynamicMPP)
			{
				elem.Add(new XElement("DynamicMPP", true));
			}
			if (AutoFocusOffset != 0)
			{
				elem.Add(new XElement("AutoFocusOffset", AutoFocusOffset.ToString(CultureInfo.InvariantCulture)));
			}
			elem.Add(Metadata.ToXElement());

			// Keeping the newly built element lets UpdateXSource later patch it in place.
			XSource = elem;

			return elem;
		}

		/// <summary>
		/// Reads the contents of the passed XML element to populate this object
		/// with the persisted values.  This is part
		/// of the contract to satisfy FCProDB persistence for objects.
		/// </summary>
		/// <param name="e">Root XML element to read</param>
		public void FromXElement(XElement e)
		{
			var n = e.Attribute("Name");
			// Name and the five exposure and scale elements are required; a missing one throws
			// here, while the later ones are optional.
			Name = n.Value;

			var x = e.Element("HighMagExposureLive");
			HighMagExposureLive = Double.Parse(x.Value, CultureInfo.InvariantCulture);

			x = e.Element("HighMagExposureStill");
			HighMagExposureStill = Double.Parse(x.Value, CultureInfo.InvariantCulture);

			x = e.Element("LowMagExposureLive");
			LowMagExposureLive = Double.Parse(x.Value, CultureInfo.InvariantCulture);

			x = e.Element("LowMagExposureStill");
			LowMagExposureStill = Double.Parse(x.Value, CultureInfo.InvariantCulture);

			x = e.Element("MicronsPerPixel");
			MicronsPerPixel = Double.Parse(x.Value, CultureInfo.InvariantCulture);

			x = e.Element("NominalRawFocus");
			if (x != null)
			{
				NominalRawFocus = double.Parse(x.Value, CultureInfo.InvariantCulture);
			}

			x = e.Element("MinRawFocus");
			if (x != null)
			{
				MinRawFocus = double.Parse(x.Value, CultureInfo.InvariantCulture);
			}

			x = e.Element("Gain");
			if (x != null)
			{
				Gain = double.Parse(x.Value, CultureInfo.InvariantCulture);
			}

			x = e.Element("DynamicMPP");
			if (x != null)
			{
				DynamicMPP = Boolean.Parse(x.Value);
			}

			x = e.Element("AutoFocusOffset");
			if (x != null)
			{
				AutoFocusOffset = Int32.Parse(x.Value, CultureInfo.InvariantCulture);
			}

			// Metadata is loaded before the two assignments below because its own load may set
			// OriginalName and IsNewCalibration, which must be overridden.
			Metadata.FromXElement(e.Element("Metadata"));
			
			// This has got to happen AFTER metadata load
			Metadata.OriginalName = Name;
			Metadata.IsNewCalibration = false;

			XSource = e;
		}

		/// <summary>
		/// Original XML element for this object, if it was loaded from the persistence layer.
		/// If not loaded, then this property is null.
		/// </summary>
		public XElement XSource { get; set; }

		/// <summary>
		/// If the original XML source is still intact, then update the original
		/// with values that may have changed.  This may seem redundant with ToXElement,
		/// but ToXElement tosses out the XML source and creates a new one.  Sometimes
		/// we want to update the source with new values, yet retain the source node.
		/// </summary>
		public void UpdateXSource()
		{
			// XSource must not be null here; it is set only by ToXElement or FromXElement.
			XSource.Attribute("Name").Value = Name.ToString();
			XSource.Element("HighMagExposureLive").Value = HighMagExposureLive.ToString(CultureInfo.InvariantCulture);
			XSource.Element("HighMagExposureStill").Value = HighMagExposureStill.ToString(CultureInfo.InvariantCulture);
			XSource.Element("LowMagExposureLive").Value = LowMagExposureLive.ToString(CultureInfo.InvariantCulture);
			XSource.Element("LowMagExposureStill").Value = LowMagExposureStill.ToString(CultureInfo.InvariantCulture);
			XSource.Element("MicronsPerPixel").Value = Math.Round(MicronsPerPixel, 6).ToString(CultureInfo.InvariantCulture);

			// Unlike Gain, DynamicMPP and AutoFocusOffset, focus values that drop to zero are left in
			// the XML with their old value rather than removed.
			if (NominalRawFocus != 0)
			{
				var n = XSource.Element("NominalRawFocus");
				if (n == null)
				{
					n = new XElement("NominalRawFocus");
					XSource.Add(n);
				}
				n.Value = Math.Round(NominalRawFocus, 6).ToString(CultureInfo.InvariantCulture);
			}

			if (MinRawFocus != 0)
			{
				var n = XSource.Element("MinRawFocus");
				if (n == null)
				{
					n = new XElement("MinRawFocus");
					XSource.Add(n);
				}
				n.Value =  Math.Round(MinRawFocus, 6).ToString(CultureInfo.InvariantCulture);
			}

			var g = XSource.Element("Gain");
			if (Gain != 0)
			{
				if (g == null)
				{
					g = new XElement("Gain");
					XSource.Add(g);
				}
				g.Value = Math.Round(Gain, 6).ToString(CultureInfo.InvariantCulture);
			}
			else if (g != null)
			{
				g.Remove();
			}

			var e = XSource.Element("DynamicMPP");
			if (DynamicMPP)
			{
				if (e == null)
				{
					e = new XElement("DynamicMPP");
					XSource.Add(e);
				}
				// Written as "True" to match what Boolean.Parse in FromXElement accepts.
				e.Value = "True";
			}
			else
			{
				// Avoid a NRE by null-checing it.
				if (e != null)
				{
					e.Remove();
				}
			}

			e = XSource.Element("AutoFocusOffset");
			if (AutoFocusOffset != 0)
			{
				if (e == null)
				{
					e = new XElement("AutoFocusOffset");
					XSource.Add(e);
				}
				e.Value = AutoFocusOffset.ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				if (e != null)
				{
					e.Remove();
				}
			}

			Metadata.UpdateXSource();            
		}

		#endregion

		/// <summary>
		/// Clones this calibration into a new object.
		/// </summary>
		/// <remarks> Deep copy.</remarks>
		/// <returns>New calibration</returns>
		public Calibration Clone()
		{
			// The default constructor gives fresh Metadata, so the copy shares no Metadata object
			// with this one.
			var other = new Calibration();
			other.CopyFrom(this);

			// These flags are set after CopyFrom so the clone reports the same identity state as
			// the source.
			other.Metadata.OriginalName = Metadata.OriginalName;
			other.Metadata.IsCopy = Metadata.IsCopy;
			other.Metadata.IsNewCalibration = Metadata.IsNewCalibration;

			return other;
		}

		public Calibration Duplicate()
		{
			var other = new Calibration();
			// A duplicate starts with no original name and as a new copy, so it is stored as a
			// separate calibration.
			other.CopyFrom(this, true);

			other.Metadata.OriginalName = "";
			other.Metadata.IsCopy = true;
			other.Metadata.IsNewCalibration = true;
            return other;
		}

		public void CopyFrom(Calibration other)
		{
			CopyFrom(other, true);
		}

		public void CopyFrom(Calibration other, bool includeMetadata)
		{
			// Copying from itself is skipped; Metadata.CopyFrom would otherwise copy onto its own
			// object.
			if (ReferenceEquals(this, other))
				return;
			Name = other.Name;
			HighMagExposureLive = other.HighMagExposureLive;
			HighMagExposureStill = other.HighMagExposureStill;
			LowMagExposureLive = other.LowMagExposureLive;
			LowMagExposureStill = other.LowMagExposureStill;
			MicronsPerPixel = other.MicronsPerPixel;
			NominalRawFocus = other.NominalRawFocus;
			MinRawFocus = other.MinRawFocus;
			Gain = other.Gain;
			DynamicMPP = other.DynamicMPP;
			AutoFocusOffset = other.AutoFocusOffset;
			FiberType = other.FiberType;

			if (includeMetadata)
			{
				Metadata.CopyFrom(other.Metadata);
			}
		}

		#region IEquatable<Calibration> Members

		/// <summary>
		/// Equality test based on name and microscope name; should those be the same,
		/// they're the same object.
		/// </summary>
		public bool Equals(Calibration other)
		{
			return (AreEqual(this, other));
		}

		/// <summary>
		/// Equality test based on name and microscope name; should those be the same,
		/// they're the same object.
		/// </summary>
		public static bool AreEqual(Calibration c1, Calibration c2)
		{
			// Two nulls are equal; only Name and MicroscopeName count, so calibrations with
			// different exposures but the same names compare equal.
			return (c1 == null && c2 == null) ||
				(c1 != null && c2 != null
				&& c1.Name == c2.Name
				&& c1.Metadata.MicroscopeName == c2.Metadata.MicroscopeName
				);
		}

		#endregion

		#region IEqualityComparer<Calibration> Members

		bool IEqualityComparer<Calibration>.Equals(Calibration x, Calibration y)
		{
			return AreEqual(x, y);
		}

		int IEqualityComparer<Calibration>.GetHashCode(Calibration cal)
		{
			// Built from the same two fields as AreEqual, so equal calibrations hash alike; a null
			// cal throws here.
			return (cal.Name + " " + cal.Metadata.MicroscopeName).GetHashCode();
		}

		public static readonly IEqualityComparer<Calibration> EqualityComparer;

		#endregion

		#region static Ctor
		static Calibration()
		{
			// A plain Calibration acts as the shared comparer, since the class implements
			// IEqualityComparer itself.
			EqualityComparer = new Calibration();

			// Auto is built through the initializer so the private IsAuto setter can be used; the
			// Metadata initializer sets SortIndex on the existing object.
			Auto = new Calibration
			{
				IsAuto = true,
				Name = "Auto",
				Metadata =
				{
					SortIndex = 32767
				},
				FiberType = FiberType.Ribbon
			};
		}
		#endregion
	}
}
