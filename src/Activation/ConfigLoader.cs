namespace Activation
{
    /// <summary>
    /// 运行时的授权状态
    /// </summary>
    static class ConfigLoader
    {
        /// <summary>
        /// 本次运行的会话数据
        /// </summary>
        public static class Session
        {
            /// <summary>
            /// 授权结果：1 未授权，负数为通过校验的轮次
            /// </summary>
            public static int rx;
            /// <summary>
            /// 注册表里的授权码
            /// </summary>
            public static string ry;
            /// <summary>
            /// 授权码中的日期部分
            /// </summary>
            public static string rz;
            /// <summary>
            /// 授权密钥
            /// </summary>
            public static string sa;
            /// <summary>
            /// 机器码
            /// </summary>
            public static string sb;
            /// <summary>
            /// 今天的日期 yyyyMMdd
            /// </summary>
            public static string sc;
        }
    }
}
