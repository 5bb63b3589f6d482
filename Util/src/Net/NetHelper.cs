/*
 * Holds one static protocol factory that decodes messages from streams and encodes them into
 * streams; factory must be assigned before Decode or Encode, or a null reference is thrown.
 */
using Util;

namespace Net
{
    //协议工厂
    //解析类转换数据
    //帧转消息
    public class NetHelper
    {
        //协议工厂实现IProtoFactory
        static IProtoFactory m_factory;

        public static IProtoFactory factory
        {
            get { return m_factory; }
            set { m_factory = value; }
        }

        //解码协议
        public static object Decode(IStream ms)
        {
            return factory.Decode(ms);
        }

        //编码协议
        public static void Encode(object proto, IStream ms)
        {
            factory.Encode(proto, ms);
        }
    }
}
