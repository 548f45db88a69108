using System;

namespace IRemoteObject
{
    /// <summary>
    /// 远程工厂接口: 应用服务器在 tcp://HOST:8866/ApFactory 发布
    /// </summary>
    public interface IFactory
    {
        /// <summary>
        /// 创建实现指定接口的对象(数据库代理类)
        /// </summary>
        object CreateInstance(Type type, object[] args);

        /// <summary>
        /// 创建指定程序集中实现指定类型的对象
        /// </summary>
        object CreateInstance(string assemblyName, Type type, params object[] args);
    }
}
