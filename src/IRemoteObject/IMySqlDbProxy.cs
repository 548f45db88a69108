namespace IRemoteObject
{
    /// <summary>
    /// MySql 数据库代理接口
    /// </summary>
    public interface IMySqlDbProxy : IDatabaseProxy
    {
    }
}
