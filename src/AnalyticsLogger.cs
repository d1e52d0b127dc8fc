/*
 * Sends analytics events to the URL in the APIData configuration. AddLog asks AnalyticLogCreator
 * for the event's fields, prints them and posts them as form fields in an HTTP POST. The response
 * callback only logs the outcome, and nothing is retried or queued.
 */
using System;
using AnalyticLogs;
using BestHTTP;
using UnityEngine;
using System.Collections.Generic;


public class AnalyticsLogger : MonoBehaviour
{
	#region vars
	private APIData apiData;

    /// <summary>
    /// Cached after the first successful read, so later configuration changes are not picked up.
    /// Until configuration.analytics exists the getter returns null, and each log is dropped.
    /// </summary>
    private string _analyticsURL = null;
    private string AnalyticsURL {
        get
        {
            if (_analyticsURL == null)
            {
                if (apiData == null || apiData.configuration == null || apiData.configuration.analytics == null)
                {      
                    ULogger.Warning()("Null ApiData objects! Can not fetch analyticsURL yet.");
                    return null;
                }
                _analyticsURL = apiData.configuration.analytics.url;
            }
            return _analyticsURL;
        }
    }

	private Dictionary<string, string> HEADERS = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
	#endregion

	#region SINGLETON
	private static AnalyticsLogger instance = null;
	/// <summary>
	/// Only the first instance survives and persists across scene loads; duplicates destroy their
	/// own GameObject.
	/// </summary>
	void Awake()
	{
		if (instance != null) {
			Destroy (this.gameObject);
			return;
		} 
		instance = this;
		apiData = APIData.GetInstance ();
		DontDestroyOnLoad (this.gameObject);
	}
	#endregion


	/// <summary>
	/// An awake AnalyticsLogger must already exist in the scene, since instance is used without a
	/// null check.
	/// </summary>
	public static void AddLog(string logName, AnalyticData data = null)
	{
		AnalyticsLogValues logValues = AnalyticLogCreator.CreateLog (logName, data);
		instance.SendLogWithLogValues (logValues);
	}
	public static void AddLog(AnalyticLogMessage logType, AnalyticData data = null)
	{
		AnalyticsLogValues logValues = AnalyticLogCreator.CreateLog (logType, data);
		instance.SendLogWithLogValues (logValues);
	}

	private void SendLogWithLogValues(AnalyticsLogValues logValues)
	{
		if (logValues == null) {
			ULogger.Warning()("logValues from SendLogWithData means a problem in the code! logValues = " + logValues);
			return;
		}
		logValues.PrintValues ();
		SendLogWithValues (logValues);
	}

	private void SendLogWithValues(AnalyticsLogValues logValues)
	{
        ULogger.Analytics()("Log URL: " + AnalyticsURL);
		// Without the configuration's analytics URL there is nowhere to send the log, so it is skipped.
		if (AnalyticsURL == null) {
			return;
		}
		// The callback logs Finished, Error and both timeout states; any other final state, such
		// as an aborted request, produces no log.
		HTTPRequest request = new HTTPRequest (new Uri (AnalyticsURL), HTTPMethods.Post, 
			(originalRequest, response) => 
			{
				switch (originalRequest.State)
				{
					case HTTPRequestStates.Finished:
						ULogger.Analytics()("AnalyticsLog " + logValues.TypeAsString() + " reached server URL: " + AnalyticsURL);
						break;
					case HTTPRequestStates.Error:
						ULogger.Error()("AnalyticsLog " + logValues.TypeAsString() + " error URL: " + AnalyticsURL);
						break;
					case HTTPRequestStates.ConnectionTimedOut:
					case HTTPRequestStates.TimedOut:
						ULogger.Error()("AnalyticsLog " + logValues.TypeAsString() + " timed out URL: " + AnalyticsURL);
						break;
				}
			});

		FillRequestWithValues (request, logValues);
		request.Send ();
	}

	/// <summary>
	/// Every value goes out as a text field, string fields first; int fields pass through ToString,
	/// so placeholders arrive as "-1".
	/// </summary>
	private void FillRequestWithValues(HTTPRequest request, AnalyticsLogValues logValues)
	{
		if (request == null) {
			ULogger.Error()("HTTPRequest is null. Please instantiate before filling form values.");
			return;
		}
		if (logValues.StringValues != null) {
			foreach (KeyValuePair<string, string> pair in logValues.StringValues) {
				request.AddField (pair.Key, pair.Value);
			}
		}
		if (logValues.IntValues != null) {
			foreach (KeyValuePair<string, int> pair in logValues.IntValues) {
				request.AddField (pair.Key, pair.Value.ToString());
			}
		}
	}
}
