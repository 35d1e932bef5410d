// Stand-in for Android.Content.ISharedPreferences and its editor (Mono.Android).
namespace Android.Content
{
    public interface ISharedPreferences
    {
        /// <summary>
        /// Android also reads non-string types.
        /// </summary>
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }
}
