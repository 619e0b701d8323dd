/*
 * JSON helpers built on DataContractJsonSerializer that share one process-wide KnownTypes set,
 * passed to every serializer they create. The file helpers swallow failures: reading returns a
 * caller-given default and writing returns false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Utils.IO
{
	public static class JsonSerializerHelper
	{
		public static ISet<Type> KnownTypes { get; private set; }

		static JsonSerializerHelper()
		{
			KnownTypes = new HashSet<Type>();
		}

		public static string SerializeToString<T>(T obj)
		{
			using (var ms = new MemoryStream())
			{
				new DataContractJsonSerializer(typeof(T), KnownTypes).WriteObject(ms, obj);
				// Rewind so the reader starts at the written JSON rather than at the stream end.
				ms.Seek(0, SeekOrigin.Begin);
				using (var sr = new StreamReader(ms))
				{
					return sr.ReadToEnd();
				}
			}
		}

		public static void SerializeToStream<T>(T obj, [NotNull] Stream detination)
		{
			if (detination == null) throw new ArgumentNullException("detination");
			new DataContractJsonSerializer(typeof(T), KnownTypes).WriteObject(detination, obj);
			// Leaves the destination rewound to its start, which requires a seekable stream.
			detination.Seek(0, SeekOrigin.Begin);
		}

		public static T DeserializeFromString<T>(string s)
		{
			var ser = new DataContractJsonSerializer(typeof(T), KnownTypes);
			using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(s)))
			{
				return (T)ser.ReadObject(ms);
			}
		}

		public static T DeserializeFromFile<T>(string path, T defaultResult = default(T))
		{
			try
			{
				// A missing file, unreadable text or invalid JSON all yield defaultResult.
				if (File.Exists(path))
					return DeserializeFromString<T>(File.ReadAllText(path));
			}
			catch (Exception) { }
			return defaultResult;
		}

		public static bool SerializeToFile<T>(string path, T value)
		{
			try
			{
				// FileMode.Create replaces any existing file at path.
				using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					SerializeToStream(value, fs);
				}
				return true;
			}
			catch (Exception) { }
			return false;
		}
	}
}
