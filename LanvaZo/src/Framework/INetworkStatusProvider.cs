namespace LanvaZo.Framework
{
    public interface INetworkStatusProvider
    {
        /// <summary>
        /// When this is false, WebClientMaker calls the failure callback at once and sends nothing.
        /// </summary>
        bool IsConnected { get; }
    }
}
