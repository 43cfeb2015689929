using System;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace EngineCore.Common.Serialization
{
    /// <summary>
    /// XML wrapper for objects of an abstract base type: the element carries a type attribute
    /// naming the concrete class ("Namespace.Class, Assembly"), and its one child is the object
    /// serialized as that class, e.g.
    /// &lt;Material type="EngineCore.Rendering.Materials.BasicMaterial, EngineCore"&gt;&lt;BasicMaterial&gt;...&lt;/BasicMaterial&gt;&lt;/Material&gt;.
    /// </summary>
    public class AbstractXmlSerializer<T> : IXmlSerializable where T : class
    {
        private T m_data;

        public AbstractXmlSerializer()
        {
        }

        public AbstractXmlSerializer(T data)
        {
            m_data = data;
        }

        /// <summary>
        /// The wrapped object.
        /// </summary>
        public T Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public static implicit operator T(AbstractXmlSerializer<T> serializer)
        {
            return serializer == null ? null : serializer.m_data;
        }

        public static implicit operator AbstractXmlSerializer<T>(T data)
        {
            return data == null ? null : new AbstractXmlSerializer<T>(data);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string typeName = reader.GetAttribute("type");
            Type type = FindType(typeName);
            if (type == null || !typeof(T).IsAssignableFrom(type))
                throw new InvalidOperationException("AbstractXmlSerializer: '" + typeName + "' is not a known " + typeof(T).Name + " class");

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement();
            reader.MoveToContent();
            m_data = (T)new XmlSerializer(type).Deserialize(reader);
            reader.MoveToContent();
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            Type type = m_data.GetType();
            writer.WriteAttributeString("type", type.FullName + ", " + type.Assembly.GetName().Name);
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            new XmlSerializer(type).Serialize(writer, m_data, namespaces);
        }

        /// <summary>
        /// Resolves a type name, with or without its assembly part, against the loaded assemblies.
        /// </summary>
        private static Type FindType(string typeName)
        {
            if (String.IsNullOrEmpty(typeName))
                return null;
            string fullName = typeName.Split(',')[0].Trim();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
