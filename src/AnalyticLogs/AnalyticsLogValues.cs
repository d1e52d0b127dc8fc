/*
 * Collects named string and integer values for one analytics log entry in two separate
 * dictionaries, each created on its first add, so either may still be null when read. Adding an
 * existing key overwrites its value and removing an absent key does nothing. The values can be
 * written to the analytics logger as JSON, or summarised by their page and page action strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace AnalyticLogs
{
	public class AnalyticsLogValues
	{
		private const string PAGE = "page";
		private const string PAGE_ACTION = "page_action";

		/// <summary>
		/// Stays null until AddString runs, and the StringValues property exposes this same
		/// dictionary, so callers must expect null.
		/// </summary>
		Dictionary<string, string> stringValues;
		public Dictionary<string, string> StringValues { get { return stringValues; } }
		Dictionary<string, int> intValues;
		public Dictionary<string, int> IntValues { get { return intValues; } }

		public AnalyticsLogValues()
		{
		}

		/// <summary>
		/// Calling AddString("page", "b") after AddString("page", "a") leaves one entry whose value
		/// is "b".
		/// </summary>
		public void AddString(string key, string value)
		{
			if (stringValues == null)
			{
				stringValues = new Dictionary<string, string>();
			}
			if (!stringValues.ContainsKey(key))
			{
				stringValues.Add(key, value);
			}
			else
			{
				stringValues[key] = value;
			}
		}

		/// <summary>
		/// Before any string has been added this returns without effect.
		/// </summary>
		public void RemoveString(string key)
		{
			if (stringValues == null)
			{
			    return;
			}
			if (stringValues.ContainsKey(key))
			{
				stringValues.Remove(key);
			}
		}

		public void AddInt(string key, int value)
		{
			if (intValues == null)
			{
				intValues = new Dictionary<string, int>();
			}
			if (!intValues.ContainsKey(key))
			{
				intValues.Add(key, value);
			}
			else
			{
				intValues[key] = value;
			}
		}

		public void RemoveInt(string key)
		{
			if (intValues == null)
			{
			    return;
			}
			if (intValues.ContainsKey(key))
			{
				intValues.Remove(key);
			}
		}

		/// <summary>
		/// A null dictionary prints as an empty string, so the message still has both labelled
		/// sections.
		/// </summary>
		public void PrintValues()
		{
		    var stringValuesToPrint = string.Empty;
		    var intValuesToPrint = string.Empty;
            if (stringValues != null)
            {
                stringValuesToPrint = JsonConvert.SerializeObject(stringValues);
            }
            if (intValues != null)
            {
                intValuesToPrint = JsonConvert.SerializeObject(intValues);
            }
            ULogger.Analytics().Invoke("Analytics log.\nstrings: " + stringValuesToPrint +"\nints: " +intValuesToPrint);
		}

	    /// <summary>
	    /// Builds text such as page:'lobby' action:'open' from the two reserved keys, and returns
	    /// an empty string when no string was ever added.
	    /// </summary>
	    public string TypeAsString()
	    {
	        string result = string.Empty;
	        if (StringValues != null)
	        {
	            result = string.Format("page:'{0}' action:'{1}'", StringValues[PAGE], StringValues[PAGE_ACTION]);
	        }
            return result;
	    }
	}
}
