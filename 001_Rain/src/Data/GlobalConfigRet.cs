using System;

namespace Rain.Data
{
    /// <summary>
    /// Reply of /api/ppt_global_config/*: a setting's value and when it was last changed.
    /// </summary>
    public class GlobalConfigRet<T>
    {
        public DateTime modify_time { get; set; }

        public T data { get; set; }
    }
}
