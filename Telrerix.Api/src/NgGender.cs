/*
 * Holds a single text property with no further logic.
 */
namespace Telrerix.Api
{
    public class NgGender
    {
        #region Property
        /// <summary>
        /// 显示文本
        /// </summary>
        public string Text { get; set; }

        #endregion
    }
}
