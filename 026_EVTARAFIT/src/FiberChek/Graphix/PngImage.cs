using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A PngImage is an object representation of a ".png" image.
    /// 
    /// This class supports adding custom serialized objects to a PNG file.  For example to serialize a
    /// "AcmeWidget" to a PNG file:
    /// <code>
    /// AcmeWidget foo = new AcmeWidget();
    /// PngImage pngImage = new PngImage();
    /// pngImage.EmbeddedObjects["AcmeWidget"] = foo;
    /// pngImage.Save("somefile.png");
    /// </code>
    /// </summary>
    public class PngImage : PngImageBase
    {
        #region Field declarations

        private IDictionary<string, object> _objectData;  // these are the embedded objects
        private SerializationBinder _serializationBinder = Inspection.CombinedInspectionResult._DeserializationBinder;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor loads a PNG file for further use as object that referances the loaded image.
        /// </summary>
        /// <param name="filePath">a URI that references the .png file</param>
        public PngImage(string filePath)
        {
            Load(filePath);
        }

        /// <summary>
        /// This null constructor is expected to be useful for us when we want to create an image
        /// from scratch. 
        /// </summary>
        public PngImage()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get a dictionary of the object embedded in the PNG image.  Use this method to get a list
        /// of the embedded serialized objects.  Unless Load was given a binder, only the types that saved
        /// inspection results and images hold are read.
        /// </summary>
        /// <returns>a collection of the embedded objects.</returns>
        public IDictionary<string, object> EmbeddedObjects
        {
            get
            {
                if (_objectData == null)
                {
                    string result = GetTextTag("ObjectData");
                    if (result != null)
                    {
                        using (MemoryStream inStream = MiscUtils.Base64ToStream(result))
                        {
                            BinaryFormatter bf1 = new BinaryFormatter();

                            if (_serializationBinder != null)
                            {
                                bf1.Binder = _serializationBinder;
                            }

                            _objectData = (IDictionary<string, object>) bf1.Deserialize(inStream);
                        }
                    }
                    else
                    {
                        _objectData = new Dictionary<string, object>();
                    }
                }

                return _objectData;
            }
        }

        /// <summary>
        /// Legacy PNG image objects store embedded objects of opaque structure as Base64+binary encoded in
        /// a Base64 string.  This method returns that deserialized object.  The legacy application was utilizing
        /// GUIDs for keys in the PNG file, so this method deserializes the data stored under such a key.
        /// Please use this legacy method if you need to access PNG files created by the legacy application,
        /// otherwise use EmbeddedObjects.
        /// </summary>
        /// <param name="key">typically a GUID key</param>
        /// <returns>the stream of bytes from the embedded object.</returns>
        public object GetLegacyEmbeddedObject(string key)
        {
            string result = GetTextTag(key);
            if (!MiscUtils.IsNullOrEmpty(result))
            {
                using (MemoryStream inStream = MiscUtils.Base64ToStream(result))
                {
                    BinaryFormatter bf1 = new BinaryFormatter();

                    if (_serializationBinder != null)
                    {
                        bf1.Binder = _serializationBinder;
                    }

                    return bf1.Deserialize(inStream);
                }
            }

            return null;
        }

        /// <summary>
        /// Load a PNG image and de-serialize any embedded objects with a custom SerializationBinder
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="binder"></param>
        public void Load(string filePath, SerializationBinder binder)
        {
            _serializationBinder = binder;
            base.Load(filePath);

        }

        // from PNGImageBase
        public override void Save(string filePath)
        {
            if (_objectData != null)
            {
                using (var memoryStream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();

                    // serialize the object(s) to the memorystream
                    formatter.Serialize(memoryStream, _objectData);

                    // convert the memory stream to Base64
                    string result = MiscUtils.StreamToBase64(memoryStream);

                    // set the text of the summary
                    base.SetTextTag("ObjectData", result);
                }
            }

            base.Save(filePath);
        }

        #endregion
    }
}
