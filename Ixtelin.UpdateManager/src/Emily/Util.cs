using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Ixtelin.Emily.Common
{
    public static class Util
    {
        /// <summary>
        /// Full path of this program's .exe (under Mono too, where the process is mono itself).
        /// </summary>
        public static string GetProcessExeName()
        {
            return Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
        }

        public static string GetDataContractAsXmlString(object obj)
        {
            using (var writer = new StringWriter())
            {
                using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                    new DataContractSerializer(obj.GetType()).WriteObject(xml, obj);
                return writer.ToString();
            }
        }
    }
}
