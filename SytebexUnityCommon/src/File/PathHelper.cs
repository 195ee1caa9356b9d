/*
 * Resolves the app's Android files and cache directories through JNI calls on the current Unity
 * activity, and creates each folder the first time it is requested. The two public getters store
 * the resolved path in a static field, so the JNI lookup runs once and later calls return the
 * stored string. The private helpers check a folder by writing and then deleting a randomly named
 * file.
 */
using System;
using System.IO;
using UnityEngine;

namespace Sytebex.UnityCommon.File
{
  public static class PathHelper
  {
    private static string persistentDataPath;
    private static string cacheDataPath;

    private static bool IsDirectoryWritable(string path)
    {
      try
      {
        if(!Directory.Exists(path))
        {
          return false;
        }
        // A random name avoids clashing with existing files. Any exception, such as access being
        // denied, makes the method report false.
        string file = Path.Combine(path, Path.GetRandomFileName());
        using(System.IO.File.Create(file, 1))
        {
        }
        System.IO.File.Delete(file);
        return true;
      }
      catch
      {
        return false;
      }
    }

    private static bool CreateDataPath(string path)
    {
      try
      {
        // parent must exist
        if(!Directory.GetParent(path).Exists)
        {
          return false;
        }
          
        if(!Directory.Exists(path))
        {
          Debug.Log($"creating directory: {path}");
          Directory.CreateDirectory(path);
        }
        // A folder that exists may still refuse writes, so it is also checked with a real file
        // write before the method reports success.
        if(!IsDirectoryWritable(path))
        {
          Debug.LogWarning($"persistent data path not writable: {path}");
          return false;
        }
        return true;
      }
      catch(Exception e)
      {
        Debug.LogException(e);
        return false;
      }
    }
      
    private static string GetAndroidFriendlyFilesPath()
    {
      // Reads UnityPlayer.currentActivity, takes its application context and asks it for
      // getFilesDir; getCanonicalPath returns the absolute path as a Java string. This needs an
      // Android runtime.
      AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
      AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
      AndroidJavaObject filesDir = context.Call<AndroidJavaObject>("getFilesDir");
      return filesDir.Call<string>("getCanonicalPath");
    }
    
    private static string GetAndroidFriendlyCachePath()
    {
      // Same chain as the files path, but it asks for getCacheDir.
      AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
      AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
      AndroidJavaObject cacheDir = context.Call<AndroidJavaObject>("getCacheDir");
      return cacheDir.Call<string>("getCanonicalPath");
    }

    public static string GetPersistentDataPath()
    {
      if(persistentDataPath != null)
      {
        return persistentDataPath;
      }
        
      // The field is set before the folder is created, so if CreateDirectory throws, later calls
      // return the cached path without trying to create the folder again.
      persistentDataPath = GetAndroidFriendlyFilesPath();
        
      // Now make sure it is writeable and crash if it isn't.
      Directory.CreateDirectory(persistentDataPath);
        
      // save it in a variable
      return persistentDataPath;
    }
      
    public static string GetCacheDataPath()
    {
      if(cacheDataPath != null)
      {
        return cacheDataPath;
      }
        
      cacheDataPath = GetAndroidFriendlyCachePath();
        
      // Now make sure it is writeable and crash if it isn't.
      Directory.CreateDirectory(cacheDataPath);
        
      // save it in a variable
      return cacheDataPath;
    }
  }
}
