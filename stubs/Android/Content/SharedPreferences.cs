// Stand-in for Android's shared preferences (Mono.Android): values kept in memory; an edit takes
// effect on Apply.
using System.Collections.Generic;

namespace Android.Content
{
    class SharedPreferences : ISharedPreferences
    {
        readonly Dictionary<string, string> mValues = new Dictionary<string, string>();

        public string GetString(string key, string defValue)
        {
            lock (mValues)
            {
                string value;
                return mValues.TryGetValue(key, out value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences mPreferences;
            readonly Dictionary<string, string> mChanges = new Dictionary<string, string>();

            public Editor(SharedPreferences preferences)
            {
                mPreferences = preferences;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // Keeps null here, so GetString gives null; Android removes the key, so defValue
                // comes back.
                mChanges[key] = value;
                return this;
            }

            public void Apply()
            {
                // Memory only; Android also saves to disk.
                lock (mPreferences.mValues)
                {
                    foreach (var change in mChanges)
                        mPreferences.mValues[change.Key] = change.Value;
                }
            }
        }
    }
}
