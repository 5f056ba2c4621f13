namespace LanvaZo.Framework
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;

    /// <summary>
    /// Thin wrapper over the application's isolated storage: key-value settings, text files and
    /// directories.
    /// </summary>
    public class IsolatedStorageHelper : IIsolatedStorageHelper
    {
        /// <summary>
        ///     Settings
        /// </summary>
        private IsolatedStorageSettings Settings
        {
            get
            {
                try
                {
                    return IsolatedStorageSettings.ApplicationSettings;
                }
                catch
                {
                    return IsolatedStorageSettings.ApplicationSettings;
                }
            }
        }


        /// <summary>
        ///     set value in isolated storage
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        public void SetSetting(string key, object value)
        {
            // Save is called after every write, so each setting reaches disk at once rather than
            // at app exit.
            Settings[key] = value;
            Settings.Save();
        }

        /// <summary>
        ///     get value from isolated storage
        /// </summary>
        /// <param name="key">key</param>
        public object GetSetting(string key)
        {
            // A missing key gives null, so callers cannot tell a missing key from a stored null.
            if (!Settings.Contains(key))
            {
                return null;
            }

            return Settings[key];
        }

        /// <summary>
        ///     This method creates a file in the application's IsolatedStorageFile.
        /// </summary>
        /// <param name="fileName">The filename of the file</param>
        /// <param name="content">The content of the file</param>
        /// <param name="overwrite">Indicator to overwrite existing files</param>
        public void CreateFileWithContent(string fileName, string content, bool overwrite)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // An existing file is left untouched unless overwrite is true; FileMode.Create
            // truncates it when rewritten.
            if (!store.FileExists(fileName) || overwrite)
            {
                using (StreamWriter streamWriter = new StreamWriter(new IsolatedStorageFileStream(fileName, FileMode.Create,
                    FileAccess.Write, store)))
                {
                    streamWriter.Write(content);
                    streamWriter.Close();
                }
            }
        }

        /// <summary>
        ///     Checks if the file exists in storage
        /// </summary>
        /// <param name="fileName">the filename</param>
        public bool FileExists(string fileName)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            return store.FileExists(fileName);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileName"></param>
        public void DeleteFile(string fileName)
        {
            // Deleting a file that does not exist is a no-op instead of an error.
            if (FileExists(fileName))
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                store.DeleteFile(fileName);
            }
        }

        /// <summary>
        /// 删除整个独立存储
        /// </summary>
        public void Remove()
        {
            // Removes the whole store for this app, including all settings and files, not just one
            // folder.
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            store.Remove();
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="directoryName"></param>
        public void CreateDirectory(string directoryName)
        {
            try
            {
                IsolatedStorageFile isof = IsolatedStorageFile.GetUserStoreForApplication();
                // Null or empty names and existing directories are skipped, so this can be called
                // before every save.
                if (!string.IsNullOrEmpty(directoryName) && !isof.DirectoryExists(directoryName))
                {
                    isof.CreateDirectory(directoryName);
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// 判断目录是否存在
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public bool DirectoryExists(string directoryName)
        {
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            return isoFile.DirectoryExists(directoryName);
        }
    }
}
