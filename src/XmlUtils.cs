using System;
using System.IO;
using System.Xml.Serialization;

namespace Beldavia.DexterraAdapter
{
	/// <summary>
	/// Serializes the connection and command settings that the client and server halves hand each other.
	/// </summary>
	public class XmlUtils
	{
		public static string Serialize(Type type, object value)
		{
			StringWriter writer = new StringWriter();
			new XmlSerializer(type).Serialize(writer, value);
			return writer.ToString();
		}

		public static object Deserialize(Type type, string xml)
		{
			return new XmlSerializer(type).Deserialize(new StringReader(xml));
		}
	}
}
