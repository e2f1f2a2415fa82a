/*
 * Holds one property map as its current data and converts it to and from objects, JSON text or
 * compressed JSON. Serialize replaces the data with a fresh map filled from the root object.
 * SetData and SetRawJSON replace it from outside. Deserialize and the JSON getters read whatever
 * data is current, which is an empty map before any of these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Serializes mappable objects to a property map and its JSON text, and back. The compressed
    /// form is the UTF-8 JSON text, gzipped, in base64.
    /// </summary>
    public class MCOSSTSerializer
    {
        private IPropertyMap _data = new PropertyMap();

        public void SetData(IPropertyMap data)
        {
            _data = data;
        }

        public void Serialize(object root, IEnumerable<ITypeMapper> mappers)
        {
            _data = new PropertyMap();
            new ObjectMap(_data, mappers).SetRootObject(root);
        }

        public T Deserialize<T>()
        {
            return Deserialize<T>(null);
        }

        public T Deserialize<T>(IEnumerable<ITypeMapper> mappers)
        {
            return new ObjectMap(_data, mappers).GetRootObject<T>();
        }

        public string GetRawJSON()
        {
            return SSTUtils.ToJSONString(_data);
        }

        public string GetRawJSON(bool indent)
        {
            return SSTUtils.ToJSONString(_data, indent);
        }

        public void SetRawJSON(string json)
        {
            // Parsing into a new map first leaves the current data unchanged when the text fails
            // to parse or is not a JSON object.
            var data = new PropertyMap();
            SSTUtils.ReadJSONString(json, data);
            _data = data;
        }

        public string GetCompressedBase64JSON()
        {
            byte[] json = Encoding.UTF8.GetBytes(GetRawJSON());
            using (var ms = new MemoryStream())
            {
                // The GZip stream is disposed before ToArray so that its final block is flushed.
                // Passing leaveOpen keeps the MemoryStream readable afterwards.
                using (var zip = new GZipStream(ms, CompressionMode.Compress, true))
                    zip.Write(json, 0, json.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
