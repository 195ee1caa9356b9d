/*
 * Keeps one long-poll POST open at a time and hands each reply or error to onPollDataReceived
 * subscribers. A coroutine started in the constructor checks once a second whether to send. A send
 * needs polling to be switched on, no pending retry wait, a session id, and no request already in
 * flight. Replies arrive in WwwResponseCallback, which clears the in-flight flag, resets or backs
 * off the RetryTracker and reports errors. ForceTimeout flags the open request to end early so a
 * later tick can send a new one.
 */
using System.Collections;
using System.Collections.Generic;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.Logging;
using Sytebex.Core.Utils;
using Sytebex.ClientSdk.API;
using UnityEngine;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Retries;
using Sytebex.ClientSdk.Session;

namespace Sytebex.ClientSdk.Web {
    public class LongPoller {
        private readonly string url;
        private string postData;
        private WebSender webSender;
        /// <summary>
        /// Each poll request may stay open for up to 40 seconds.
        /// </summary>
        private const int pollTimeMs = 40000;
        private RetryTracker retryTracker;
        private readonly IClientSaveData clientSaveData;
        private readonly ClientAPI clientApi;
        
        /// <summary>
        /// True from the moment a request is sent until WwwResponseCallback's finally, which limits
        /// polling to one request at a time.
        /// </summary>
        private bool sending;
        private bool pollActive;
        
        /// <summary>
        /// Kept so ForceTimeout can reach the open request; only ForceTimeout sets it back to null.
        /// </summary>
        private WebSender.WwwRequest currentPollRequest;

        public delegate void PollDataReceived( string data, Error error );
        public event PollDataReceived onPollDataReceived {
            add { pollDataReceivedInvoker += value; }
            remove { pollDataReceivedInvoker -= value; }
        }

        /// <summary>
        /// Starts as an empty lambda so the callback can invoke it with no subscribers.
        /// </summary>
        private PollDataReceived pollDataReceivedInvoker = (data, error) => { };

	 	public LongPoller(string urlPart, ICoroutineStarter coroutineStarter, IClientSaveData clientSaveData, ClientAPI clientApi) {
            url = urlPart;
            this.clientSaveData = clientSaveData;
            this.clientApi = clientApi;
            webSender = new WebSender(coroutineStarter);
	        coroutineStarter.StartChildCoroutine(DoPoll());
            // ShouldSend reads pollActive first, and it stays false until SetPollActive(true), so
            // the loop does not read retryTracker before this assignment.
            retryTracker = new RetryTracker(coroutineStarter);
        }

	    public void ForceTimeout() {
          if( currentPollRequest != null ) {
            SPLogger.LogDebug( "Long polling force timeout" );

            // The request is flagged rather than cancelled here; sending stays true until its
            // callback arrives.
            currentPollRequest.forceTimeout = true;
            currentPollRequest = null;
          }
        }

        private IEnumerator DoPoll() {
	        while(true) {
                if(!sending && ShouldSend()) {
                    sending = true;
                    // Request logging is skipped and responses are logged only on error, and the
                    // poll is sent without compression.
                    currentPollRequest = webSender.PostRawResponse(url + GetSessionAndUserIdPart(), postData, WwwResponseCallback, pollTimeMs, null, "application/json", false, RequestLogLevel.Skip, ResponseLogLevel.OnlyError, WwwWebHelper.RequestCompressionMode.None, false, true);
                }
                // After a reply, the next poll goes out within about a second.
                yield return new WaitForSeconds(1);
	        }
	    }

	    private string GetSessionAndUserIdPart() {
	        // No slash is added, so urlPart must already end with one; with user u1 and session s1
	        // this appends userId/u1/sessionId/s1.
	        return "userId/" + GetUserId() + "/sessionId/" + SessionHandler.SessionId;
	    }

	    private void WwwResponseCallback(string responseBody, Error error) {
            try {
                if(error != null) {
                    if(error.ErrorCode == ErrorCodes.client_timeout) {
                        // Consider a force timeout a sucessful poll.
                        retryTracker.ResetRetryCount();
                    }
                    else {
                        // Any other error starts a retry wait, so ShouldSend stays false until
                        // WaitForRetry clears.
                        retryTracker.TriggerWaitForRetry();
                        // The session check runs before subscribers see the error.
                        clientApi.CheckForInvalidSessionError(error);
                        pollDataReceivedInvoker(null, error);
                    }
                }
                else {
                    pollDataReceivedInvoker(responseBody, null);
                    // The retry count is reset only after subscribers have handled the data.
                    retryTracker.ResetRetryCount();
                }
            }
            finally {
                // Done in finally so that a throwing subscriber still lets the loop send again.
                sending = false;
            }
        }

	    private bool ShouldSend() {
            // A null or empty session id blocks sending even while polling is active.
            return pollActive && !retryTracker.WaitForRetry && !string.IsNullOrEmpty(SessionHandler.SessionId);
	    }

        public void SetPollActive(bool pollActive) {
            this.pollActive = pollActive;
        }

        public bool IsPollActive() {
            return pollActive;
        }

        public void SetPostData(string postData) {
            this.postData = postData;
        }

        private string GetUserId() {
            return clientSaveData.GetUserData().userId;
        }
    }
}
