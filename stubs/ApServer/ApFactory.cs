// Stand-in for the application server's factory: hands out database proxies that run on MariaDB.
using System;
using System.Linq;
using System.Reflection;
using ApServerProvider;
using Common;
using IRemoteObject;

namespace ApServer
{
    /// <summary>
    /// 远程工厂: 按接口创建数据库代理类
    /// </summary>
    public class ApFactory : MarshalByRefObject, IFactory
    {
        public ApFactory(string connection)
        {
            DbProxy.ConnectionString = connection;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public object CreateInstance(Type type, object[] args)
        {
            RemotingProxy.DatabaseTypes dbType = RemotingProxy.DatabaseTypes.MSSql;
            if (type == typeof(IOracleDbProxy))
            {
                dbType = RemotingProxy.DatabaseTypes.Oracle;
            }
            else if (type == typeof(IMySqlDbProxy))
            {
                dbType = RemotingProxy.DatabaseTypes.MySql;
            }
            else if (type != typeof(IMSSqlDbProxy) && type != typeof(IDatabaseProxy))
            {
                throw new ArgumentException("No database proxy for " + type);
            }
            return new DbProxy((PCInformation)args[0], dbType);
        }

        public object CreateInstance(string assemblyName, Type type, params object[] args)
        {
            Type impl = Assembly.Load(assemblyName).GetTypes()
                .First(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t));
            return Activator.CreateInstance(impl, args);
        }
    }
}
