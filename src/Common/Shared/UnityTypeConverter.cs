// Newtonsoft converter for Unity's structs (Vector3, Quaternion, Color...): written and read as their public fields, the form JsonUtility reads back.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class UnityTypeConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
        // Nullable<T> is unwrapped first, so Vector3 and Vector3? both match, while UnityEngine
        // classes such as GameObject, and its enums, don't.
        return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace == "UnityEngine";
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        // Only public instance fields are written: a Vector3 becomes {"x":1.0,"y":2.0,"z":3.0},
        // without properties such as magnitude.
        foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            writer.WritePropertyName(field.Name);
            serializer.Serialize(writer, field.GetValue(value));
        }
        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
        if (reader.TokenType == JsonToken.Null)
        {
            // A JSON null gives a zeroed struct for a plain type and null for a Nullable one.
            return type == objectType ? Activator.CreateInstance(type) : null;
        }
        JObject json = JObject.Load(reader);
        // The struct is boxed here, so SetValue changes the copy that is returned, and fields
        // missing from the JSON stay zero.
        object result = Activator.CreateInstance(type);
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (json.TryGetValue(field.Name, out JToken token))
            {
                field.SetValue(result, token.ToObject(field.FieldType, serializer));
            }
        }
        return result;
    }
}
