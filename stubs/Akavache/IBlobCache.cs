// Stand-in for Akavache's IBlobCache and its object extensions (GetObject / InsertObject).
using System;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// A key/value store of JSON objects. Every call does its work at call time and returns an
    /// already completed result: awaiting or subscribing never posts to a SynchronizationContext.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>Reads a fresh copy of the value; a missing or expired key fails with KeyNotFoundException.</summary>
        CacheObservable<T> GetObject<T>(string key);

        /// <summary>Writes the value now, whether or not the result is awaited.</summary>
        CacheObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);

        /// <summary>Writes the value now; it expires after the given time.</summary>
        CacheObservable<Unit> InsertObject<T>(string key, T value, TimeSpan expiration);
    }
}
