/*
 * Bundles an inspection's low- and high-magnification results, their combined evaluation, a
 * scratch view, power meter readings, comments and two property bags, and moves them in and out of
 * several formats. Summary and the property bags are built lazily from the stored state. Binary
 * files go through BinaryFormatter with ISerializable and a version number, and reading passes
 * every stored type name through a binder that maps names and accepts only listed kinds of types.
 * The FAST path writes fields in a fixed order that the BinaryReaderEx constructor reads back in
 * the same order. PNG saving embeds a reduced copy of the result beside one image, PNG loading
 * merges sibling files into one result, and an XML report is produced as a string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Inspection
{
	/// <summary>
	/// Because the type implements ISerializable, BinaryFormatter stores only what GetObjectData
	/// adds; the NonSerialized marks below do not decide what is written.
	/// </summary>
	[Serializable]
	public class CombinedInspectionResult : ISerializable, IFASTSerializable
	{

		#region Private members

		/// <summary>
		/// Cached summary; GetObjectData leaves it out, so a deserialized result rebuilds it on the
		/// first read of Summary.
		/// </summary>
		[NonSerialized]
		private InspectionResultSummary m_Summary;

		/// <summary>
		/// Session-only bag behind AuxInfo; neither GetObjectData nor FASTSerialize writes it, so
		/// its values are lost on any round trip.
		/// </summary>
		[NonSerialized]
		private PropertyBag m_propBag;

		/// <summary>
		/// Bag behind AuxInfoPersistent, written by both GetObjectData and FASTSerialize; it stays
		/// null until the getter or a reader fills it.
		/// </summary>
		private PropertyBag _persistentPropBag;

		#endregion

		#region Accessors

		public SingleInspectionResult LowMagResult { get; set; }
		public SingleInspectionResult HighMagResult { get; set; }
		public EvaluationResult CombinedEvaluation { get; set; }
		public FCProImage HighMagScratchView { get; set; }
		public ErrorCode InspectionCode { get; set; }
		public DateTime InspectionTimeStamp { get; set; }
		/// <summary>
		/// Callers add or remove readings on the list itself. The default and FAST constructors
		/// create an ObservableCollection, while binary deserialization keeps whatever list type
		/// was stored, or a List when the cast fails.
		/// </summary>
		public IList<OPMRecord> LinkedOPMReadings { get; private set; }
		public string Comments { get; set; }
		public string FiberName { get; set; }

		public InspectionResultSummary Summary
		{
			get
			{
				// Built on the first read and then cached, so it reflects CombinedEvaluation as it
				// was at that moment; while CombinedEvaluation is null it returns null and tries
				// again on the next read.
				if (m_Summary == null && CombinedEvaluation != null)
				{
					m_Summary = new InspectionResultSummary();
					m_Summary.OveralPassFail = CombinedEvaluation.PassesAll ? TestResult.Pass : TestResult.Fail;
					// One Zone per evaluation zone, in the same order; for example, zone A passing
					// and zone B failing give [A Pass, B Fail] under an overall Fail when
					// PassesAll is false.
					for (int i = 0; i < CombinedEvaluation.Zones.Count; i++)
					{
						InspectionResultSummary.Zone z = new InspectionResultSummary.Zone();
						z.Name = CombinedEvaluation.Zones[i].Name;
						z.PassFail = CombinedEvaluation.Zones[i].PassesAll ? TestResult.Pass : TestResult.Fail;
						m_Summary.InternalZones.Add(z);
					}
				}
				return m_Summary;
			}
		}

		public PropertyBag AuxInfo
		{
			get
			{
				// Created on demand, so callers never get null.
				if (m_propBag == null)
				{
					m_propBag = new PropertyBag();
				}
				return m_propBag;
			}
		}

		public PropertyBag AuxInfoPersistent
		{
			get
			{
				if (_persistentPropBag == null)
				{
					_persistentPropBag = new PropertyBag();
				}
				return _persistentPropBag;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The time stamp defaults to construction time; the deserializing constructors overwrite
		/// it.
		/// </summary>
		public CombinedInspectionResult()
		{
			InspectionTimeStamp = DateTime.Now;
			LinkedOPMReadings = new System.Collections.ObjectModel.ObservableCollection<OPMRecord>();
		}

		#endregion

		#region Member Functions
		

		public string SerializeAsFC2XML(IUserInfo userInfo)
		{
			return SerializeAsFC2XML(userInfo, FCProEnvironment.AppVersion.ToString());
		}

		/// <summary>
		/// Writes a UTF-8 XML document into memory and returns it as a string. Element order is
		/// fixed: user info, profile and verdict, time stamp, device and microscope, power meter
		/// readings, evaluation details, then the low and then the high magnification result, each
		/// of which writes its own elements through the shared writer.
		/// </summary>
		public string SerializeAsFC2XML(IUserInfo userInfo, string fcproVersion)
		{
			string rs = string.Empty;
			using (MemoryStream ms = new MemoryStream())
			{
				XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);
				writer.Formatting = Formatting.None;

				writer.WriteStartDocument();
				writer.WriteStartElement("InspectionSummary");
				writer.WriteAttributeString("Version", "2.1");
				writer.WriteAttributeString("FiberChekProVersion", fcproVersion);

				// With no user info, none of the company, operator or job elements are written.
				if (userInfo != null)
				{
					writer.WriteElementString("CompanyName", userInfo.Company);
					writer.WriteElementString("Location", userInfo.Location);
					writer.WriteElementString("Operator", userInfo.Operator);
					writer.WriteElementString("OperatorID", userInfo.OperatorID);
					// The extra fields depend on an environment setting that is read once per
					// process.
					if (IncludeAllUserInfoFieldsInXml)
					{
						writer.WriteElementString("CompanyAddress", userInfo.Address);
						writer.WriteElementString("Customer", userInfo.Customer);
						writer.WriteElementString("JobID", userInfo.JobID);
						writer.WriteElementString("CableID", userInfo.CableID);
						writer.WriteElementString("ConnectorID", userInfo.ConnectorID);
						writer.WriteElementString("FiberID", userInfo.FiberID.ToString());
						writer.WriteElementString("JobComments", userInfo.JobComments);

						foreach (string customField in userInfo.GetCustomFieldNames())
						{
							try
							{
								string val = userInfo.GetCustomFieldValue(customField);
								// EncodeName turns any field name into a legal XML element name,
								// for example a space becomes _x0020_. A field that throws is
								// logged and skipped, so the rest of the document is still
								// written.
								writer.WriteElementString(System.Xml.XmlConvert.EncodeName(customField), val);
							}
							catch (Exception ex)
							{
								FCProCore.Logger.Warn("Exception writing custom UserInfo fields to xml", ex);
							}
						}
					}
				}
				// Low magnification wins when both results exist; its profile names the report and
				// is passed to the evaluation writer.
				SingleInspectionResult singleRes = LowMagResult != null ? LowMagResult : HighMagResult;
				EvaluationResult eval = CombinedEvaluation;
				// The combined evaluation is preferred; only without one does the chosen single
				// result's own evaluation give the verdict.
				if (eval == null && singleRes != null) eval = singleRes.Evaluation;

				if (singleRes != null)
				{
					writer.WriteElementString("ProfileName", singleRes.Profile.Name);
					if (eval != null)
					{
						writer.WriteElementString("InspectionResult", eval.PassesAll ? "PASS" : "FAIL");
					}
				}

				// Uses the current culture's long date and time patterns, so the text differs
				// between machines with different regional settings.
				writer.WriteElementString("TimeStamp", InspectionTimeStamp.ToLongDateString() + " " + InspectionTimeStamp.ToLongTimeString());
				writer.WriteElementString("AcquisitionDevice", "USB2");

				string microscopeName = "";
				string microscopeType = "";
				string microscopeSensor = "";
				// Microscope details come from the first result whose image carries metadata, low
				// magnification first; otherwise the three elements are written empty.
				if (LowMagResult != null && LowMagResult.Image != null && LowMagResult.Image.Metadata != null)
				{
					microscopeName = LowMagResult.Image.Metadata.MicroscopeFullName;
					microscopeType = LowMagResult.Profile.FiberType.ToString();
					microscopeSensor = LowMagResult.Image.Metadata.MicroscopeSensor;
				}
				else if (HighMagResult != null && HighMagResult.Image != null && HighMagResult.Image.Metadata != null)
				{
					microscopeName = HighMagResult.Image.Metadata.MicroscopeFullName;
					microscopeType = HighMagResult.Profile.FiberType.ToString();
					microscopeSensor = HighMagResult.Image.Metadata.MicroscopeSensor;
				}
				writer.WriteElementString("Microscope", microscopeName);
				writer.WriteElementString("FiberKind", microscopeType);
				writer.WriteElementString("Sensor", microscopeSensor);

				// An empty list still writes an empty PowerMeterReadings element.
				if (LinkedOPMReadings != null)
				{
					writer.WriteStartElement("PowerMeterReadings");
					foreach (OPMRecord opmRecord in LinkedOPMReadings)
					{
						opmRecord.SerializeAsFC2XML(writer);
					}
					writer.WriteEndElement(); // PowerMeterReadings
				}

				// Evaluation details need a profile, so they are skipped when no single result
				// exists, even if CombinedEvaluation is set.
				if (eval != null && singleRes != null)
				{
					eval.SerializeAsFC2XML(writer, singleRes.Profile);
				}

				if (LowMagResult != null)
				{
					LowMagResult.SerializeAsFC2XML(writer);
				}
				if (HighMagResult != null)
				{
					HighMagResult.SerializeAsFC2XML(writer);
				}

				writer.WriteEndElement(); // Inspection Summary

				writer.Flush();
				ms.Flush();
				// Encoding.UTF8 makes the writer emit the three-byte UTF-8 byte-order mark first;
				// skipping those bytes keeps the mark out of the returned string.
				rs = Encoding.UTF8.GetString(ms.ToArray(), 3, (int)ms.Length - 3); // Get rid of BOM bytes
			}
			return rs;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Cached in a static nullable, so the environment setting is looked up on first use only;
		/// later changes to the setting are not seen.
		/// </summary>
		private static bool IncludeAllUserInfoFieldsInXml
		{
			get
			{
				if (!_IncludeAllUserInfoFieldsInXml.HasValue)
				{
					_IncludeAllUserInfoFieldsInXml = FCProEnvironment.GetBool("IncludeAllUserInfoFieldsInXml");
				}

				return _IncludeAllUserInfoFieldsInXml.Value;
			}
		}

		private static bool? _IncludeAllUserInfoFieldsInXml = null;


		/// <summary>
		/// Set to CurVersion on creation and to the stored version on deserialization;
		/// GetObjectData writes CurVersion rather than this field.
		/// </summary>
		private Version version = CurVersion;

		public static readonly Version CurVersion = new Version("1.2.2");

		/// <summary>
		/// Reads the keys GetObjectData writes while accepting older streams. A newer version is
		/// refused, FiberName is read only from 1.2 on, and AuxInfoPersistent only from 1.2.2 on.
		/// For example, a stream stamped 1.2 gets a FiberName but no persistent bag, and one
		/// stamped 1.3 throws IncompatibleFormatVersionException.
		/// </summary>
		protected CombinedInspectionResult(SerializationInfo info, StreamingContext context)
			: this()
		{
			version = info.GetValue("Version", typeof(Version)) as Version;

			if (version > CurVersion)
			{
				throw new IncompatibleFormatVersionException(typeof(CombinedInspectionResult), CurVersion, version);
			}

			LowMagResult = info.GetValue("LowMagResult", typeof(SingleInspectionResult)) as SingleInspectionResult;
			HighMagResult = info.GetValue("HighMagResult", typeof(SingleInspectionResult)) as SingleInspectionResult;
			CombinedEvaluation = info.GetValue("CombinedEvaluation", typeof(EvaluationResult)) as EvaluationResult;
			HighMagScratchView = info.GetValue("HighMagScratchView", typeof(FCProImage)) as FCProImage;
			InspectionCode = (ErrorCode)info.GetInt32("InspectionCode");
			InspectionTimeStamp = (DateTime)info.GetValue("InspectionTimeStamp", typeof(DateTime));

			try
			{
				// If the stored list cannot be cast, the readings start empty instead of failing
				// the whole load.
				LinkedOPMReadings = info.GetValue("LinkedOPMReadings", typeof(IList<OPMRecord>)) as IList<OPMRecord>;
			}
			catch (InvalidCastException) 
			{
				LinkedOPMReadings = new List<OPMRecord>();
			}

			Comments = info.GetString("Comments");

			if (version >= new Version("1.2"))
			{
				FiberName = info.GetString("FiberName");
			}

			if (version >= new Version("1.2.2"))
			{
				_persistentPropBag = info.GetValue("AuxInfoPersistent", typeof(PropertyBag)) as PropertyBag;
			}

		}

		/// <summary>
		/// Every key the deserializing constructor reads must be added here under the same name;
		/// the version written is always CurVersion.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", CurVersion);

			info.AddValue("LowMagResult", LowMagResult);
			info.AddValue("HighMagResult", HighMagResult);
			info.AddValue("CombinedEvaluation", CombinedEvaluation);
			info.AddValue("HighMagScratchView", HighMagScratchView);
			info.AddValue("InspectionCode", (int)InspectionCode);
			info.AddValue("InspectionTimeStamp", InspectionTimeStamp);
			info.AddValue("LinkedOPMReadings", LinkedOPMReadings);
			info.AddValue("Comments", Comments);
			info.AddValue("FiberName", FiberName);
			info.AddValue("AuxInfoPersistent", _persistentPropBag);
		}

		/// <summary>
		/// File.Create replaces any existing file. Any exception, including one from opening the
		/// file, is logged and reported as false rather than thrown.
		/// </summary>
		public static bool Serialize(CombinedInspectionResult result, string filePath, bool compress)
		{
			bool rs = false;
			try
			{
				using (FileStream fs = File.Create(filePath))
				{
					rs = Serialize(result, fs, compress);
				}
			}
			catch (Exception ex)
			{
				FCProCore.Logger.Warn("Caught exception: " + ex.GetType().Name, ex);
			}
			return rs;
		}

		public static bool Serialize(CombinedInspectionResult result, string filePath)
		{
			return Serialize(result, filePath, false);
		}

		/// <summary>
		/// With compress set, the whole graph is first serialized into memory and then compressed
		/// into the output, so Deserialize must be called with decompress set to match. outStream
		/// is left open for the caller.
		/// </summary>
		public static bool Serialize(CombinedInspectionResult result, Stream outStream, bool compress)
		{
			bool rs = false;
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				if (compress)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						formatter.Serialize(ms, result);
						MiscUtils.Compress(ms, outStream);
					}
				}
				else
				{
					formatter.Serialize(outStream, result);
				}
				rs = true;
			}
			catch (Exception ex)
			{
				FCProCore.Logger.Warn("Caught exception: " + ex.GetType().Name, ex);
			}
			return rs;
		}

		/// <summary>
		/// Shared binder set on every BinaryFormatter that reads saved results, including the
		/// base64 blobs inside legacy PNG files.
		/// </summary>
		internal static readonly MappedSerializationBinder _DeserializationBinder;
		/// <summary>
		/// Each mapping pairs a stored assembly name and a type-name pattern with the current type,
		/// so data written under those names binds to these types. The generic List patterns cover
		/// lists of overlays stored under the mscorlib assembly name.
		/// </summary>
		static CombinedInspectionResult()
		{
			MappedSerializationBinder binder = new SavedResultBinder();
			binder.MapToType(typeof(CombinedInspectionResult).Assembly.GetName().Name, "SingleInspectionResult2", typeof(SingleInspectionResult));
			binder.MapToType("FCProImageViewX", @"\.Circle$", typeof(EVTARA.FIT.FiberChek.Graphix.Circle));
			binder.MapToType("FCProImageViewX", @"\.CircleOverlay$", typeof(EVTARA.FIT.FiberChek.Graphix.CircleOverlay));
			binder.MapToType("FCProImageViewX", @"\.FeatureInfoMap$", typeof(EVTARA.FIT.FiberChek.Graphix.FeatureInfoMap));
			binder.MapToType("FCProImageViewX", @"\.FiberCircle$", typeof(EVTARA.FIT.FiberChek.Graphix.FiberCircle));
			binder.MapToType("FCProImageViewX", @"\.GraphicOverlay$", typeof(EVTARA.FIT.FiberChek.Graphix.GraphicOverlay));
			binder.MapToType("FCProImageViewX", @"\.LineOverlay$", typeof(EVTARA.FIT.FiberChek.Graphix.LineOverlay));

			binder.MapToType("mscorlib", @"System\.Collections\.Generic\.List`1.\[.*CircleOverlay", typeof(List<CircleOverlay>));
			binder.MapToType("mscorlib", @"System\.Collections\.Generic\.List`1.\[.*LineOverlay", typeof(List<LineOverlay>));

			_DeserializationBinder = binder;
		}

		/// <summary>Binds the types that saved results and images hold, after the older names are mapped, and refuses any other.</summary>
		sealed class SavedResultBinder : MappedSerializationBinder
		{
			/// <summary>
			/// The base binder resolves the name, including the mappings above. Anything it cannot
			/// resolve, or that IsSavedType rejects, stops deserialization with a
			/// SerializationException.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = base.BindToType(assemblyName, typeName);
				if (type != null && IsSavedType(type))
				{
					return type;
				}
				throw new SerializationException("Unexpected type in saved inspection data: " + typeName);
			}

			// The program's own types, values, strings, versions, the bitmap of older images, and the
			// framework's generic collections of these.
			static bool IsSavedType(Type type)
			{
				// Arrays are judged by their element type; for example, Circle[] passes when
				// Circle does.
				if (type.IsArray)
				{
					return IsSavedType(type.GetElementType());
				}
				// Every generic argument must pass on its own, so List<string> is accepted while a
				// generic collection of an unlisted type is refused.
				if (type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsSavedType))
				{
					return false;
				}
				// Accepts any value type, object, string, Version and Bitmap, types from
				// assemblies named with the program's own prefix or the power meter library
				// assembly, and generic types from the two collection namespaces once their
				// arguments have passed.
				string assembly = type.Assembly.GetName().Name;
				return type.IsValueType || type == typeof(object) || type == typeof(string) || type == typeof(Version) || type == typeof(System.Drawing.Bitmap)
					|| assembly.StartsWith("EVTARA.FIT.", StringComparison.Ordinal) || assembly == "USBPowerMeterLib"
					|| (type.IsGenericType && (type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel"));
			}
		}

		/// <summary>
		/// Opens the file and hands the stream to the stream overload; errors are logged and give
		/// false, with result left null.
		/// </summary>
		public static bool Deserialize(string filePath, out CombinedInspectionResult result, bool decompress)
		{
			result = null;
			bool ret = false;
			try
			{

				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = _DeserializationBinder;

				// OpenOrCreate creates an empty file when none exists; deserializing that empty
				// stream then fails and is reported as false.
				using (FileStream fs = File.Open(filePath, FileMode.OpenOrCreate))
				{
					ret = Deserialize(fs, out result, decompress);
				}
			}
			catch (Exception ex)
			{
				FCProCore.Logger.Warn("Caught exception: " + ex.GetType().Name, ex);
			}
			return ret;
		}

		public static bool Deserialize(string filePath, out CombinedInspectionResult result)
		{
			return Deserialize(filePath, out result, false);
		}
		/// <summary>
		/// The decompress flag must match the compress flag used when saving. The cast throws if
		/// the stream holds another root type, and every failure is logged and returned as false.
		/// </summary>
		public static bool Deserialize(Stream inStream, out CombinedInspectionResult result, bool decompress)
		{
			result = null;
			bool rs = false;
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = _DeserializationBinder;
				if (decompress)
				{
					// The formatter reads the replacement stream; the caller still owns the
					// original one.
					inStream = MiscUtils.Decompress(inStream);
				}
				result = (CombinedInspectionResult)formatter.Deserialize(inStream);
				rs = true;
			}
			catch (Exception ex)
			{
				FCProCore.Logger.Warn("Caught exception: " + ex.GetType().Name, ex);
			}

			return rs;
		}

		/// <summary>
		/// Saves one image as a PNG and embeds a reduced copy of the result beside it under the
		/// keys CombinedInspectionResult and SerializationType, which DeserializePNG reads back.
		/// The copy shares the original's result objects, so their pixel data is detached for the
		/// save and put back in the finally block; without that restore the caller's result would
		/// lose its image. Nothing is written when the chosen image is absent.
		/// </summary>
		public static void SaveToPngFile(CombinedInspectionResult result, SerializationType serializationType, string filePath)
		{
			// Only the inspection code, time stamp, evaluation, readings and comments are copied;
			// the single results are added per type below.
			CombinedInspectionResult resultToSerialize = new CombinedInspectionResult();
			resultToSerialize.InspectionCode = result.InspectionCode;
			resultToSerialize.InspectionTimeStamp = result.InspectionTimeStamp;
			resultToSerialize.CombinedEvaluation = result.CombinedEvaluation;

			resultToSerialize.LinkedOPMReadings.AddRange(result.LinkedOPMReadings);

			resultToSerialize.Comments = result.Comments;

			Graphix.Image embeddedImage = null;
			Graphix.Image embeddedImageMicro = null;
			switch (serializationType)
			{
				case SerializationType.HighMag:
					if (result.HighMagResult != null)
					{
						resultToSerialize.HighMagResult = result.HighMagResult;
						embeddedImage = resultToSerialize.HighMagResult.Image.Image;
						resultToSerialize.HighMagResult.Image.Image = null; // Removes the binary blob from the serialization, but keeps the rest of FCProImage, which otherwise will be lost when serialized directly
					}
					break;
				case SerializationType.LowMag:
					if (result.LowMagResult != null)
					{
						resultToSerialize.LowMagResult = result.LowMagResult;
						embeddedImage = resultToSerialize.LowMagResult.Image.Image;
						resultToSerialize.LowMagResult.Image.Image = null; // Removes the binary blob from the serialization, but keeps the rest of FCProImage, which otherwise will be lost when serialized directly
					} 
					break;
				case SerializationType.HighMagScratch:
					if (result.HighMagScratchView != null) 
					{
						// Both images are detached: the scratch pixels become the PNG's picture,
						// and the high magnification pixels are not stored in this file.
						resultToSerialize.HighMagResult = result.HighMagResult;	// Save the highmag image for its metadata
						resultToSerialize.HighMagScratchView = result.HighMagScratchView;
						embeddedImage = result.HighMagScratchView.Image;
						resultToSerialize.HighMagScratchView.Image = null;
						embeddedImageMicro = resultToSerialize.HighMagResult.Image.Image;
						resultToSerialize.HighMagResult.Image.Image = null;
					}
					break;
			}

			if (embeddedImage != null)
			{
				PngImage img = new PngImage();
				img.Image = embeddedImage;
				img.EmbeddedObjects["CombinedInspectionResult"] = resultToSerialize;
				img.EmbeddedObjects["SerializationType"] = serializationType;
				try
				{
					img.Save(filePath);
				}
				finally
				{
				// Because the copy references the same objects as result, putting the images back
				// through either one restores the caller's data, even when Save throws.
				switch (serializationType)
				{
					case SerializationType.LowMag:
						result.LowMagResult.Image.Image = embeddedImage;
						break;
					case SerializationType.HighMag:
						result.HighMagResult.Image.Image = embeddedImage;
						break;
					case SerializationType.HighMagScratch:
						resultToSerialize.HighMagResult.Image.Image = embeddedImageMicro;
						resultToSerialize.HighMagScratchView.Image = embeddedImage;
						break;

				}
				}
			}
		}

		/// <summary>
		/// For names ending in [lowmag], [highmag] or [highmag-scratchview], gathers the sibling
		/// PNG files that share the same root and merges what each holds into one result; any other
		/// path is read on its own. serializationType ends up naming the kind of file that was
		/// passed in. Returns null when nothing could be read.
		/// </summary>
		public static CombinedInspectionResult LoadFromPngFile(string filePath, ref SerializationType serializationType)
		{
			CombinedInspectionResult result = null;
			string lowMagPath, highMagPath, scratchPath;
			highMagPath = scratchPath = lowMagPath = null;
			if (Path.GetExtension(filePath).ToUpperInvariant() == ".PNG")
			{
				// The incoming path might be one of many associated with the combined highmag, lowmag,
				// and highmag+scratch results.  Here, it will look for image paths in the same directory
				// having the same root, then use any that contain the serialization types as markers.

				// If the incoming image files were NOT saved from the toolstrip or main form, there may be
				// more than 3 files that match this template.  It will just look for exactly 1 lowmag, 1 highmag,
				// and 1 highmag+scratch

				string path = filePath;
				string filename = Path.GetFileNameWithoutExtension(path);
				if (filename.EndsWith("[lowmag]") ||
					filename.EndsWith("[highmag]") ||
					filename.EndsWith("[highmag-scratchview]"))
				{
					string dir = Path.GetDirectoryName(path);
					string fileroot = null;
					// The root is everything before the last '['; for example, Run 7[highmag]
					// gives the root Run 7.
					int i = filename.LastIndexOf('[');
					if (i >= 0)
					{
						fileroot = filename.Substring(0, i);
						foreach (string file in Directory.GetFiles(dir, "*.png"))
						{
							filename = Path.GetFileNameWithoutExtension(file);
							// The last '[' must sit right after the root, so Run 7[lowmag] matches
							// while Run 7b[lowmag] and Run 7[x][lowmag] do not. When several files
							// match one marker, the last one listed wins.
							if (filename.StartsWith(fileroot, StringComparison.Ordinal) && filename.LastIndexOf('[') == fileroot.Length)
							{
								if (filename.EndsWith("[lowmag]")) lowMagPath = file;
								if (filename.EndsWith("[highmag]")) highMagPath = file;
								else if (filename.EndsWith("[highmag-scratchview]")) scratchPath = file;
							}
						}
					}
				}
			}

			// No marked siblings were found, so the path is read as a single PNG in whatever
			// layout it holds.
			if (lowMagPath == null &&
				highMagPath == null &&
				scratchPath == null)
			{
				result = DeserializePNG(filePath, ref serializationType);
			}
			else
			{


				CombinedInspectionResult lowMag = null;
				CombinedInspectionResult highMag = null;
				CombinedInspectionResult scratch = null;

				result = new CombinedInspectionResult();

				if (lowMagPath != null)
				{
					lowMag = DeserializePNG(lowMagPath, ref serializationType);
				}

				if (highMagPath != null)
				{
					highMag = DeserializePNG(highMagPath, ref serializationType);
				}

				if (scratchPath != null)
				{
					scratch = DeserializePNG(scratchPath, ref serializationType);
				}

				// Each DeserializePNG call overwrote serializationType; this sets it back to the
				// kind of the file the caller opened.
				if (lowMagPath == filePath) serializationType = SerializationType.LowMag;
				else if (highMagPath == filePath) serializationType = SerializationType.HighMag;
				else if (scratchPath == filePath) serializationType = SerializationType.HighMagScratch;

				if (lowMag != null)
				{
					result.LowMagResult = lowMag.LowMagResult;
					result.InspectionCode = lowMag.InspectionCode;
					result.InspectionTimeStamp = lowMag.InspectionTimeStamp;
					result.CombinedEvaluation = lowMag.CombinedEvaluation;
				}

				// Applied after the low magnification part, so the high magnification file's code,
				// time stamp and evaluation win when both exist.
				if (highMag != null)
				{
					result.HighMagResult = highMag.HighMagResult;
					result.InspectionCode = highMag.InspectionCode;
					result.InspectionTimeStamp = highMag.InspectionTimeStamp;
					result.CombinedEvaluation = highMag.CombinedEvaluation;
				}

				// The scratch file contributes only its scratch view; its copy of the high
				// magnification result is not used.
				if (scratch != null)
				{
					result.HighMagScratchView = scratch.HighMagScratchView;
				}

				if (lowMag == null && highMag == null && scratch == null)
				{
					result = null;
				}
			}

			return result;
		}
		/// <summary>
		/// Reads one PNG in one of two layouts. When the ObjectData text tag is present, the result
		/// and its type come from the embedded objects, and the PNG's picture is put back into the
		/// matching image. Otherwise it tries the legacy layout: a RawMetadataItem holding base64
		/// BinaryFormatter blobs for metadata, result and overlay, each decoded through the shared
		/// binder. Any exception is logged, and whatever result had been assigned by then is
		/// returned.
		/// </summary>
		private static CombinedInspectionResult DeserializePNG(string filePath, ref SerializationType serializationType)
		{
			CombinedInspectionResult result = null;
			try
			{
				PngImage img = new PngImage(filePath);

				if (!MiscUtils.IsNullOrEmpty(img.GetTextTag("ObjectData")))
				{
					serializationType = (SerializationType)img.EmbeddedObjects["SerializationType"];
					result = (CombinedInspectionResult)img.EmbeddedObjects["CombinedInspectionResult"];
					switch (serializationType)
					{
						case SerializationType.LowMag:
							if (result.LowMagResult != null && result.LowMagResult.Image != null)
							{
								result.LowMagResult.Image.Image = img.Image;
							}
							break;
						case SerializationType.HighMag:
							if (result.HighMagResult != null && result.HighMagResult.Image != null)
							{
								result.HighMagResult.Image.Image = img.Image;
							}
							break;
						case SerializationType.HighMagScratch:
							if (result.HighMagScratchView != null)
							{
								result.HighMagScratchView.Image = img.Image;
							}
							break;
					}
				}
				else
				{
					// Without embedded objects, the picture becomes a fresh FCProImage that the
					// legacy blobs complete.
					FCProImage fcPro = new FCProImage(img.Image);

					RawMetadataItem metadataItem = img.GetLegacyEmbeddedObject("METADATATAG") as RawMetadataItem;
					if (metadataItem != null)
					{
						if (metadataItem.Metadata != null)
						{
							using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(metadataItem.Metadata)))
							{
								BinaryFormatter decoder = new BinaryFormatter();
								decoder.Binder = _DeserializationBinder;
								fcPro.Metadata = decoder.Deserialize(ms) as ImageMetadata;
							}
						}
						if (metadataItem.CombinedResult != null)
						{
							using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(metadataItem.CombinedResult)))
							{
								BinaryFormatter decoder = new BinaryFormatter();
								decoder.Binder = _DeserializationBinder;
								result = decoder.Deserialize(ms) as CombinedInspectionResult;
							}
						}
						if (metadataItem.Overlay != null)
						{
							using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(metadataItem.Overlay)))
							{
								BinaryFormatter decoder = new BinaryFormatter();
								decoder.Binder = _DeserializationBinder;
								fcPro.Overlay = decoder.Deserialize(ms) as GraphicOverlay;
							}
						}
						// The legacy image is attached only when both its metadata and a result
						// were decoded; a plain PNG with neither yields null.
						if (fcPro != null && fcPro.Metadata != null && result != null)
						{
							switch (metadataItem.SerializationType)
							{
								case SerializationType.LowMag:
									if (result.LowMagResult != null)
									{
										result.LowMagResult.Image = fcPro;
									}
									break;
								case SerializationType.HighMag:
									if (result.HighMagResult != null)
									{
										result.HighMagResult.Image = fcPro;
									}
									break;
								case SerializationType.HighMagScratch:
									result.HighMagScratchView = fcPro;
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				FCProCore.Logger.Error(ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// Container for the legacy PNG layout; each string is base64 text of a BinaryFormatter
		/// stream, decoded in DeserializePNG.
		/// </summary>
		[Serializable]
		public class RawMetadataItem : ISerializable
		{
			#region ISerializable Members

			private Version version = new Version("1.0");
			#region Accessors

			public string Metadata { get; set; }
			public string CombinedResult { get; set; }
			public string Overlay { get; set; }
			public SerializationType SerializationType { get; set; }
			#endregion

			#region Constructors

			public RawMetadataItem()
			{
			}

			/// <summary>
			/// All five keys must exist in the stream; a missing one makes the SerializationInfo
			/// getters throw.
			/// </summary>
			protected RawMetadataItem(SerializationInfo info, StreamingContext context)
				: this()
			{
				version = info.GetValue("Version", typeof(Version)) as Version;
				Metadata = info.GetString("Metadata");
				Overlay = info.GetString("Overlay");
				CombinedResult = info.GetString("CombinedResult");
				SerializationType = (SerializationType)info.GetInt32("SerializationType");
			}

			#endregion

			/// <summary>
			/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
			/// </summary>
			/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
			/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Version", version);
				info.AddValue("Metadata", Metadata);
				info.AddValue("Overlay", Overlay);
				info.AddValue("CombinedResult", CombinedResult);
				info.AddValue("SerializationType", (int)SerializationType);
			}
			#endregion
		}

		/// <summary>
		/// Reads exactly the sequence FASTSerialize writes. The high magnification result may be
		/// stored without a profile, and it gets the low magnification profile whenever its own is
		/// null, so both results then reference one profile object.
		/// </summary>
		public CombinedInspectionResult(BinaryReaderEx reader)
		{
			SingleInspectionResult lowMagSIR = reader.ReadSerializable<SingleInspectionResult>();
			InspectionProfile profile = null;
			if (lowMagSIR != null)
			{
				profile = lowMagSIR.Profile;
			}
			LowMagResult = lowMagSIR;
			SingleInspectionResult highMagSIR = reader.ReadSerializable<SingleInspectionResult>();
			if (highMagSIR != null && profile != null && highMagSIR.Profile == null) highMagSIR.Profile = profile;
			HighMagResult = highMagSIR;
			CombinedEvaluation = reader.ReadSerializable<EvaluationResult>();
			HighMagScratchView = reader.ReadSerializable<FCProImage>();
			InspectionCode = (ErrorCode)reader.ReadInt32();
			InspectionTimeStamp = reader.ReadDateTime();
			int readingCount = reader.ReadInt32();
			// A count of 0 yields an empty collection; the count is taken as read from the stream.
			OPMRecord[] arr = new OPMRecord[readingCount];
			for (int i = 0; i < readingCount; i++)
			{
				arr[i] = reader.ReadSerializable<OPMRecord>();
			}
			LinkedOPMReadings = new System.Collections.ObjectModel.ObservableCollection<OPMRecord>(arr);
			Comments = reader.ReadString();
			FiberName = reader.ReadString();

			// Trailing optional block: a flag, then a count, then key and object pairs added to
			// AuxInfoPersistent.
			bool hasPersistentProps = reader.ReadBoolean();
			if (hasPersistentProps)
			{
				int c = reader.ReadInt32();
				for (int i = 0; i < c; i++)
				{
					string key = reader.ReadString();
					object val = reader.ReadObject();
					AuxInfoPersistent.Set(key, val);
				}
			}
		}

		/// <summary>
		/// Writes fields in the order the BinaryReaderEx constructor reads them; any change here
		/// needs the same change there.
		/// </summary>
		public void FASTSerialize(BinaryWriterEx writer)
		{
			// We need to share the profile with Profilename that is persisted at the parent FASTObject Level
			InspectionProfile pr = null;
			if (LowMagResult != null)
			{
				pr = LowMagResult.Profile;
			}

			writer.Write(LowMagResult);
			// When both results reference the same profile object, the high magnification result
			// is written without it so the profile is stored once. It is then restored so this
			// object is unchanged, and the reader puts the shared profile back.
			if (HighMagResult != null && pr != null && pr == HighMagResult.Profile)
			{
				HighMagResult.Profile = null;
				writer.Write(HighMagResult);
				HighMagResult.Profile = pr;
			}
			else
			{
				writer.Write(HighMagResult);
			}
			writer.Write(CombinedEvaluation);
			writer.Write(HighMagScratchView);
			writer.Write((int)InspectionCode);
			writer.Write(InspectionTimeStamp);
			writer.Write(LinkedOPMReadings.Count);
			for (int i = 0; i < LinkedOPMReadings.Count; i++)
				writer.Write(LinkedOPMReadings[i]);
			writer.Write(Comments);
			writer.Write(FiberName);

			// This must always be at the end ...
			writer.Write(AuxInfoPersistent != null);
			// AuxInfoPersistent creates a bag on first read, so this flag is true and an empty bag
			// writes a count of 0. The call also leaves this object holding a bag it may not have
			// had before.
			if (AuxInfoPersistent != null)
			{
				writer.Write(AuxInfoPersistent.PropertyCount);
				foreach (string auxKey in AuxInfoPersistent.PropertyNames)
				{
					writer.Write(auxKey);
					writer.WriteObject(AuxInfoPersistent.Get(auxKey));
				}
			}
		}
		#endregion

		#region Serialization type
		/// <summary>
		/// Several names alias the first three values. A member without a value continues from the
		/// one before, so Legacy is 3 after HighMagAndScratch's 2, DigiCore is 4 and
		/// DigiCoreScratchView is 5. RawMetadataItem stores the number through an int cast, so
		/// changing these values alters how saved legacy files read.
		/// </summary>
		public enum SerializationType
		{
			LowMag,
			HighMag,
			HighMagScratch,
			LowMagImage = LowMag,
			LowMagImageOnly = LowMag,
			HighMagImage = HighMag,
			HighMagOnly = HighMag,
			HighMagScratchViewImage = HighMagScratch,
			HighMagAndScratch = HighMagScratch,
			Legacy,
			DigiCore,
			DigiCoreScratchView
		}
		#endregion

	}

	#region Summary subclass

	/// <summary>
	/// Snapshot built by CombinedInspectionResult.Summary; its setters are internal, so outside
	/// code can read it but not change it.
	/// </summary>
	public class InspectionResultSummary
	{
		public class Zone
		{
			public string Name { get; internal set; }
			public TestResult PassFail { get; internal set; }
		}

		public InspectionResultSummary()
		{
			InternalZones = new List<Zone>();
			// Zones is a read-only view over the same list, so zones added through InternalZones
			// appear in it at once.
			Zones = new System.Collections.ObjectModel.ReadOnlyCollection<Zone>(InternalZones);
		}

		public TestResult OveralPassFail { get; internal set; }

		internal IList<Zone> InternalZones { get; private set; }
		public System.Collections.ObjectModel.ReadOnlyCollection<Zone> Zones { get; private set; }
	}

	#endregion
}
