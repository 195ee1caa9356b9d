/*
 * Checks how the texture downloader serves one file URL: the first load finishes only after frames
 * run, a repeat on the same instance hands back the same texture at once, and a new instance still
 * gets it after the file is deleted. A missing file yields a warning naming it and a null texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sytebex.ClientSdk;
using UnityEngine;
using Xunit;

namespace Sytebex.Tests
{
    public class TextureDownloaderTests
    {
        public TextureDownloaderTests()
        {
            TestDevice.Reset();
        }

        [Fact]
        public void TextureLoadsOnceThenFromMemoryAndFromTheDiskCache()
        {
            var png = Path.Combine(TestDevice.Folder, "picture.png");
            File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 });
            var url = new Uri(png).AbsoluteUri;
            var game = new TestGame();
            var downloader = new TextureDownloader(game);

            Texture2D first = null;
            downloader.LoadTexture(url, (u, texture) => first = texture);
            Assert.Null(first);
            Assert.True(TestDevice.RunFramesUntil(() => first != null));

            Texture2D second = null;
            downloader.LoadTexture(url, (u, texture) => second = texture);
            Assert.Same(first, second);

            // With the source gone, a fresh downloader's immediate non-null result can come only
            // from its disk cache, and NotSame shows it is a new texture object rather than the
            // first instance's in-memory one.
            File.Delete(png);
            Texture2D fromDisk = null;
            new TextureDownloader(game).LoadTexture(url, (u, texture) => fromDisk = texture);
            Assert.NotNull(fromDisk);
            Assert.NotSame(first, fromDisk);

            var warnings = TestDevice.CaptureLog(LogType.Warning);
            var called = false;
            downloader.LoadTexture(new Uri(Path.Combine(TestDevice.Folder, "missing.png")).AbsoluteUri, (u, texture) => called = texture == null);
            Assert.True(TestDevice.RunFramesUntil(() => warnings.Count > 0));
            Assert.Contains("missing.png", warnings[0]);
            Assert.True(called);
        }
    }
}
