namespace IRemoteObject
{
    /// <summary>
    /// Oracle 数据库代理接口
    /// </summary>
    public interface IOracleDbProxy : IDatabaseProxy
    {
    }
}
