// Stand-in for the SMDR analyzer's library SmdrCommon: reads and writes objects as XML files.
using System;
using System.IO;
using System.Xml.Serialization;

namespace SmdrCommon.Helpers
{
    public static class XmlProcessor
    {
        /// <summary>
        /// Null when the file is missing or does not deserialize to T.
        /// </summary>
        public static T GetObject<T>(string _path) where T : class
        {
            if (!File.Exists(_path))
            {
                return null;
            }

            try
            {
                using (var stream = File.OpenRead(_path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// False when the object cannot be written to the path.
        /// </summary>
        public static bool CreateXml(object _object, string _path)
        {
            try
            {
                using (var stream = File.Create(_path))
                {
                    new XmlSerializer(_object.GetType()).Serialize(stream, _object);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
