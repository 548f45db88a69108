/*
 * Carries one stored-procedure parameter, filled only by its constructor.
 */
using System;
using System.Data;

namespace DbCommon
{
    /// <summary>
    /// 存储过程参数: 类型、方向、名称、值;输出参数的值为其长度
    /// </summary>
    [Serializable]
    public class StoreProcedureParameter
    {
        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public int Size { get; set; }

        public StoreProcedureParameter(DbType dbType, ParameterDirection direction, string name, object value)
        {
            DbType = dbType;
            Direction = direction;
            Name = name;
            // An int given for an Output parameter becomes Size and leaves Value null, so (String,
            // Output, "msg", 200) reserves 200. Every other combination, InputOutput included,
            // stores the argument as Value and leaves Size at 0.
            if (direction == ParameterDirection.Output && value is int)
            {
                Size = (int)value;
            }
            else
            {
                Value = value;
            }
        }
    }
}
