/*
 * Turns a flat JSON object of string values into a dictionary by reading the text's UTF-8 bytes
 * with the framework's DataContractJsonSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Utils
{
	public static class Json
	{
		/// <summary>
		/// A flat JSON object of strings, such as {"a":"1","b":"2"}.
		/// </summary>
		public static Dictionary<string, string> ReadJSONDict(string json)
		{
			// The simple dictionary format reads the object's own keys as the dictionary keys, not
			// an array of Key/Value pairs.
			var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
			var serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>), settings);
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
				return (Dictionary<string, string>)serializer.ReadObject(stream);
		}
	}
}
