// Replacement for FullSerializer, written from the game's calls: fsSerializer, fsJsonParser, fsJsonPrinter, fsData and fsResult hand the work on to Newtonsoft.Json (public fields and settable properties, so Unity vectors give x/y/z only).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer {
	public class fsData {
		internal JToken token;
		internal fsData(JToken token) { this.token = token; }
	}

	public struct fsResult {
		string error;
		internal fsResult(string error) { this.error = error; }

		/// <summary>
		/// This stub records no warnings, so only an error throws. FullSerializer's method also
		/// throws when warnings are present.
		/// </summary>
		public void AssertSuccessWithoutWarnings() {
			if (error != null)
				throw new Exception(error);
		}
	}

	public class fsSerializer {
		static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new StoredMembers() });

		public fsResult TrySerialize(Type storageType, object instance, out fsData data) {
			data = null;
			try {
				data = new fsData(JToken.FromObject(instance, json));
			} catch (Exception e) {
				return new fsResult(e.Message);
			}
			return new fsResult();
		}

		public fsResult TryDeserialize(fsData data, Type storageType, ref object result) {
			try {
				result = data.token.ToObject(storageType, json);
			} catch (Exception e) {
				return new fsResult(e.Message);
			}
			return new fsResult();
		}

		class StoredMembers : DefaultContractResolver {
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
				return base.CreateProperties(type, memberSerialization).Where(p => p.Writable).ToList();
			}
		}
	}

	public static class fsJsonParser {
		public static fsData Parse(string input) {
			return new fsData(JToken.Parse(input));
		}
	}

	public static class fsJsonPrinter {
		public static string CompressedJson(fsData data) {
			return data.token.ToString(Formatting.None);
		}
	}
}
