using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Photon.Deterministic;

namespace Quantum {
  /// <summary>
  /// Asset, replay and checksum serializer on Newtonsoft.Json. Public instance fields are stored (no
  /// properties). FP is written as the shortest decimal that reads back to the same raw value, ids
  /// and single-field structs (AssetGuid, AssetRef*, MapEntityId, ...) as their one value, HashString
  /// and QString* as their text, enums by name, user assets as nested objects. A field whose runtime
  /// type differs from its declared type carries a "$type" name. Numbers are read as decimals, never
  /// as floats.
  /// </summary>
  public class JsonAssetSerializer : JsonAssetSerializerBase {

    readonly JsonSerializerSettings _settings = new JsonSerializerSettings {
      ContractResolver = new FieldResolver(),
      TypeNameHandling = TypeNameHandling.Auto,
      SerializationBinder = new ShortNameBinder(),
      FloatParseHandling = FloatParseHandling.Decimal,
      DateParseHandling = DateParseHandling.None,
      Formatting = Formatting.Indented,
      Converters = { new FPConverter(), new HashStringConverter(), new QBooleanConverter(), new QStringConverter(), new UserAssetConverter(), new StringEnumConverter(), new SingleFieldStructConverter() },
    };

    protected override Object FromJson(String json, Type type) {
      return JsonConvert.DeserializeObject(json, type, _settings);
    }

    protected override String ToJson(Object obj) {
      return JsonConvert.SerializeObject(obj, _settings);
    }

    /// <summary>
    /// Public instance fields, base class first; [NonSerialized] and readonly fields are skipped, and
    /// so are entity prototype containers, which the base class stores through flat surrogates.
    /// </summary>
    internal static List<FieldInfo> GetFields(Type type) {
      var chain = new List<Type>();
      for (var t = type; t != null && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) {
        chain.Insert(0, t);
      }
      var fields = new List<FieldInfo>();
      foreach (var t in chain) {
        foreach (var field in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
          if (field.IsNotSerialized || field.IsInitOnly || field.FieldType == typeof(EntityPrototypeContainer) || field.FieldType == typeof(EntityPrototypeContainer[])) {
            continue;
          }
          fields.Add(field);
        }
      }
      return fields;
    }

    class FieldResolver : DefaultContractResolver {
      protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
        return GetFields(objectType).ConvertAll(f => (MemberInfo)f);
      }

      protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
        var property = base.CreateProperty(member, memberSerialization);
        property.Readable = true;
        property.Writable = true;
        return property;
      }
    }

    /// <summary>
    /// Types of the simulation are named by their full name alone, others assembly-qualified.
    /// </summary>
    class ShortNameBinder : ISerializationBinder {
      static readonly Assembly Simulation = typeof(JsonAssetSerializerBase).Assembly;

      public void BindToName(Type serializedType, out String assemblyName, out String typeName) {
        assemblyName = serializedType.Assembly == Simulation ? null : serializedType.Assembly.GetName().Name;
        typeName = serializedType.FullName;
      }

      public Type BindToType(String assemblyName, String typeName) {
        var type = assemblyName == null ? Simulation.GetType(typeName) : Type.GetType(typeName + ", " + assemblyName);
        if (type == null) {
          throw new JsonSerializationException("Unknown type " + typeName);
        }
        return type;
      }
    }

    /// <summary>
    /// FP as a plain number: the fewest decimals (at most 5, which always suffice for 16 fraction
    /// bits) that round back to the same raw value. Reads integers and decimals with integer math.
    /// </summary>
    class FPConverter : JsonConverter {
      static readonly Int128[] Pow10 = { 1, 10, 100, 1000, 10000, 100000 };

      public override Boolean CanConvert(Type objectType) => objectType == typeof(FP);

      public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
        writer.WriteRawValue(ToText(((FP)value).RawValue));
      }

      public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) {
        switch (reader.Value) {
          case Int64 l: return FP.FromRaw(l << FP.FRACTIONAL_BITS);
          case Decimal d: return FP.FromRaw(ToRaw(d));
          case String s: return FP.FromRaw(ToRaw(Decimal.Parse(s, System.Globalization.CultureInfo.InvariantCulture)));
          default: throw new JsonSerializationException($"Cannot read FP from {reader.TokenType} at {reader.Path}");
        }
      }

      static Int64 ToRaw(Decimal value) {
        return (Int64)Math.Round(value * FP.RAW_ONE, MidpointRounding.AwayFromZero);
      }

      /// <summary>
      /// Rounds magnitude * 10^digits / 2^16 (or back) half away from zero.
      /// </summary>
      static Int128 Round(Int128 numerator, Int128 denominator) {
        return (2 * numerator + denominator) / (2 * denominator);
      }

      internal static String ToText(Int64 raw) {
        Int128 magnitude = raw;
        var sign = magnitude < 0 ? "-" : "";
        if (magnitude < 0) {
          magnitude = -magnitude;
        }
        for (Int32 digits = 0; ; ++digits) {
          var scaled = Round(magnitude * Pow10[digits], FP.RAW_ONE);
          if (Round(scaled * FP.RAW_ONE, Pow10[digits]) == magnitude || digits == Pow10.Length - 1) {
            var text = scaled.ToString();
            if (digits == 0) {
              return sign + text;
            }
            text = text.PadLeft(digits + 1, '0');
            return sign + text.Substring(0, text.Length - digits) + "." + text.Substring(text.Length - digits);
          }
        }
      }
    }

    class HashStringConverter : JsonConverter {
      public override Boolean CanConvert(Type objectType) => objectType == typeof(HashString);

      public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
        writer.WriteValue(((HashString)value).Value);
      }

      public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) {
        // null is what an unset HashString (Value null, Hash 0) is written as; it reads back unset.
        return reader.Value == null ? default(HashString) : new HashString((String)reader.Value);
      }
    }

    class QBooleanConverter : JsonConverter {
      public override Boolean CanConvert(Type objectType) => objectType == typeof(QBoolean);

      public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
        writer.WriteValue(((QBoolean)value).Value != 0);
      }

      public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) {
        return new QBoolean { Value = reader.Value is Boolean b ? (b ? 1 : 0) : Convert.ToInt32(reader.Value) };
      }
    }

    class QStringConverter : JsonConverter {
      public override Boolean CanConvert(Type objectType) => objectType.IsValueType && (typeof(IQString).IsAssignableFrom(objectType) || typeof(IQStringUtf8).IsAssignableFrom(objectType));

      public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
        writer.WriteValue(value.ToString());
      }

      public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) {
        return reader.Value == null ? Activator.CreateInstance(objectType) : Activator.CreateInstance(objectType, (String)reader.Value);
      }
    }

    /// <summary>
    /// A struct of the game with exactly one stored field (AssetGuid, AssetRef*, MapEntityId,
    /// CollisionLayer, ...) is written as that field's value.
    /// </summary>
    class SingleFieldStructConverter : JsonConverter {
      readonly Dictionary<Type, FieldInfo> _cache = new Dictionary<Type, FieldInfo>();

      FieldInfo GetField(Type type) {
        lock (_cache) {
          if (_cache.TryGetValue(type, out var field) == false) {
            field = null;
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Assembly != typeof(Object).Assembly && !type.IsGenericType) {
              var fields = GetFields(type);
              field = fields.Count == 1 ? fields[0] : null;
            }
            _cache.Add(type, field);
          }
          return field;
        }
      }

      public override Boolean CanConvert(Type objectType) => GetField(objectType) != null;

      public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
        var field = GetField(value.GetType());
        serializer.Serialize(writer, field.GetValue(value), field.FieldType);
      }

      public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) {
        var field = GetField(objectType);
        var result = Activator.CreateInstance(objectType);
        field.SetValue(result, serializer.Deserialize(reader, field.FieldType));
        return result;
      }
    }

    /// <summary>
    /// A user asset's JSON is nested as an object (not as an escaped string); a string still reads.
    /// </summary>
    class UserAssetConverter : JsonConverter {
      public override Boolean CanConvert(Type objectType) => objectType == typeof(UserAssetSurrogate);

      public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
        var surrogate = (UserAssetSurrogate)value;
        writer.WriteStartObject();
        writer.WritePropertyName(nameof(UserAssetSurrogate.Type));
        writer.WriteValue(surrogate.Type);
        writer.WritePropertyName(nameof(UserAssetSurrogate.Json));
        using (var reader = new JsonTextReader(new StringReader(surrogate.Json)) { FloatParseHandling = FloatParseHandling.Decimal, DateParseHandling = DateParseHandling.None }) {
          writer.WriteToken(reader);
        }
        writer.WriteEndObject();
      }

      public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) {
        var obj = JObject.Load(reader);
        var json = obj[nameof(UserAssetSurrogate.Json)];
        return new UserAssetSurrogate {
          Type = (String)obj[nameof(UserAssetSurrogate.Type)],
          Json = json.Type == JTokenType.String ? (String)json : json.ToString(Formatting.None),
        };
      }
    }
  }
}
