// Stand-in for the Android device behind Unity's Java bridge. It answers exactly the calls the
// project makes: the activity, its context and content resolver, the files and cache folders,
// the default locale, the manufacturer, the CPU architecture and the android_id.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The device's app folder; files and cache are two folders under it. The host may set it.
    /// </summary>
    public static class AndroidDevice
    {
        public static string folder = Path.Combine(Path.GetTempPath(), "unity-android-device");
    }

    public class AndroidJavaObject : IDisposable
    {
        private readonly string className;
        private readonly string path;

        internal AndroidJavaObject(string className, string path)
        {
            this.className = className.Replace('/', '.');
            this.path = path;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)Answer(className + "." + methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return (T)Answer(className + "." + methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)Answer(className + "." + fieldName, new object[0]);
        }

        /// <summary>
        /// This body is empty; Unity's Dispose frees the underlying Java reference.
        /// </summary>
        public void Dispose()
        {
        }

        private object Answer(string member, object[] args)
        {
            switch (member)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity":
                    return new AndroidJavaObject("android.app.Activity", null);
                case "android.app.Activity.getApplicationContext":
                    return new AndroidJavaObject("android.content.Context", null);
                case "android.app.Activity.getContentResolver":
                    return new AndroidJavaObject("android.content.ContentResolver", null);
                case "android.content.Context.getFilesDir":
                    return new AndroidJavaObject("java.io.File", Path.Combine(AndroidDevice.folder, "files"));
                case "android.content.Context.getCacheDir":
                    return new AndroidJavaObject("java.io.File", Path.Combine(AndroidDevice.folder, "cache"));
                case "java.io.File.getCanonicalPath":
                    return Path.GetFullPath(path);
                case "java.util.Locale.getDefault":
                    return new AndroidJavaObject("java.util.Locale", null);
                case "java.util.Locale.getCountry":
                    return CultureInfo.CurrentCulture.Name.Contains("-") ? new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName : "";
                case "java.util.Locale.toString":
                    return CultureInfo.CurrentCulture.Name.Replace('-', '_');
                case "android.os.Build.MANUFACTURER":
                    return "Stand-in";
                case "java.lang.System.getProperty":
                    // Java's System.getProperty returns null for a key that is not set. This stub
                    // throws for every key except os.arch.
                    if ((string)args[0] == "os.arch")
                    {
                        return OsArch();
                    }
                    break;
                case "android.provider.Settings$Secure.getString":
                    // Android's Settings.Secure.getString returns null for a name that has no
                    // value. This stub throws for every name except android_id.
                    if ((string)args[1] == "android_id")
                    {
                        return AndroidId();
                    }
                    break;
            }
            // Unity raises AndroidJavaException when Java has no such member. This stub throws
            // NotSupportedException for any member not listed above.
            throw new NotSupportedException("The stand-in device does not answer " + member);
        }

        private static string OsArch()
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.Arm64: return "aarch64";
                case Architecture.Arm: return "armv7l";
                case Architecture.X86: return "i686";
                default: return "x86_64";
            }
        }

        /// <summary>
        /// 16 hex digits, the same on every run on this machine.
        /// </summary>
        private static string AndroidId()
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 8);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, null)
        {
        }
    }
}
