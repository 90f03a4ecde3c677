/*
 * Keeps a typed setting in PlayerPrefs behind a small accessor. Each accessor subclass reads and
 * writes one value type. GenericSetting loads the value once, on first read, from storage or else
 * from the default, and then serves the cached copy. Writes go to storage and raise onValueChanged
 * only when the value differs from the cache. BoolSetting binds this to bool through PlayerPrefsX.
 */
using System;
using UnityEngine;

namespace PlayerPrefsUtil
{
    public abstract class PlayerPrefsXAccessor<T>
    {
        public abstract T Get(string key);
        public abstract void Set(string key, T value);
        
        public bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }
    }
    
    public class GenericSetting<T, ACCESSOR> where T : struct where ACCESSOR : PlayerPrefsXAccessor <T>, new() 
    {
        public event Action<T> onValueChanged;
        /// <summary>
        /// This stays null until the first read or write.
        /// </summary>
        T? dataValue;
        T defaultValue;
        string key;
        ACCESSOR accessor = new ACCESSOR();

        public GenericSetting (string key, T defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
        }
        
        /// <summary>
        /// Lets callers push the current value to listeners without a change, loading it first if
        /// needed.
        /// </summary>
        public void FireCallbacks()
        {
            onValueChanged?.Invoke(IsEnabled);
        }
        
        public void Set (T value)
        {
            Data = value;
        }

        public T IsEnabled
        {
            get
            {
                return Data;
            }
        }
        
        T Data
        {
            get
            {
                if (!dataValue.HasValue)
                {
                    if (accessor.HasKey(key))
                    {
                        dataValue = accessor.Get (key);
                    }
                    else
                    {
                        dataValue = defaultValue;
                    }
                }
                return dataValue.Value;
            }
            set
            {
                // Nullable Equals is false while nothing is cached, so a Set before any read
                // always writes and fires. For example, with true stored, Set(true) still calls
                // back. After a load, equal values are skipped.
                if(!dataValue.Equals(value))
                {
                    accessor.Set(key, value);
                    dataValue = value;
                
                    FireCallbacks();
                }
            }
        }
    }

    public class PlayerPrefsXBool : PlayerPrefsXAccessor<bool> {
        public override bool Get(string key)
        {
            return PlayerPrefsX.GetBool(key);
        }

        public override void Set(string key, bool v)
        {
            PlayerPrefsX.SetBool(key, v);
        }
    }
    
    public class BoolSetting : GenericSetting<bool, PlayerPrefsXBool>
    {
        public BoolSetting (string key, bool defaultValue) : base(key, defaultValue) {}
    }
}
