// 占位：隐藏字符串的解码器不在源码中，Decode 原样返回传入的文本，不做任何解码。
namespace Activation
{
    /// <summary>
    /// 字符串解码（占位，原样返回）
    /// </summary>
    static class StringDecoder
    {
        /// <summary>
        /// 返回传入的文本，不做改动
        /// </summary>
        public static string Decode(string text)
        {
            return text;
        }
    }
}
