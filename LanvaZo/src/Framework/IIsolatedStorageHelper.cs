namespace LanvaZo.Framework
{
    public interface IIsolatedStorageHelper
    {
        /// <summary>
        /// Values are stored and read back as object, so callers cast on read.
        /// </summary>
        void SetSetting(string key, object value);

        object GetSetting(string key);
    }
}
