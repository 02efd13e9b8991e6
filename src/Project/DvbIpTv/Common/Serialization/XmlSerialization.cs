/*
 * Wraps XmlSerializer for a type T, building a new serializer on each call: one method writes to a
 * stream, one reads from a stream, and the byte-array overload reads through a MemoryStream that
 * it disposes.
 */
namespace Project.DvbIpTv.Common.Serialization
{
	using System.IO;
	using System.Xml.Serialization;
	
	public static class XmlSerialization
	{
		public static void Serialize<T>(Stream output, T value)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			serializer.Serialize(output, value);
		}
		
		public static T Deserialize<T>(Stream input)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			return (T)serializer.Deserialize(input);
		}
		
		public static T Deserialize<T>(byte[] data)
		{
			using (MemoryStream input = new MemoryStream(data))
			{
				return XmlSerialization.Deserialize<T>(input);
			}
		}
	}
}
