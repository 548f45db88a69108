/*
 * Builds an equality condition from two parallel comma lists and appends it to a SQL string,
 * either as a new where clause or as an and-joined group.
 */
namespace Garravik.Framework
{
    /// <summary>
    /// SQL 条件组合
    /// </summary>
    public class ValidateUtil
    {
        /// <summary>
        /// 按关键字与值组合条件 k1='v1' and k2='v2',个数不同时为空,再接到sql后
        /// </summary>
        public static string SqlAddWhere(string sql, string keyList, string values)
        {
            string where = "";
            string[] keys = keyList.Split(',');
            string[] vals = values.Split(',');
            if (keys.Length == vals.Length)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    where += (i == 0 ? "" : " and ") + keys[i] + "='" + vals[i].Replace("'", "''") + "'";
                }
            }
            // With no sql, the bare condition is returned; with no condition, the sql is returned
            // unchanged.
            if (string.IsNullOrEmpty(sql) || where.Length == 0)
            {
                return string.IsNullOrEmpty(sql) ? where : sql;
            }
            // SqlAddWhere("select * from t", "a,b", "1,2") gives "select * from t where a='1' and
            // b='2'".
            return sql.ToLower().IndexOf(" where ") > 0 ? sql + " and (" + where + ")" : sql + " where " + where;
        }
    }
}
