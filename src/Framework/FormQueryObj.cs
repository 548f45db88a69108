/*
 * A serializable holder for one query condition: four strings and a checked flag, with no logic of
 * its own.
 */
using System;

namespace Garravik.Framework
{
    /// <summary>
    /// 查询条件对象(messys06d2)
    /// </summary>
    [Serializable]
    public class FormQueryObj
    {
        public string Qulnk { get; set; }
        public string Qufld { get; set; }
        public string Qurem { get; set; }
        public string Quval { get; set; }
        public bool Quchk { get; set; }
    }
}
