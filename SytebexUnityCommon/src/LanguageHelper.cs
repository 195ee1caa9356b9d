/*
 * Reads the JVM's default java.util.Locale over JNI and returns either its country code or its
 * full toString form, disposing both JNI references after each read.
 */
using UnityEngine;

namespace Sytebex.UnityCommon
{
    public static class LanguageHelper
    {
        public static string Get2LetterCountryCode()
        {
            AndroidJavaClass localeClass = new AndroidJavaClass("java/util/Locale");
            AndroidJavaObject defaultLocale = localeClass.CallStatic<AndroidJavaObject>("getDefault");
            // getCountry returns only the region part, which is empty when the locale has no
            // region; toString below joins language and region, for example en_US.
            string countryCode = defaultLocale.Call<string>("getCountry");
            localeClass.Dispose();
            defaultLocale.Dispose();
            return countryCode;
        }
        
        public static string GetLocale()
        {
            AndroidJavaClass localeClass = new AndroidJavaClass("java/util/Locale");
            AndroidJavaObject defaultLocale = localeClass.CallStatic<AndroidJavaObject>("getDefault");
            string currentLocale = defaultLocale.Call<string>("toString");
            localeClass.Dispose();
            defaultLocale.Dispose();
            return currentLocale;
        }
    }
}
