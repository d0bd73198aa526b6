/*
 * Saves objects to XML and loads them back with XmlSerializer, using a file, a StringBuilder or
 * any TextWriter/TextReader. The file and StringBuilder overloads open a writer or reader and
 * forward to the TextWriter/TextReader overloads. GetFolderWithPath resolves bare file names.
 */
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

namespace ML
{
   [Obfuscation(Exclude = true, ApplyToMembers = true)]
   public static class SerializationHelper
    {
        public static void Serialize(object obj, string fileName)
        {
            using (StreamWriter wtr = new StreamWriter(GetFolderWithPath(fileName), false))
            {
                Serialize(obj, wtr);
            }
        }

        public static void Serialize(object obj, ref StringBuilder sb)
        {
            using (StringWriter wtr = new StringWriter(sb))
            {
                Serialize(obj, wtr);
            }
        }

        public static void Serialize(object obj, TextWriter wtr)
        {
            // The serializer is built from the runtime type of obj, so a derived object writes its
            // own members. A null obj throws here.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            serializer.Serialize(wtr, obj);
        }

        public static T DeSerialize<T>(StringBuilder sb) where T : new()
        {
            using (StringReader rdr = new StringReader(sb.ToString()))
            {
                return DeSerialize<T>(rdr);
            }
        }

        /// <summary>
        /// A missing file gives a fresh new T() instead of an exception, which is why T needs a
        /// parameterless constructor.
        /// </summary>
        public static T DeSerialize<T>(string fileName) where T : new()
        {
            fileName = GetFolderWithPath(fileName);
            if (File.Exists(fileName))
            {
                using (StreamReader rdr = new StreamReader(fileName))
                {
                    return DeSerialize<T>(rdr);
                }
            }
            else
                return new T();
        }

        public static T DeSerialize<T>(TextReader rdr) where T : new()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(rdr);
        }

        /// <summary>
        /// "settings.xml" has no directory part, so it resolves beside the entry executable.
        /// "sub\a.xml" or a full path differs from its file name and is returned unchanged.
        /// </summary>
        public static string GetFolderWithPath(string fileName)
        {
            string newFileName = Path.GetFileName(fileName);
            if (newFileName != fileName)
                return fileName;
            else
                return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), newFileName);
        }
    }
}
