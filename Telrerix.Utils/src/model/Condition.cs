namespace Telrerix.Utils.model
{
    public class Condition
    {
        /// <summary>
        /// 对表的列名
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// between(不支持), eq, neq, ge , le ,gt ,lt
        /// </summary>
        public string Con { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Val { get; set; }
    }


    public class SelectItem
    {
        /// <summary>
        /// 对表的列名
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 值,逗号隔开
        /// </summary>
        public string Values { get; set; }
    }
}
