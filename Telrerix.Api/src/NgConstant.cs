/*
 * Shared string constants. Most are identifier strings wrapped in underscores, along with a
 * template file extension and two arrow symbols.
 */
namespace Telrerix.Api
{
    public class NgConstant
    {
        public const string SystemLanguage = "_sys_language_";

        public const string LIS_PORT = "_lis_port_";

        public const string LISAutoStart = "_lis_auto_start_";

        public const string AutoMathAfterEdit = "_auto_math_";

        public const string ConnectState = "_lis_link_state_";

        public const string RepeatReception = "_lis_repeat_";

        /// <summary>
        /// Unlike the others, this is static readonly rather than const, so assemblies compiled
        /// against it read the value at run time instead of embedding it.
        /// </summary>
        public static readonly string TemplateSuffix = ".tpf";

        public const string Gender = "_gender_";

        public const string SampleType = "_sample_type_";

        public const string ImagePath = "_image_path_";

        public const string Inspector = "_Inspector_";

        public const string Doctor = "_Doctor_";

        public const string HospitalName = "_HospitalName_";
        public const string HospitalPhone = "_HospitalPhone_";
        public const string HospitalAddress = "_HospitalAddress_";

        public const string SelectedFolderPath = "_sfp_";

        public const string ReportTitle = "_report_title_";

        public const string ReportRemark = "_report_remark_";

        public const string SortType = "_SortType_";

        /// <summary>
        /// Up and down arrow characters, held as one-character strings.
        /// </summary>
        public const string Upward = "↑";

        public const string Downward = "↓";

    }
}
