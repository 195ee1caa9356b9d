/*
 * Wraps the Facebook Unity SDK for login and profile data. The constructor initializes the SDK, or
 * reuses an existing initialization, and OnInit logs in again automatically when the saved user
 * type is Facebook. A successful login writes the Facebook id and token into the saved user data
 * without calling Save. It then raises the completion delegate and starts two independent Graph
 * requests, one for profile info and one for the picture URL. The picture is downloaded through
 * TextureDownloader into UserProfilePicture. Failed Graph requests are only logged.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sytebex.ClientSdk;
using UnityEngine;

using Sytebex.UnityCommon.Logging;

namespace Sytebex.ClientSdk.Managers.Facebook
{
	public class FacebookManager
	{
		public Texture2D UserProfilePicture { get; private set; }
		private readonly IClientSaveData clientSaveData;
		private readonly TextureDownloader textureDownloader;
		public delegate void FacebookAuthenticationCompleted(string fbUserId, string fbAuthToken);
		/// <summary>
		/// Callback delegates default to empty lambdas, so they can be invoked without null checks.
		/// </summary>
		public FacebookAuthenticationCompleted onFacebookAuthenticationCompleted = (string fbUserId, string fbAuthToken) => {};
		public delegate void FacebookProfileInfoRetrieved(FacebookProfileInfo facebookProfileInfo);
		public FacebookProfileInfoRetrieved onFacebookProfileInfoRetrieved = (FacebookProfileInfo facebookProfileInfo) => {};
		public delegate void FacebookAuthenticationCancelled();
		public FacebookAuthenticationCancelled onFacebookAuthenticationCancelled = () => {};
		private bool initialized = false;

		private string[] permissions = new string[] { "email" };

		public FacebookManager(IClientSaveData clientSaveData, TextureDownloader textureDownloader, string facebookAppId) {
			this.clientSaveData = clientSaveData;
			this.textureDownloader = textureDownloader;

			// When the SDK is already initialized, OnInit runs inside the constructor, so the auto
			// login can start before the constructor returns.
			if (this.IsFbInitialized()) {
				SPLogger.LogDebug("FacebookManager::ctor Facebook is initialized.");
				OnInit();
			} else {
				SPLogger.LogDebug("FacebookManager::ctor Calling FB.Init");
				FB.Init(facebookAppId, OnInit, OnHideUnity);
			}
		}
		
		private void OnHideUnity(bool isUnityShown) {
			SPLogger.LogDebug("FACEBOOK APPSWITCH FORCED. isUnityShown: " + isUnityShown);
		}

		private void OnInit() {
			initialized = true;
			SPLogger.LogDebug("Facebook Init complete.");
			
			// Automatically try to login if already saved to be fb-user
			if(clientSaveData.GetUserData().userType == ClientSdk.API.UserType.Facebook){
				this.Authenticate();
			}
		}
		
		/// <summary> Checks if logged in with facebook. </summary>
		/// <returns><c>true</c>, if logged in was facebooked, <c>false</c> otherwise.</returns>
		public bool IsLoggedIn()
		{
			return FB.IsLoggedIn;
		}

		private bool IsFbInitialized()
		{
			return FB.IsInitialized;
		}

		/// <summary>
		/// Initiate facebook login flow.
		/// </summary>
		public void Authenticate() {
			// If the SDK is not initialized, nothing happens and no callback fires.
			if (this.IsFbInitialized()) {
				FB.LogInWithReadPermissions(permissions, result => OnLogin());
			}
		}
		
		private string GetCurrentFbUserId() {
			return AccessToken.CurrentAccessToken.UserId;
		}
		
		private string GetCurrentAccessToken() {
			return AccessToken.CurrentAccessToken.TokenString;
		}

		private void OnLogin()
		{
			if (IsLoggedIn()) {
				// These fields are what FacebookConnector later sends; they are persisted only
				// when someone else calls Save.
				clientSaveData.GetUserData().fbUserId = GetCurrentFbUserId();
				clientSaveData.GetUserData().fbAuthToken = GetCurrentAccessToken();
				onFacebookAuthenticationCompleted(GetCurrentFbUserId(), GetCurrentAccessToken());
				// These two requests start after the completion callback and do not affect it.
				GetProfileInfo();
				LoadProfilePicture();
			} else {
				onFacebookAuthenticationCancelled();
			}
		}

		/// <summary>
		/// Clears only the cached picture; the SDK session and the saved Facebook fields stay as
		/// they are.
		/// </summary>
		public void Logout() {
			UserProfilePicture = null;
		}

		private void GetProfileInfo()
		{
			FB.API("/me?fields=id,first_name,gender,locale,timezone", result => {
				if (string.IsNullOrEmpty(result.Error)) {
					// The JSON fields id, first_name, gender, locale and timezone map directly
					// onto FacebookProfileInfo.
					onFacebookProfileInfoRetrieved(JsonConvert.DeserializeObject<FacebookProfileInfo>(result.RawResult));
				} else {
					SPLogger.LogWarning("Facebook profile info failed: " + result.Error);
				}
			});
		}

		private void LoadProfilePicture()
		{
			this.LoadPictureApi(GetPictureUrl("me", 128, 128));
		}

		private void LoadPictureApi(string url)
		{
			FB.API(url, result => {
				if (string.IsNullOrEmpty(result.Error)) {
					// The URL is taken from the response's data.url; it is null when that key is
					// missing.
					textureDownloader.LoadTexture(DeserializePictureUrlString(result.RawResult), LoadTextureCallback);
				} else {
					SPLogger.LogWarning("Facebook picture failed: " + result.Error);
				}
			});
		}

		private void LoadTextureCallback(string url, Texture2D texture)
		{
			this.UserProfilePicture = texture;
		}

		private static string DeserializePictureUrlString(string response) {
			// Re-wraps the parsed "data" object under a "data" key, so that
			// DeserializePictureUrlObject can read it in the shape it expects.
			var data = JObject.Parse(response)["data"].ToObject<Dictionary<string, object>>();
			return DeserializePictureUrlObject(new Dictionary<string, object> { { "data", data } });
		}
		
		private static string DeserializePictureUrlObject(object pictureObj)
		{
			var picture = (Dictionary<string, object>)((Dictionary<string, object>)pictureObj)["data"];
			object urlObj;
			if (picture.TryGetValue("url", out urlObj)) {
				return (string)urlObj;
			}
			return null;
		}
		
		/// <summary>
		/// For example, ("me", 128, 128) gives
		/// "/me/picture?g&amp;width=128&amp;height=128&amp;redirect=false". The query always holds
		/// redirect=false, which makes the Graph API return JSON with the URL instead of the image.
		/// </summary>
		private static string GetPictureUrl(string facebookID, int? width = null, int? height = null, string type = null) {
			string url = string.Format("/{0}/picture", facebookID);
			string query = width != null ? "&width=" + width : "";
			query += height != null ? "&height=" + height : "";
			query += type != null ? "&type=" + type : "";
			query += "&redirect=false";
			if (query != "") {
				url = url + "?g" + query;
			}
			return url;
		}
	}

	public class FacebookProfileInfo {
		public string id; //user_id is their app-scoped id.
		public string first_name;
		public string gender;
		public string locale;
		public string timezone;

		/// <summary>
		/// A parameterless constructor for JsonConvert.DeserializeObject in GetProfileInfo.
		/// </summary>
		[Core.Utils.Preserve]
		public FacebookProfileInfo () {
		}
	}
}
