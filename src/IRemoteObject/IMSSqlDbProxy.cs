namespace IRemoteObject
{
    /// <summary>
    /// SQL Server 数据库代理接口
    /// </summary>
    public interface IMSSqlDbProxy : IDatabaseProxy
    {
    }
}
