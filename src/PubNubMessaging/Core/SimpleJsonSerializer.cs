/*
 * Adapts the JsonFx reader and writer to the IJsonPluggableLibrary interface. It also declares a
 * holder for one channel's message, connect, disconnect and error callbacks. Serialized output is
 * passed through PubnubCryptoBase.ConvertHexToUnicodeChars before it is returned.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using System.Linq;

namespace PubNubMessaging.Core
{
    internal class PubnubChannelCallback<T>
    {
        #region Callbacks
        public Action<T> Callback;
        public Action<PubnubClientError> ErrorCallback;

        public Action<T> ConnectCallback;
        public Action<T> DisconnectCallback;
        #endregion

        public PubnubChannelCallback()
        {
            this.Callback = null;
            this.ConnectCallback = null;
            this.DisconnectCallback = null;
            this.ErrorCallback = null;
        }
    }

    public class JsonFxUnitySerializer : IJsonPluggableLibrary
    {
        public JsonFxUnitySerializer ()
        {
        }

        /// <summary>
        /// These are fixed answers: never array-compatible and always dictionary-compatible,
        /// whatever the input.
        /// </summary>
        public bool IsArrayCompatible(string jsonString)
        {
            return false;
        }

        public bool IsDictionaryCompatible(string jsonString)
        {
            return true;
        }

        public string SerializeToJsonString (object objectToSerialize)
        {
            string JsonFx_JsonFormattedStringResult = JsonWriter.Serialize(objectToSerialize);
			
			JsonFx_JsonFormattedStringResult = PubnubCryptoBase.ConvertHexToUnicodeChars(JsonFx_JsonFormattedStringResult);
            
            return JsonFx_JsonFormattedStringResult;
        }

        public List<object> DeserializeToListOfObject(string jsonString)
        {
            object[] objectArray = JsonReader.Deserialize<object[]>(jsonString);
            // The deserialized array is copied into a new List<object>.
            return objectArray.Cast<object>().ToList<object>();
        }

        public object DeserializeToObject(string jsonString)
        {
            return JsonReader.Deserialize<object>(jsonString);
        }

		public Dictionary<string, object> DeserializeToDictionaryOfObject(string jsonString)
		{
			object o = DeserializeToObject (jsonString);
			Dictionary<string, object> dict = new Dictionary<string, object>();
			// A null root yields an empty dictionary. Any non-null value that is not a
			// Dictionary<string, object> makes this cast throw InvalidCastException.
			Dictionary<string, object> dictResult = (Dictionary<string, object>)o;
			if(dictResult != null)
			{
	            // The entries are copied into a new dictionary, so the caller gets its own
	            // instance.
	            foreach(KeyValuePair<string, object> kvp in dictResult)
	            {
	                dict.Add(kvp.Key, kvp.Value);
	            }
			}
			return dict;
		}

    }
}
