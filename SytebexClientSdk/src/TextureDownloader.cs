/*
 * Turns image URLs into Unity textures by checking an in-memory dictionary first, then the disk
 * cache, then the network. URLs that are not cached are grouped in a queue keyed by URL, so each
 * URL is fetched once and all of its callbacks receive the result. A single coroutine drains the
 * queue one URL at a time, and the downloading flag stops a second drain from starting. Successful
 * downloads go to both caches, while failures log a warning and pass a null texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.Logging;

namespace Sytebex.ClientSdk {
	public class TextureDownloader {
	    public delegate void LoadTextureCallback( string url, Texture2D texture );

        private readonly ICoroutineStarter coroutineStarter;
        private readonly ImageDiskCache imageDiskCache;
        /// <summary>
        /// Filled only by network downloads; a disk hit builds a new texture on every call and does
        /// not add it here.
        /// </summary>
        private readonly Dictionary<string, Texture2D> textureInMemoryCache;
        /// <summary>
        /// Keyed by URL; the list holds every callback waiting on that URL.
        /// </summary>
        private readonly Dictionary<string, List<LoadTextureCallback>> downloadQueue;
	    private bool downloading = false;

        public TextureDownloader(ICoroutineStarter coroutineStarter) {
	        this.coroutineStarter = coroutineStarter;
	        imageDiskCache = new ImageDiskCache();
	        textureInMemoryCache = new Dictionary<string, Texture2D>();
            downloadQueue = new Dictionary<string, List<LoadTextureCallback>>();
	    }

	    public void LoadTexture(string url, LoadTextureCallback callback) {
	        if(textureInMemoryCache.ContainsKey( url )) {
                callback.Invoke(url, textureInMemoryCache[url]);
            }
            else {
                // Uses the URL itself as the disk cache identifier.
                var imageBytes = imageDiskCache.GetImageFromCache( url );
	            if(imageBytes != null) {
                    callback.Invoke(url, CreateTextureFromImageData(url, imageBytes));
                }
                else {
	                AddToDownloadQueue( url,  callback );
	                // A running drain loops until the queue is empty, so URLs added during a
	                // download are still picked up.
	                if( !downloading ) {
	                    coroutineStarter.StartChildCoroutine(DownloadImagesOnQueue());
	                }
	            }
	        }
	    }

        private void AddToDownloadQueue(string url, LoadTextureCallback callback) {
	        if(downloadQueue.ContainsKey( url )) {
                // Appending to the existing list matters while a download is in flight: the drain
                // holds this same list object, so late callbacks are invoked too.
                downloadQueue[url].Add(callback);
	        }
            else {
                downloadQueue[url] = new List<LoadTextureCallback> { callback };
            }
	    }

	    private IEnumerator DownloadImagesOnQueue() {
	        downloading = true;
	        try {
                while(downloadQueue.Count > 0) {
                    var url = string.Empty;
                    var callbacks = new List<LoadTextureCallback>();
                    // Takes the first entry the dictionary yields and stops, because the
                    // dictionary cannot be changed during enumeration; the entry is removed only
                    // after its download finishes.
                    foreach(var keyValuePair in downloadQueue) {
                        url = keyValuePair.Key;
                        callbacks = keyValuePair.Value;
                        break;
                    }

                    if(url == null || callbacks.Count == 0) {
                        break;
                    }

                    var www = new WWW( url );
                    // Suspends the coroutine until the request completes.
                    yield return www;

                    if(www.error == null) {
	                    imageDiskCache.SaveImageToCache(url, www.bytes);
	                    var image = CreateTextureFromImageData(url, www.bytes);
	                    textureInMemoryCache[url] = image;
                        foreach( var loadTextureCallback in callbacks ) {
                            loadTextureCallback.Invoke(url, image);
                        }
	                }
                    else {
                        SPLogger.LogWarning(www.error);
                        foreach( var loadTextureCallback in callbacks ) {
                            loadTextureCallback.Invoke(url, null);
                        }
                    }
                    // Removal happens after the callbacks, so LoadTexture calls made during the
                    // download join this entry instead of queuing a second fetch.
                    downloadQueue.Remove(url);
                }
	        }
	        finally {
	            // Clears the flag when the loop ends or the iterator is disposed, so a later
	            // LoadTexture can start a new drain.
	            downloading = false;
	        }
	    }

	    private Texture2D CreateTextureFromImageData(string url, byte[] imageData) {
	        // The 0x0 size is a placeholder; LoadImage resizes the texture to the decoded image.
	        var texture2d = new Texture2D(0, 0);
            texture2d.LoadImage(imageData);
            return texture2d;
	    }
	}
}
