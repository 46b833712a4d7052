/*
 * Saves one object of type T to an XML file with XmlSerializer and loads it back. This needs a
 * public T with a parameterless constructor.
 */
using System.IO;
using System.Xml.Serialization;

namespace Ixtelin.WPF.Library.Helper
{
    public static class XmlHelper
    {
        /// <summary>
        /// Writes obj as XML to path, creating the file's folder when missing
        /// </summary>
        public static void Serialize<T>(string path, T obj)
        {
            // A bare file name yields an empty folder, and CreateDirectory throws on an empty
            // path, hence the check.
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // FileMode.Create truncates an existing file, so an older, longer file leaves no
            // trailing bytes.
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }

        public static T DeserializeFromFile<T>(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
