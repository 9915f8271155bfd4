/*
 * Maps '/'-separated hierarchical keys onto a flat IKeyValueStorage. Each parent key keeps a
 * companion entry "<parent>_items" holding its child segment names separated by spaces. SaveString
 * extends that list, Delete trims it and GetSubKeys reads it. Every public method holds one static
 * lock shared by all instances. C# locks are reentrant, so the nested calls from DeleteAll and
 * SaveString into Delete and GetSubKeys do not block. Each write ends with keyStorage.Save().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage.KeyValueStorage;
using Caliburn.Micro;

namespace Sydenor.Backend.Storage
{
    public class KeyValueStorageManager : IStorageManager
    {
        static object keyLockObject = new object();

        IKeyValueStorage keyStorage;

        public KeyValueStorageManager(IKeyValueStorage keyValueStorage = null)
        {
            if(keyValueStorage == null)
                keyStorage = IoC.Get<IKeyValueStorage>();
            else keyStorage = keyValueStorage;
        }

        /// <summary>
        /// Removes the key from its direct parent's index, then deletes its value and its own
        /// index; entries below it are left in place.
        /// </summary>
        public void Delete(string key)
        {
            lock (keyLockObject)
            {
                var keyParts = key.Split('/');
                if (keyParts.Length > 1)
                {
                    string parentKey = string.Join("/", keyParts, 0, keyParts.Length - 1);
                    var subKeysList = new List<string>(GetSubKeys(parentKey, false));
                    subKeysList.Remove(keyParts[keyParts.Length - 1]);
                    keyStorage.SetString(parentKey + "_items", String.Join(" ", subKeysList));
                }

                keyStorage.DeleteKey(key);
                keyStorage.DeleteKey(key + "_items");
                keyStorage.Save();
            }
        }

        public void DeleteAll(string key)
        {
            lock (keyLockObject)
            {
                // ToArray snapshots the names before the recursive deletes start changing the
                // indexes.
                foreach (var subKey in GetSubKeys(key, true).ToArray())
                {
                    DeleteAll(string.Join("/", key, subKey));
                }
                Delete(key);
            }
        }

        /// <summary>
        /// Returns the first index from 1 upward whose formatted key is absent. For example, with
        /// format i =&gt; "a/" + i and keys a/1 and a/2 present, the result is 3.
        /// </summary>
        public int FindNewKey(Func<int, string> format)
        {
            lock (keyLockObject)
            {
                var idx = 0;
                string key = null;
                do
                {
                    idx++;
                    key = format(idx);
                }
                while (keyStorage.HasKey(key));

                return idx;
            }
        }

        /// <summary>
        /// With searchLeaves set, the names of descendants are appended after the direct children
        /// as bare segment names, not as paths. A key without an index yields an empty array.
        /// </summary>
        public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
        {
            lock (keyLockObject)
            {
                if (keyStorage.HasKey(key + "_items"))
                {
                    var subKeys = keyStorage.GetString(key + "_items").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    List<string> subKeyList = new List<string>(subKeys);
                    if (searchLeaves)
                    {
                        foreach (var subKey in subKeys)
                        {
                            subKeyList.AddRange(GetSubKeys(string.Join("/", key, subKey), searchLeaves));
                        }
                    }
                    return subKeyList;
                }
                else return new string[0];
            }
        }

        public string LoadString(string key)
        {
            lock (keyLockObject)
            {
                if (keyStorage.HasKey(key))
                {
                    return keyStorage.GetString(key);
                }
                else return null;
            }
        }

        public void MoveError(string key)
        {
            Delete(key);
        }

        /// <summary>
        /// For "users/5/profile", i = 2 adds "profile" to "users/5_items" and i = 1 adds "5" to
        /// "users_items"; the first segment is indexed nowhere. Segment names must not contain
        /// spaces, because the index is split on them.
        /// </summary>
        public void SaveString(string key, string str)
        {
            lock (keyLockObject)
            {
                var keyParts = key.Split('/');

                for (int i = keyParts.Length - 1; i > 0; i--)
                {
                    string parentKey = String.Join("/", keyParts, 0, i);
                    var subKeysList = new List<string>(GetSubKeys(parentKey, false));
                    if (!subKeysList.Contains(keyParts[i]))
                    {
                        subKeysList.Add(keyParts[i]);
                        keyStorage.SetString(parentKey + "_items", String.Join(" ", subKeysList));
                    }
                }
                keyStorage.SetString(key, str);

                keyStorage.Save();
            }
        }
    }
}
