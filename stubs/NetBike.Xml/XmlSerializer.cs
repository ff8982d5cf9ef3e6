// Stand-in for NetBike.Xml's XmlSerializer and XmlSerializerSettings: hands on to System.Xml.Serialization.
using System.IO;
using System.Xml;

namespace NetBike.Xml
{
    public class XmlSerializerSettings
    {
        public bool Indent { get; set; }
        public bool OmitXmlDeclaration { get; set; }
    }

    public class XmlSerializer
    {
        private readonly XmlSerializerSettings settings;

        public XmlSerializer()
            : this(new XmlSerializerSettings())
        {
        }

        public XmlSerializer(XmlSerializerSettings settings)
        {
            this.settings = settings;
        }

        public void Serialize<T>(Stream stream, T value)
        {
            var writerSettings = new XmlWriterSettings { Indent = settings.Indent, OmitXmlDeclaration = settings.OmitXmlDeclaration };
            using (XmlWriter writer = XmlWriter.Create(stream, writerSettings))
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(writer, value);
        }

        public T Deserialize<T>(Stream stream)
        {
            return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
