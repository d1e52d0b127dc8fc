/*
 * Keeps a disk-backed queue of store purchase receipts and claims them one at a time with the game
 * server. GetReceiptApproval enqueues a receipt, records its data in pendingIDs and saves the
 * queue. Update then sends the head of the queue once the player has been logged in for more than
 * a second and no claim is in flight. The claim response is either passed through NetworkManager
 * before the receipt is dequeued, or resent, or turned into a failure report that is posted
 * repeatedly until it goes through, after which the receipt is dequeued. The waitingForApproval
 * flag keeps a second claim from starting while one is in flight.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

using System.Runtime.Serialization.Formatters.Binary;

using BestHTTP;

public class ReceiptManager : MonoBehaviour
{
	private const string RECEIPT_QUEUE_FILE_NAME = "UnApprovedReceipts.bin";

	/// <summary>
	/// Seconds allowed for both the claim request and the failure-report request.
	/// </summary>
	private const double REQUEST_TIMEOUT = 8.0;
	/// <summary>
	/// Awake replaces this with a folder under Application.persistentDataPath, so the queue file
	/// path is correct only after the first instance has woken.
	/// </summary>
	private static string FOLDER_NAME = "Receipts/";

	/// <summary>
	/// Outcome of one claim attempt, acted on in HandlePurachseClaimResult.
	/// </summary>
	public enum PurchaseStatus
	{
		Good,
		AlreadyFulfilled,
		Retry,
		Bad
	}

	private static ReceiptManager instance = null;

	private NetworkManager _network;
	private NetworkManager network
	{
		get
		{
			if (_network == null)
			{
				_network = NetworkManager.GetInstance();
			}

			return _network;
		}
	}

	private APIData _apiData;
	private APIData apiData
	{
		get
		{
			if (_apiData == null)
			{
				_apiData = APIData.GetInstance();
			}
			return _apiData;
		}
	}

	/// <summary>
	/// The head of this queue is the receipt being claimed; it leaves only through
	/// ClearFirstPendingReceipt or ClearAllPendingReceipts, so a receipt stays queued and on disk
	/// until its claim succeeds or is given up.
	/// </summary>
	private SynchedQueue<SavedReceipt> savedReceipts = null;
	/// <summary>
	/// Receipt data strings of the queued receipts, used to drop duplicates in GetReceiptApproval;
	/// kept in step with savedReceipts on load, enqueue and dequeue.
	/// </summary>
	private HashSet<string> pendingIDs;
	/// <summary>
	/// Set when a receipt is sent and cleared when its handling ends, so Update does not start a
	/// second claim in parallel.
	/// </summary>
	private bool waitingForApproval = false;

	/// <summary>
	/// Public copy of the queue length, refreshed every frame in Update.
	/// </summary>
	public int receiptQueue = 0;
	public string logServerURL = "https://www.cardroom.example/logs/client_log";

	/// <summary>
	/// The first instance becomes the singleton, points FOLDER_NAME at persistent storage and loads
	/// the saved queue; any later instance destroys its own game object.
	/// </summary>
	private void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			ResetQueueProcessing();
		}
		else
		{
			FOLDER_NAME = Application.persistentDataPath + "/Android_Receipts/";
			instance = this;
			Initialize();
		}
	}

	private void Initialize()
	{
		LoadExistingReceiptsFromFile();
		ResetQueueProcessing();
	}

	private void ResetQueueProcessing()
	{
		waitingForApproval = false;
	}

	private void Update()
	{
		// A receipt is sent only when one is queued, the player has been logged in for more than
		// one second and no claim is in flight; Peek leaves the receipt queued so a failed claim
		// can be retried.
		if ((savedReceipts != null) && savedReceipts.Count > 0 && network.IsLoggedIn && (network.SecondsSinceLoggedIn > 1) && !waitingForApproval)
		{
			SavedReceipt receiptToSend = savedReceipts.Peek();
			if (receiptToSend != null)
			{
				this.waitingForApproval = true;
				this.SendReceiptToApiServer(receiptToSend);
			}
		}
		if (savedReceipts != null)
		{
			receiptQueue = savedReceipts.Count;
		}
	}

	/// <summary>
	/// With no valid player ID the claim is put off and the receipt stays queued for a later frame;
	/// a receipt saved under a different player ID is reported and dropped rather than claimed for
	/// the current player.
	/// </summary>
	private void SendReceiptToApiServer(SavedReceipt receipt)
	{
		if ((apiData == null) || !apiData.PlayerID.HasValue || apiData.PlayerID.Value < 0)
		{
			ResetQueueProcessing();
			return;
		}
		else if (apiData.PlayerID.Value != receipt.playerID)
		{
			LogReceiptFailure("Error: PlayerID has switched!", "null", receipt, -1, string.Format("Current playerID:#{0}, receipt playerID:{1}", apiData.PlayerID.Value, receipt.playerID));
		    ClearFirstPendingReceipt();		    
		}
		else
		{
		    // Shows the claiming message, which the Good branch of HandlePurachseClaimResult
		    // closes again.
		    StateProcessor.ShowLocalPopup(typeof(Popup_GeneralMessage).ToString(), false, new GeneralMessage(I2.Loc.ScriptLocalization.Get("Message_PurchaseClaiming"), false, true));
			ClaimProducts(receipt);
		}
	}

	/// <summary>
	/// NetworkManager calls this after processing a successful claim response. Only a
	/// GameClaimReceipt result with data and no error logs Receipt_Validated and dequeues; anything
	/// else just clears the in-flight flag, so Update retries the same receipt.
	/// </summary>
	private void HandleReceiptApproval(NetworkRequest requestType, object data, object error = null)
	{
		ULogger.Info().Invoke("HandleReceiptApproval, data = " + data + ", error: " + error);
		if (requestType == NetworkRequest.GameClaimReceipt && data != null && error == null)
		{
			GeneralResponse response = (GeneralResponse)data;
			if (response != null)
			{
				AnalyticsLogger.AddLog(AnalyticLogMessage.Receipt_Validated, null);
				ClearFirstPendingReceipt();
			}
			else
			{
				ResetQueueProcessing();
			}
		}
		else
		{
			ResetQueueProcessing();
		}
	}

	/// <summary>
	/// Removes the head receipt from the queue and from pendingIDs, then saves so the file matches
	/// memory; on an empty queue it only clears the in-flight flag.
	/// </summary>
	private void ClearFirstPendingReceipt()
	{
		if (savedReceipts == null || savedReceipts.Count < 1)
		{
            ResetQueueProcessing();
			return;
		}
		var receipt = savedReceipts.Dequeue();
		if (receipt != null)
		{
			pendingIDs.Remove(receipt.receiptData);
		}
		SaveQueue();
        ResetQueueProcessing();
	}

	private void ClearAllPendingReceipts()
	{
		savedReceipts = new SynchedQueue<SavedReceipt>(0);
		pendingIDs = new HashSet<string>();
		SaveQueue();
        ResetQueueProcessing();
	}

	/// <summary>
	/// Reads the queue saved by SaveQueue if the file exists; otherwise it makes sure the folder
	/// exists so later saves can create the file. pendingIDs is then rebuilt from the loaded
	/// receipts.
	/// </summary>
	private void LoadExistingReceiptsFromFile()
	{
		if (File.Exists(FOLDER_NAME + RECEIPT_QUEUE_FILE_NAME))
		{
			BinaryFormatter binary = new BinaryFormatter();
			using (FileStream readStream = File.Open(FOLDER_NAME + RECEIPT_QUEUE_FILE_NAME, FileMode.Open))
			{
				savedReceipts = (SynchedQueue<SavedReceipt>)binary.Deserialize(readStream);
				readStream.Close();
			}
		}
		else if (!Directory.Exists(FOLDER_NAME))
		{
			Directory.CreateDirectory(FOLDER_NAME);
		}
		if (savedReceipts == null)
		{
			savedReceipts = new SynchedQueue<SavedReceipt>(0);
		}
		pendingIDs = new HashSet<string>();
		SavedReceipt[] array = savedReceipts.ToArray();
		for (int i = 0; i < savedReceipts.Count; i++)
		{
			pendingIDs.Add(array[i].receiptData);
		}
	}

	/// <summary>
	/// FileMode.Create replaces the whole file, so each save writes the full current queue.
	/// </summary>
	private void SaveQueue()
	{
		if (savedReceipts == null)
		{
			return;
		}
		BinaryFormatter binary = new BinaryFormatter();
		using (FileStream writeStream = new FileStream(FOLDER_NAME + RECEIPT_QUEUE_FILE_NAME, FileMode.Create))
		{
			binary.Serialize(writeStream, savedReceipts);
			writeStream.Close();
		}
	}

	/// <summary>
	/// Used when NetworkManager is not available yet: it waits one second and tries the claim
	/// again.
	/// </summary>
	private IEnumerator WaitAWhileThenRetryToClaimProduct(SavedReceipt receipt)
	{
		yield return new WaitForSeconds(1.0f);
		ClaimProducts(receipt);
	}

	/// <summary>
	/// A missing response goes straight to the failure report. Only a Finished request with a
	/// success status counts as Good and returns early; every other state falls through to the
	/// checks below.
	/// </summary>
	private void OnClaimProductRequestFinished(HTTPRequest request, HTTPResponse response, SavedReceipt receipt)
	{
		ULogger.Net().Invoke("OnClaimProductRequestFinished request state: " + request.State.ToString());
		if (response != null)
		{
			ULogger.Net().Invoke("OnClaimProductRequestFinished status code: " + response.StatusCode);
		}
		else
		{
			ULogger.Warning().Invoke("OnClaimProductRequestFinished, no response!");
			LogReceiptFailure (request.Uri.ToString (), "unknown", receipt, 404, "The response is null!");
			return;
		}
		ULogger.Info().Invoke("ClaimProducts response data: " + response.DataAsText);
		switch (request.State)
		{
			case HTTPRequestStates.Finished:
				if (!response.IsSuccess) { break; }
				ULogger.Info().Invoke("ClaimProducts Finished Successfully!");
				HandlePurachseClaimResult(PurchaseStatus.Good, receipt, response.DataAsText);
			return;

			case HTTPRequestStates.Error:
				string msg = null;
				msg = (request.Exception != null) ? request.Exception.Message + "\n" + request.Exception.StackTrace : "No Exception";
				ULogger.Error().Invoke("ClaimProducts Finished with Error! " + msg);
			break;

			case HTTPRequestStates.Aborted:
				ULogger.Warning().Invoke("ClaimProducts Aborted!");
			break;

			case HTTPRequestStates.ConnectionTimedOut:
				ULogger.Error().Invoke("ClaimProducts Connection Timed Out!");
			break;

			case HTTPRequestStates.TimedOut:
				ULogger.Error().Invoke("ClaimProducts Processing the request Timed Out!");
			break;
		}

		// An empty body, or one that is not JSON, is treated as transient, and the same receipt is
		// resent to the same Uri.
		if (String.IsNullOrEmpty(response.DataAsText))
		{
			HandlePurachseClaimResult(PurchaseStatus.Retry, receipt, request.Uri);
			return;
		}

		try
		{
			// The body is parsed only to test that it is JSON; the result is discarded.
			object responseData = JsonConvert.DeserializeObject(response.DataAsText);
		}
		catch (Exception)
		{
			ULogger.Warning().Invoke("response data is not a json??");
			HandlePurachseClaimResult(PurchaseStatus.Retry, receipt, request.Uri);
			return;
		}

		// Both spellings of the request-id header are tried; the first value wins, and requestID
		// stays null when neither is present.
		string requestID = null;
		if (response.Headers != null)
		{
			List<string> values = null;
			if (!response.Headers.TryGetValue("X-Request-Id", out values))
			{
				response.Headers.TryGetValue("x-request-id", out values);
			}
			if (values != null && values.Count > 0)
			{
				requestID = values[0];
			}
		}

		string logText = string.Format("ResponseCode: {0}, data={1}", response.StatusCode, response.DataAsText);
		// Caps the analytics text at 249 characters, so a 300-character message keeps only its
		// first 249.
		if (logText.Length > 249)
		{
			logText = logText.Substring(0, 249);
		}
		AnalyticsLogger.AddLog(AnalyticLogMessage.Receipt_Error, new AnalyticData(logText));

		// An error reply that parses as JSON is treated as final: the failure report is posted and
		// the receipt is then dropped.
		LogReceiptFailure (request.Uri.ToString (), requestID, receipt, response.StatusCode, response.DataAsText);
	}

	/// <summary>
	/// Posts a failure report, and every ten seconds posts it again until one request reaches the
	/// Finished state; only then is the receipt passed on as Bad and dequeued. While the player is
	/// logged out nothing is sent, but the loop keeps waiting.
	/// </summary>
	private IEnumerator LogReceiptIssueToServer(string logText, SavedReceipt receipt, string serverRequestID, int responseCode, string dataAsText)
	{
		string url = logServerURL;
		bool logSent = false;
		do 
		{
			if(network.IsLoggedIn)
			{
				HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, true, delegate(HTTPRequest rqst, HTTPResponse response)
				{
					HTTPRequestStates state = rqst.State;
					if (state == HTTPRequestStates.Finished)
					{
						ULogger.Info().Invoke("LogReceiptIssueToServer completed sucessfuly!");
						logSent = true;
					}
				});
				FillHeaders(request);
				request.Timeout = TimeSpan.FromSeconds(REQUEST_TIMEOUT);
				request.DisableCache = true;
				request.AddField("player_id", receipt.playerID.ToString());
				request.AddField("kind", "Receipt Error");
				request.AddField("request_id", serverRequestID);
				request.AddField("log_text", string.Format("url:{0} receipt:{1} signature:{2} responseCode:{3} dataAsText:{4}", logText, receipt.receiptData, receipt.signature, responseCode, dataAsText));
				request.AddField("amount", 2.ToString());
				ULogger.Net().Invoke("Sending LogReceiptIssueToServer request: " + request.Uri);
				request.Send();
			}
			yield return new WaitForSeconds(10.0f);
		} while (!logSent);
		
		HandlePurachseClaimResult(PurchaseStatus.Bad, receipt);
	}

	/// <summary>
	/// Good hands the raw response text to NetworkManager, which calls HandleReceiptApproval back.
	/// AlreadyFulfilled and Bad drop the head receipt. Retry resends at once and leaves the
	/// in-flight flag set.
	/// </summary>
	private void HandlePurachseClaimResult(PurchaseStatus status, SavedReceipt receipt, object data = null)
	{
		switch (status)
		{
			case PurchaseStatus.Good:
				network.HandleResponse(NetworkRequest.GameClaimReceipt, (string)data, HandleReceiptApproval);
                PanelPainter.ClosePanelByType(typeof(Popup_GeneralMessage));
			break;
			case PurchaseStatus.AlreadyFulfilled:
                PanelPainter.CloseAllPanels();
                StateProcessor.ShowLocalPopup(typeof(Popup_GeneralMessage).ToString(), false, new GeneralMessage(I2.Loc.ScriptLocalization.Get("Message_PurchaseAlreadyFulfilled"), true, false));
				ClearFirstPendingReceipt();			
			break;
			case PurchaseStatus.Retry:
				SendReceipt((Uri)data, receipt);
			break;
			case PurchaseStatus.Bad:
                PanelPainter.CloseAllPanels();
				ClearFirstPendingReceipt();
			break;
		}
	}

	private void ClaimProducts(SavedReceipt receipt)
	{
		if (receipt == null) { return; }

		// network is fetched lazily from NetworkManager.GetInstance, so null here means that
		// instance does not exist yet.
		if (network == null)
		{
			StartCoroutine(WaitAWhileThenRetryToClaimProduct(receipt));
			return;
		}
		
		// The path is appended directly, so ServerURL must end with a slash for the URL to be well
		// formed.
		string url = string.Format("{0}stores/google/claim_receipt", network.ServerURL);

		SendReceipt(url, receipt);
	}

	private void SendReceipt(string url, SavedReceipt receipt)
	{
		SendReceipt(new Uri(url), receipt);
	}
	
	/// <summary>
	/// The callback closure captures receipt, so the response handler knows which receipt it
	/// answers.
	/// </summary>
	private void SendReceipt(Uri uri, SavedReceipt receipt)
	{

		HTTPRequest serviceRequest = new HTTPRequest(uri, HTTPMethods.Post, true, delegate(HTTPRequest rqst, HTTPResponse response)
		{
			this.OnClaimProductRequestFinished(rqst, response, receipt);
		});
		FillHeaders(serviceRequest);
		serviceRequest.Timeout = TimeSpan.FromSeconds(REQUEST_TIMEOUT);
		serviceRequest.DisableCache = true;

		serviceRequest.AddField("receipt", receipt.receiptData);
		// The signature field is sent only when one is present.
		if (!string.IsNullOrEmpty(receipt.signature))
		{
			serviceRequest.AddField("signature", receipt.signature);
		}
		ULogger.Net().Invoke("Sending receipt request: " + uri.ToString());
		serviceRequest.Send();
	}

	private void FillHeaders(HTTPRequest request)
	{
		var headers = network.CreateHeaders ();
		foreach (var kv in headers) {
			request.SetHeader (kv.Key, kv.Value);
		}
	}

	/// <summary>
	/// Both receipt data and signature are required. A receipt already in pendingIDs is not queued
	/// again, so repeated calls for one purchase still lead to a single claim. The in-flight flag
	/// is cleared either way, so Update may start a claim on the next frame.
	/// </summary>
	public static void GetReceiptApproval(int playerID, string receiptData, string signature = null)
	{
		ULogger.Info().Invoke(string.Format("GetReceiptApproval for playerID:{0}, receiptData:{1}, signature:{2}", playerID, receiptData, signature));
		
		// verify the purchase
		if (string.IsNullOrEmpty(receiptData)) { return; }
		if (string.IsNullOrEmpty(signature)) { return; }

		SavedReceipt receipt = new SavedReceipt(playerID, receiptData, signature);
		if (!receipt.FilledReceipt())
		{
			ULogger.Error().Invoke("Can not approve a receipt for a player without a PlayerID!");
			return;
		}
		if (!instance.pendingIDs.Contains(receipt.receiptData))
		{
			instance.savedReceipts.Enqueue(receipt);
			instance.pendingIDs.Add(receipt.receiptData);
			instance.SaveQueue();
		}
		instance.ResetQueueProcessing();
	}

	/// <summary>
	/// Starts the report coroutine on the singleton, so Awake must already have run.
	/// </summary>
	public static void LogReceiptFailure(string logText, string requestID, SavedReceipt receipt, int responseCode, string dataAsText)
	{
        instance.StartCoroutine(instance.LogReceiptIssueToServer(logText, receipt, requestID, responseCode, dataAsText));
	}
}
