using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Reads and writes the XML documents (config documents, saves). The root element names the type:
/// its XmlRoot or XmlType name, else its class name. Subclasses marked [XmlDynamicType] may stand
/// in for their base anywhere below the root (xsi:type).
/// </summary>
public static class XmlTools
{
	private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

	private static Dictionary<string, Type> rootTypes;

	private static Type[] dynamicTypes;

	/// <summary>
	/// Reads the document at path as type (null: the type its root element names). A missing file
	/// gives null unless mustExist is set.
	/// </summary>
	public static object LoadXml(string path, Type type, bool mustExist)
	{
		if (!mustExist && !File.Exists(path))
		{
			return null;
		}
		using (XmlReader reader = XmlReader.Create(path))
		{
			return XmlTools.Read(reader, type);
		}
	}

	/// <summary>
	/// Reads a document held in a string, as LoadXml does.
	/// </summary>
	public static object ReadXml(string text, Type type)
	{
		using (XmlReader reader = XmlReader.Create(new StringReader(text)))
		{
			return XmlTools.Read(reader, type);
		}
	}

	public static void SaveXml(string path, object value)
	{
		using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
		{
			XmlTools.Serializer(value.GetType()).Serialize(writer, value);
		}
	}

	private static object Read(XmlReader reader, Type type)
	{
		reader.MoveToContent();
		if (type == null && !XmlTools.RootTypes().TryGetValue(reader.LocalName, out type))
		{
			throw new InvalidDataException("XmlTools: no type for the root element <" + reader.LocalName + ">");
		}
		return XmlTools.Serializer(type).Deserialize(reader);
	}

	private static XmlSerializer Serializer(Type type)
	{
		lock (XmlTools.serializers)
		{
			XmlSerializer serializer;
			if (!XmlTools.serializers.TryGetValue(type, out serializer))
			{
				if (XmlTools.dynamicTypes == null)
				{
					XmlTools.dynamicTypes = XmlTools.DocumentTypes().Where(t => t.IsDefined(typeof(XmlDynamicTypeAttribute), false)).ToArray();
				}
				serializer = new XmlSerializer(type, XmlTools.dynamicTypes.Where(t => t != type).ToArray());
				XmlTools.serializers[type] = serializer;
			}
			return serializer;
		}
	}

	private static Dictionary<string, Type> RootTypes()
	{
		lock (XmlTools.serializers)
		{
			if (XmlTools.rootTypes == null)
			{
				Dictionary<string, Type> types = new Dictionary<string, Type>();
				foreach (Type type in XmlTools.DocumentTypes())
				{
					XmlRootAttribute root = type.GetCustomAttribute<XmlRootAttribute>(false);
					XmlTypeAttribute xmlType = type.GetCustomAttribute<XmlTypeAttribute>(false);
					string name = (root != null && !string.IsNullOrEmpty(root.ElementName)) ? root.ElementName
						: (xmlType != null && !string.IsNullOrEmpty(xmlType.TypeName)) ? xmlType.TypeName : type.Name;
					if (!types.ContainsKey(name))
					{
						types.Add(name, type);
					}
				}
				XmlTools.rootTypes = types;
			}
			return XmlTools.rootTypes;
		}
	}

	/// <summary>
	/// The game's data classes: those with an XmlType or XmlRoot, or named Xml*.
	/// </summary>
	private static IEnumerable<Type> DocumentTypes()
	{
		return typeof(XmlTools).Assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition
			&& (t.Name.StartsWith("Xml") || t.IsDefined(typeof(XmlTypeAttribute), false) || t.IsDefined(typeof(XmlRootAttribute), false)));
	}
}
