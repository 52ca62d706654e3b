/*
 * Keeps one shared instance per Guid with a reference count and defers reclaiming it until the
 * last reference is released. GetOrCreate builds an instance only when none is stored, while
 * AddReference and ReleaseReference adjust a per-id count with lock-free updates. Reclaim runs the
 * callback at once when no references are held; otherwise it sets a pending flag that the final
 * ReleaseReference consumes. The three dictionaries change separately, so each step rechecks or
 * removes entries instead of assuming they agree.
 */
using System;
using System.Collections.Concurrent;

namespace WebContent.Client
{
    /// <summary>
    /// Thread-safe ownership registry for WebView2 instances shared by multiple XProtect overlay items.
    ///
    /// The MIP dispatcher can invoke item creation/title/config-change callbacks while the item owner
    /// concurrently disposes the plugin. Plain dictionaries/counters are unsafe under that overlap.
    /// </summary>
    public class BrowserRegistry<T> where T : class
    {
        private readonly ConcurrentDictionary<Guid, T> _instances = new ConcurrentDictionary<Guid, T>();
        private readonly ConcurrentDictionary<Guid, int> _references = new ConcurrentDictionary<Guid, int>();
        /// <summary>
        /// Ids whose reclaim was requested while references were still held; the byte value is
        /// unused.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _reclaimPending = new ConcurrentDictionary<Guid, byte>();

        public int Count
        {
            get { return _instances.Count; }
        }

        public bool IsTracked(Guid id)
        {
            return _instances.ContainsKey(id);
        }

        public bool TryGet(Guid id, out T instance)
        {
            return _instances.TryGetValue(id, out instance);
        }

        public T GetOrCreate(Guid id, Func<Guid, T> factory)
        {
            if (_instances.TryGetValue(id, out var existing))
            {
                return existing;
            }

            // The factory runs outside any lock, so two callers racing on one id can each build an
            // instance; only the TryAdd winner's is stored, and the loser disposes its own if it
            // is IDisposable.
            var created = factory(id);
            if (_instances.TryAdd(id, created))
            {
                return created;
            }

            (created as IDisposable)?.Dispose();
            return _instances[id];
        }

        public int AddReference(Guid id)
        {
            // A new reference cancels any pending reclaim, so the instance stays alive once
            // another item takes it.
            _reclaimPending.TryRemove(id, out _);
            return _references.AddOrUpdate(id, 1, (_, count) => count + 1);
        }

        public int GetReferenceCount(Guid id)
        {
            return _references.TryGetValue(id, out var count) ? count : 0;
        }

        public int ReleaseReference(Guid id, Action<T> onReclaim)
        {
            while (true)
            {
                if (!_references.TryGetValue(id, out var current))
                {
                    return 0;
                }

                if (current <= 1)
                {
                    // Removal fails if another thread removed the count after it was read; the
                    // loop then rereads.
                    if (!_references.TryRemove(id, out _))
                    {
                        continue;
                    }

                    if (_reclaimPending.TryRemove(id, out _))
                    {
                        ReclaimNow(id, onReclaim);
                    }
                    return 0;
                }

                // Compare-and-swap that retries if the count changed since it was read, e.g. 3
                // becomes 2 and 2 is returned.
                if (_references.TryUpdate(id, current - 1, current))
                {
                    return current - 1;
                }
            }
        }

        /// <summary>
        /// Example: with count 2, Reclaim only sets the flag; the first release returns 1, and the
        /// second removes the count, finds the flag and reclaims.
        /// </summary>
        public void Reclaim(Guid id, Action<T> onReclaim)
        {
            if (GetReferenceCount(id) > 0)
            {
                _reclaimPending.TryAdd(id, 0);
                // A last release between the read and the flag saw no pending reclaim, so the
                // reclaim happens here instead.
                if (GetReferenceCount(id) == 0 && _reclaimPending.TryRemove(id, out _))
                {
                    ReclaimNow(id, onReclaim);
                }
                return;
            }

            ReclaimNow(id, onReclaim);
        }

        public void RemoveTracking(Guid id)
        {
            _instances.TryRemove(id, out _);
            _references.TryRemove(id, out _);
            _reclaimPending.TryRemove(id, out _);
        }

        private void ReclaimNow(Guid id, Action<T> onReclaim)
        {
            _reclaimPending.TryRemove(id, out _);
            // Only the caller that removes the instance runs onReclaim, so the callback fires once
            // per stored instance.
            if (_instances.TryRemove(id, out var instance))
            {
                _references.TryRemove(id, out _);
                onReclaim?.Invoke(instance);
            }
        }
    }
}
