/*
 * Keeps up to a fixed number of AudioClips keyed by file path and evicts the least recently used
 * one. A dictionary finds each path's linked-list node directly, and the list order records
 * recency: the front is the newest entry and the back is the next to go. TryGet moves a hit to the
 * front. Add evicts from the back when the cache is full and destroys the evicted clip.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALVATOR.Audio
{
    public class AudioClipCache
    {
        private class CacheItem
        {
            public string Path;
            public AudioClip Clip;
        }

        private readonly int _maxSize;
        private readonly Dictionary<string, LinkedListNode<CacheItem>> _cacheMap = new();
        private readonly LinkedList<CacheItem> _lruList = new();

        public AudioClipCache(int maxSize)
        {
            _maxSize = maxSize;
        }

        public bool TryGet(string path, out AudioClip clip)
        {
            if (_cacheMap.TryGetValue(path, out var node))
            {
                _lruList.Remove(node);
                _lruList.AddFirst(node);
                clip = node.Value.Clip;
                return true;
            }

            clip = null;
            return false;
        }

        public void Add(string path, AudioClip clip)
        {
            // A path already in the cache is left as it is, and its recency is not refreshed.
            if (_cacheMap.ContainsKey(path))return;

            if (_cacheMap.Count >= _maxSize)
            {
                var lastNode = _lruList.Last;
                _lruList.RemoveLast();
                _cacheMap.Remove(lastNode.Value.Path);
                Object.Destroy(lastNode.Value.Clip);
            }

            var item = new CacheItem { Path = path, Clip = clip };
            var newNode = new LinkedListNode<CacheItem>(item);
            _lruList.AddFirst(newNode);
            _cacheMap[path] = newNode;
        }
    }
}
