namespace GarvaNor
{
    /// <summary>
    /// 全局变量.
    /// </summary>
    class GlobalVar
    {
        /// <summary>
        /// 超时TimeoutOccured.
        /// </summary>
        public const string timeoutOccurredString = "Timeout occured.";

        /// <summary>
        /// 连接失败.
        /// </summary>
        public const string connectionFailedString = "Failed to connect to device.";

        /// <summary>
        /// 用戶終止.
        /// </summary>
        public const string userTerminatedCommunicationString = "User terminated the communication.";

        /// <summary>
        /// 超過最大重試.
        /// </summary>
        public const string maxRetryCountReachedString = "Max number of retries reached.";
    }
}
