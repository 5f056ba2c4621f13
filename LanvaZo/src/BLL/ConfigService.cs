/*
 * Lazily creates one shared ConfigService whose public Config field starts as a new Config.
 * DataService reads settings through GetInstance().Config.
 */
using LanvaZo.Model;

namespace LanvaZo.BLL
{
    /// <summary>
    /// 设置服务
    /// </summary>
    public class ConfigService
    {
        public Config Config;
        /// <summary>
        /// 结合设置文件读取
        /// </summary>
        private ConfigService()
        {
            Config = new Config();
        }

        /// <summary>
        /// 获得单件实例
        /// </summary>
        /// <returns></returns>
        public static ConfigService GetInstance()
        {
            // The first call creates the instance and later calls return the same one, so a change
            // to Config is seen by every caller.
            if (_instance == null)
            {
                _instance = new ConfigService();
            }
            return _instance;
        }

        private static ConfigService _instance;
    }
}
