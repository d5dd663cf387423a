/*
 * Checks that the texture cache keeps one entry per key, keeps an entry that has a user across
 * updates, and drops a released entry only after a delay, destroying its texture. GameHost
 * supplies the engine world; frames advance real time, and each cache.Update is given the current
 * real time, so a cache entry ages only through the frames run between updates.
 */
using Caching;
using UnityEngine;
using Xunit;

public class CacheTests
{
    [Fact]
    public void TextureCacheAddsFindsAndEvicts()
    {
        using (new GameHost())
        {
            TextureCache cache = new TextureCache();
            Texture2D texture = new Texture2D(4, 4);
            // The entry is created with the first texture; the second call below hands over
            // another texture but gets the same entry back.
            CacheEntry entry = cache.GetOrCreate("avatar", texture);
            Assert.Same(entry, cache.GetOrCreate("avatar", new Texture2D(1, 1)));
            Assert.Same(entry, cache.Find("avatar"));
            GameObject user = new GameObject("user");
            Object.DontDestroyOnLoad(user);
            entry.AddUser(user);
            // Sixty frames pass while the entry has a user, so the update after them must keep it.
            EngineHost.RunFrames(60);
            cache.Update(Utilities.AppGlobals.RealtimeSinceStartup());
            Assert.Same(entry, cache.Find("avatar"));

            // Released: kept for a second more, then dropped and its texture destroyed.
            entry.RemoveUser(user);
            EngineHost.RunFrames(15);
            cache.Update(Utilities.AppGlobals.RealtimeSinceStartup());
            Assert.Same(entry, cache.Find("avatar"));
            // Fifteen frames after release the entry was still there; after these thirty more,
            // forty-five in all, it is gone.
            EngineHost.RunFrames(30);
            cache.Update(Utilities.AppGlobals.RealtimeSinceStartup());
            Assert.Null(cache.Find("avatar"));
            // The texture is destroyed at the end of a frame, and Unity's == reports a destroyed
            // object as null, so the check comes after one more frame.
            EngineHost.RunFrame();
            Assert.True(texture == null);
        }
    }
}
