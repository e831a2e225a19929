using System;
using System.IO;
using System.Xml.Serialization;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// Marks a class written and read with <see cref="SerializeHelper"/>.
    /// </summary>
    public interface ICustomSerializable
    {
    }

    /// <summary>
    /// XmlSerializer reading and writing; failures come back as an error text, not exceptions.
    /// </summary>
    public static class SerializeHelper
    {
        /// <summary>
        /// Writes the object as XML at the stream's position. False, with the reason in
        /// <paramref name="error"/>, when it fails.
        /// </summary>
        public static bool SerializeToXml(this object obj, Stream stream, out string error)
        {
            try
            {
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.GetBaseException().Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the object as XML into the file, replacing it. False, with the reason in
        /// <paramref name="error"/>, when it fails.
        /// </summary>
        public static bool SerializeToXml(this object obj, string path, out string error)
        {
            try
            {
                using (var stream = File.Create(path))
                    return SerializeToXml(obj, stream, out error);
            }
            catch (Exception ex)
            {
                error = ex.GetBaseException().Message;
                return false;
            }
        }

        /// <summary>
        /// Reads a <typeparamref name="T"/> from the XML at the stream's position; default, with
        /// the reason in <paramref name="error"/>, when it fails.
        /// </summary>
        public static T DeserializeXml<T>(Stream stream, out string error)
        {
            try
            {
                var result = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                error = null;
                return result;
            }
            catch (Exception ex)
            {
                error = ex.GetBaseException().Message;
                return default;
            }
        }

        /// <summary>
        /// Reads a <typeparamref name="T"/> from the XML file; default, with the reason in
        /// <paramref name="error"/>, when it fails (a missing file too).
        /// </summary>
        public static T DeserializeXml<T>(string path, out string error)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                    return DeserializeXml<T>(stream, out error);
            }
            catch (Exception ex)
            {
                error = ex.GetBaseException().Message;
                return default;
            }
        }
    }
}
