using UnityEngine;
using Sytebex.UnityCommon;

namespace Sytebex.ClientSdk.Config
{
	public static class DeviceData
	{
#if DEV_MODE
		public const string apiVersion = "0.0.11";
#elif PROD_MODE
		public const string apiVersion = "0.0.11";
#else
		public const string apiVersion = "0.0.11";
#endif
		public const string appId = "Thor";
		public const string clientSdkVersion = "0.0.1";

		public static DeviceDataInfoForTracking GetDeviceDataInfoForTracking(string gameVersion)
		{
			return new DeviceDataInfoForTracking(
				GetSignInSourceId(),
				GetDeviceId(),

				GetTwoLetterCountryCode(),
				GetManufacturer(),
				GetModel(),
				GetOs(),
				gameVersion,
				GetUnityPlatform()
			);
		}

		public static string GetUnityPlatform() {
			return Application.platform.ToString();
		}

		public static string GetDeviceName(){
			return SystemInfo.deviceModel;
		}

		public static string GetDeviceId()
		{
			#if UNITY_ANDROID
				#if !UNITY_EDITOR
				/*
				 * Remember that the platform should NEVER be the editor if we actually want to extract the device ID...
				 */
				AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject contentResolver = currActivity.Call<AndroidJavaObject>("getContentResolver");
				AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
				string deviceId =  secure.CallStatic<string>("getString", contentResolver, "android_id");
				up.Dispose();
				currActivity.Dispose();
				contentResolver.Dispose();
				secure.Dispose();
				return deviceId;
				#endif
			#endif

			return "";
		}

		public static string GetModel()
		{
			return SystemInfo.deviceModel;
		}

		public static string GetOs()
		{
			return SystemInfo.operatingSystem;
		}

		public static string GetLocale()
		{
			return LanguageHelper.GetLocale();
		}
		
		public static string GetTwoLetterCountryCode()
		{
			return LanguageHelper.Get2LetterCountryCode();
		}

		public static int GetSignInSourceId()
		{
			// Future SignInSourceId are: FB = 1, G+ = 2, GameCenter = 3
			// 10 = custom studio account, validated directly against cms profile
			// 0 = studio SSO on the server, generate a pgId server side
			return 10;
		}

		public static Platform GetPlatform()
		{
			#if UNITY_IOS
			return Platform.iOS;
			#endif

			#if UNITY_ANDROID
			return Platform.Android;
			#endif

			#if UNITY_EDITOR
			return Platform.Editor;
			#endif

			return Platform.Unknown;
		}

		/*
		 * Returns for example "armeabi-v7a". 
		 */
		public static string GetAndroidCpuArchitecture()
		{
			using (AndroidJavaClass sysClass = new AndroidJavaClass("java.lang.System")) {
				return sysClass.CallStatic<string>("getProperty", "os.arch");
			}
		}

		public static string GetManufacturer()
		{
			using (AndroidJavaClass buildClass = new AndroidJavaClass("android.os.Build")) {
				return buildClass.GetStatic<string>("MANUFACTURER");
			}
		}

		/**
		 * Used to ensure that the same device id will always be seeded with the same values.
		 * Only one class should call this method, for instance the algorithm seeder.
		 */
		public static int GetDeviceBasedSeed(string salt)
		{
			return System.Convert.ToInt32(Sytebex.Core.Crypto.Md5.CreateMd5(GetDeviceId() + salt).Substring(0, 8), 16);
		}

		public enum Platform
		{
			iOS,
			Android,
			Editor,
			Unknown
		}
	}

	public class DeviceDataInfoForTracking
	{
		public int signInSourceId;
		public string deviceId;

		public string countryCode;
		public string manufacturer;
		public string model;
		public string os;
		public string buildString;
		public string unityPlatform;

		public DeviceDataInfoForTracking(int signInSourceId, string deviceId, string countryCode, string manufacturer, string model, string os, string buildString, string unityPlatform) {
			this.signInSourceId = signInSourceId;
			this.deviceId = deviceId;
			this.countryCode = countryCode;
			this.manufacturer = manufacturer;
			this.model = model;
			this.os = os;
			this.buildString = buildString;
			this.unityPlatform = unityPlatform;
		}
	}
}
