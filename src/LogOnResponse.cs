/*
 * Defers analytics events until a given kind of API update arrives. Callers queue an
 * AnalyticToSend under an APIUpdateReceived value, and each queueing call keeps
 * HandleAPIdataWasSet subscribed to the APIData onDataWasSet event. When that event fires for a
 * queued kind, each entry's callback builds its AnalyticData, which is passed to AnalyticsLogger,
 * and the whole list for that kind is dropped. The queued entries live in one static dictionary
 * whose creation and replacement are guarded by syncLock.
 */
using UnityEngine;
using System.Collections.Generic;


public static class LogOnResponse
{
	private static object syncLock = new object ();


	/// <summary>
	/// Pairs an event type with a callback and its argument, so the event's data is built only when
	/// the response arrives rather than when the event is queued.
	/// </summary>
	public struct AnalyticToSend
	{
		public AnalyticLogMessage logType;
		private HandleFetchData onFetchData;
		private object data;

		public AnalyticToSend(AnalyticLogMessage logType, HandleFetchData fetchDataCallback, object dataToUseWithCallback)
		{
			this.logType = logType;
			this.onFetchData = fetchDataCallback;
			this.data = dataToUseWithCallback;
		}

		public AnalyticData FetchData()
		{
			if (onFetchData != null)
			{
				// When no callback was given this returns null, and AnalyticsLogger then receives
				// the event with null data.
				return onFetchData(data);
			}
            return null;
        }
	}
	public delegate AnalyticData HandleFetchData(object data);

	private static Dictionary<APIUpdateReceived, List<AnalyticToSend>> _analyticsToSend;
	/// <summary>
	/// Creates the dictionary lazily on first read; the lock covers only creating, reading and
	/// replacing the reference, not the later Add and Remove calls on it.
	/// </summary>
	private static Dictionary<APIUpdateReceived, List<AnalyticToSend>> AnalyticsListsToSend
	{
		get
		{
			Dictionary<APIUpdateReceived, List<AnalyticToSend>> analyticsToSend = null;

			lock (syncLock) {
				if (_analyticsToSend == null)
				{
					_analyticsToSend = new Dictionary<APIUpdateReceived, List<AnalyticToSend>>();
				}
				analyticsToSend = _analyticsToSend;
			}
			return analyticsToSend;
		}
		set
		{
			lock (syncLock) {
				_analyticsToSend = value;
			}
		}
	}

	private static void AddLog(AnalyticToSend analytic, APIUpdateReceived responseType)
	{
		List<AnalyticToSend> analyticsList = null;
		if (AnalyticsListsToSend.TryGetValue(responseType, out analyticsList))
		{
			if (analyticsList == null)
			{
				analyticsList = new List<AnalyticToSend>();
			}
		}
		else
		{
			AnalyticsListsToSend.Add(responseType, new List<AnalyticToSend>());
		}
		// Repeated calls with the same responseType append to one list, so two events queued for
		// one update are both sent, in queueing order.
		AnalyticsListsToSend[responseType].Add(analytic);
		ULogger.Info().Invoke(string.Format("AnalyticsListsToSend[{0}].Add({1}) = {2}", responseType, analytic, AnalyticsListsToSend[responseType]));
	}

	/// <summary>
	/// Adds the analytic log that needs to be sent once we receive a response.
	/// </summary>
	/// <param name="analytic">Analytic.</param>
	/// <param name="responseType">Response type.</param>
	public static void LogAnalyticsOnResponse(AnalyticToSend analytic, APIUpdateReceived responseType)
	{
		ULogger.Analytics().Invoke(string.Format("Future log: {0}, in response to: {1}", analytic.logType, responseType));

		APIData apiData = APIData.GetInstance();
		// Removing the handler before adding it keeps a single copy subscribed however many events
		// are queued; without it each call would add another copy and every update would be
		// processed several times.
		if (apiData.onDataWasSet != null)
		{
			apiData.onDataWasSet -= HandleAPIdataWasSet;
		}
		apiData.onDataWasSet += HandleAPIdataWasSet;
		
		AddLog(analytic, responseType);
	}

	public static void HandleAPIdataWasSet(APIUpdateReceived updateReceived)
	{
		List<AnalyticToSend> analyticsList = null;
		ULogger.Info().Invoke("LogOnResponse, APIUpdateReceived: " + updateReceived);
		if (AnalyticsListsToSend.TryGetValue(updateReceived, out analyticsList))
		{
			ULogger.Info().Invoke("analyticsList = " + analyticsList);
			if (analyticsList != null)
			{
				foreach (AnalyticToSend analytic in analyticsList)
				{
					AnalyticData fetchedData = analytic.FetchData();
					AnalyticsLogger.AddLog(analytic.logType, fetchedData);
				}
			}
			// Removing the entry after sending means each queued event is logged once, and a later
			// update of the same kind finds nothing until new events are queued.
			AnalyticsListsToSend.Remove(updateReceived);
		}
	}
}
