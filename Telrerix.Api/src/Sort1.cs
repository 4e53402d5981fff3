/*
 * Orders objects exposing a Tag by a fixed rank table of test item codes, through one shared
 * comparer instance. Compare looks up both ranks with getNum, unknown tags rank last, and ties
 * fall back to comparing the Tag strings.
 */
using System;
using System.Collections.Generic;


namespace Telrerix.Api
{
    public sealed class Sort1 : IComparer<ICompareObject>
    {
        /// <summary>
        ///  线程安全的单例模式
        /// </summary>
        #region 单例模式
        /// <summary>
        /// 存储排序
        /// </summary>
        private Dictionary<string, int> _sortMap = new Dictionary<string, int>();


        /// <summary>
        /// ExecutionAndPublication runs the constructor at most once even when several threads read
        /// Instance first, so the table is filled once.
        /// </summary>
        private static readonly Lazy<Sort1> _lazyInstance = new Lazy<Sort1>(
          () => new Sort1(),
          System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static Sort1 Instance => _lazyInstance.Value;

        /// <summary>
        /// Keys are matched case-sensitively with the dictionary's default comparer, so "ca" does
        /// not match "Ca"; adding a duplicate key would throw during construction.
        /// </summary>
        private Sort1()
        {
            //检测项目
            _sortMap.Add("GLU", 1);    // 葡萄糖
            _sortMap.Add("BUN", 2);    // 尿素氮
            _sortMap.Add("CRE", 3);    // 肌酐
            _sortMap.Add("BUN/CRE", 4);    // 尿素氮/肌酐
            _sortMap.Add("PHOS", 5);   //磷
            _sortMap.Add("Ca", 6);    //钙
            _sortMap.Add("Na", 7);   // 钠
            _sortMap.Add("K", 8);    //钾
            _sortMap.Add("Na/K", 9);   // 钠/钾
            _sortMap.Add("Cl", 10);  //氯
            _sortMap.Add("Mg", 11);  //镁
            _sortMap.Add("CO2", 12); //醈含量
            _sortMap.Add("TP", 13);  //总蛋白
            _sortMap.Add("ALB", 14); // 白蛋白
            _sortMap.Add("GLOB", 15);  // 球蛋白
            _sortMap.Add("A/G", 16);  //白球蛋白比值
            _sortMap.Add("ALT", 17); //谷丙转氨酶
            _sortMap.Add("AST", 18);  // 谷草转氨酶
            _sortMap.Add("AST/ALT", 19);  //谷草/谷丙转氨酶值
            _sortMap.Add("ALP", 20);  //碱性磷酸酶
            _sortMap.Add("GGT", 21); //谷氨酰胺转肽酶
            _sortMap.Add("TBA", 22);  // 总胆汁酸
            _sortMap.Add("TBIL", 23);  //总胆红素
            _sortMap.Add("DBIL", 24);  // 直接胆红素
            _sortMap.Add("IBIL", 25);  // 间接胆红素
            _sortMap.Add("TG", 26);  //甘油三酯
            _sortMap.Add("TCH", 27);   //总胆固醇
            _sortMap.Add("LDH", 28);  //乳酸脱氢酶
            _sortMap.Add("CK", 29);  //肌酸激酶
            _sortMap.Add("CRP", 30);  //C-反应蛋白
            _sortMap.Add("AMY", 31);  //淀粉酶
            _sortMap.Add("LPS", 32);  //脂肪酶
            _sortMap.Add("UA", 33); // 尿酸
            _sortMap.Add("FRU", 34);  //果糖胺
        }
        #endregion

        /// <summary>
        /// A missing key or a null argument raises an exception that is caught and turned into 999,
        /// which ranks after every listed code.
        /// </summary>
        public int getNum(string arg)
        {
            int result = 0;
            try
            {
                result = _sortMap[arg];
            }
            catch
            {
                result = 999;
            }
            return result;
        }


        /// <summary>
        /// Example: "K" (8) against "Na" (7) returns 1, so Na comes first; two unlisted tags "ZZ"
        /// and "AB" both get 999 and are then ordered by string comparison, putting "AB" first.
        /// </summary>
        public int Compare(ICompareObject x, ICompareObject y)
        {
            int numX = getNum(x.Tag);
            int numY = getNum(y.Tag);

            // 按照 numX 的大小进行排序
            if (numX < numY)
            {
                return -1;
            }
            else if (numX > numY)
            {
                return 1;
            }
            else
            {
                // 如果 numX 相等，则按照 Tag 的大小进行排序
                return x.Tag.CompareTo(y.Tag);
            }

        }
    }
}
