using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a server message as the class its "type" names, so each Game.data element keeps its own
/// class; an unknown type stays a plain ServiceClientMessage.
/// </summary>
public class ServiceClientMessageConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(ServiceClientMessage);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        JObject json = JObject.Load(reader);
        Type messageType = typeof(ServiceClientMessage).Assembly.GetType((string)json["type"] ?? string.Empty);
        object message = Activator.CreateInstance(messageType != null && messageType.IsSubclassOf(objectType) ? messageType : objectType);
        serializer.Populate(json.CreateReader(), message);
        return message;
    }

    public override bool CanWrite
    {
        get { return false; }
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
