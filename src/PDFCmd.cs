/*
 * Holds the command prefixes for the data logger's USB HID protocol as hexadecimal text, where
 * each pair of characters is one byte; for example, "68C01604" stands for the four bytes 68 C0 16
 * 04. Requests and their responses are kept as separate fields so that a caller can build a
 * request and then match the start of the device's reply against the response field. In most pairs
 * the response raises the second byte by one: C0 becomes C1, AA becomes AB, C2 becomes C3 and FA
 * becomes FB, while the third and fourth bytes stay the same. The RTCC check at 6838 and the
 * product key reads at 66 and 67 use the same text for request and response, so their prefix alone
 * cannot tell a reply from an echoed request. Every value is a public static field that is not
 * readonly, so an assignment anywhere changes the value for every later user in the process.
 */
namespace TorvaRix
{
    /// <summary>
    /// PDF Hid通讯指令
    /// </summary>
    public class PDFCmd
    {
        /// <summary>
        /// The constructor does nothing, and the class has no instance state, because every field
        /// is static; callers reach the fields through the type name, as in PDFCmd.QueryRequest,
        /// and creating an instance gives no separate copy of the command codes. The stop-record
        /// command has two forms, StopRecordRequest with C2 and NewStopRecordRequest with C0 10,
        /// and the code here does not pick between them for a given device.
        /// </summary>
        public PDFCmd()
        {

        }

        #region 温度校准
        /// <summary>
        /// 请求-校准点温度数据（漂移） 68C01604 
        /// </summary>
        public static string CalibrationTemperatureDataRequest = "68C01604";

        /// <summary>
        /// 响应-校准点温度数据（漂移） 68C11604
        /// </summary>
        public static string CalibrationTemperatureDataResponse = "68C11604";

        /// <summary>
        /// 请求-校准提醒 68C01603
        /// </summary>
        public static string CalibrationReminderRequest = "68C01603";

        /// <summary>
        /// 响应-校准提醒 68C11603
        /// </summary>
        public static string CalibrationReminderResponse = "68C11603";

        /// <summary>
        /// 请求-关闭设备电子校准（漂移测试） 68C01602
        /// </summary>
        public static string CloseCalibrationRequest = "68C01602";

        /// <summary>
        /// 响应-关闭设备电子校准（漂移测试） 68C11602
        /// </summary>
        public static string CloseCalibrationResponse = "68C11602";

        /// <summary>
        /// 请求-打开电子校准（漂移测试） 68C01601
        /// </summary>
        public static string OpenCalibrationRequest = "68C01601";

        /// <summary>
        /// 响应-打开电子校准（漂移测试） 68C11601
        /// </summary>
        public static string OpenCalibrationResponse = "68C11601";

        #endregion

        #region 温湿度计RTCC校准

        /// <summary> 请求--检查RTCC校准值 68 38 </summary>
        public static string CheckingRTCCRequest = "6838";

        /// <summary> 响应--检查RTCC校准值 68 38 </summary>
        public static string CheckingRTCCResponse = "6838";

        #endregion

        /// <summary>
        /// 写指令 3 个字节，依次代表写控制器、地址、数据
        /// </summary>
        public static string WriteRequest = "685572";

        /// <summary>
        /// 写指令返回 3 个字节，依次代表写控制器、地址、数据
        /// </summary>
        public static string WriteResponse = "685673";

        /// <summary>
        /// 读指令 3 个字节，依次代表读控制器、地址、长度。5 个字节依次代表读控制器、地址、长度、数据每个 byte 数据长度为 2
        /// </summary>
        public static string ReadRequest = "68AA31";

        /// <summary>
        /// 读指令返回 5 个字节，依次代表读控制器、地址、长度、数据每个 byte 数据长度为 2
        /// </summary>
        public static string ReadResponse = "68AB32";

        /// <summary>
        /// 实时温度及状态查询请求 68C0
        /// </summary>
        public static string QueryRequest = "68C0";

        /// <summary>
        /// 实时温度及状态查询响应 68C1
        /// </summary>
        public static string QueryResponse = "68C1";

        /// <summary>
        /// 请求 - 终止记录命令
        /// 1.68表示hid通讯指令
        /// 2.C2表示终止命令为05版本开始,之前版本为68 08 74
        /// 3.00 00 01 为本次通讯数据长度, 00 为帧序列号,01 为本次通讯消息编号
        /// 4.00 为固定值
        /// 5.01 为上次写入EEPROM 数据标记
        /// 6.00 为EEPROM段头数据,
        /// 7.01 为EEPROM段尾数据
        /// 8.00 为固定值 
        /// </summary>
        public static string StopRecordRequest = "68C200000100";

        /// <summary>
        /// 响应 - 终止记录命令
        /// 1.68表示hid通讯指令
        /// 2.C3表示终止命令基于AU9616
        /// 3.00 00 01 为本次通讯数据长度, 00 为帧序列号,01 为本次通讯消息编号
        /// 4.00 为固定值 
        /// </summary>
        public static string StopRecordResponse = "68C3000001";

        /// <summary>
        /// 请求 - 终止记录命令
        /// 1.68表示hid通讯指令
        /// 2.C010表示终止命令为新的
        /// 3.01 为本次通讯消息编号
        /// </summary>
        public static string NewStopRecordRequest = "68C01001";

        /// <summary>
        /// 终止记录命令
        /// 1.68表示hid通讯指令
        /// 2.C1 10 表示终止命令响应命令
        /// 3.01 为本次通讯消息编号
        /// </summary>
        public static string NewStopRecordResponse = "68C11001";

        /// <summary>
        /// 请求 - 配置信息 68 C0 17 01
        /// </summary>
        public static string CfgFileConfigRequest = "68C01701";

        /// <summary>
        /// 响应 - 配置信息 68 C1 17 01
        /// </summary>
        public static string CfgFileConfigResponse = "68C11701";


        /// <summary>
        /// 请求 - 检查配置文件疑似 68 C0 18 01
        /// </summary>
        public static string CfgFileConfigCheckRequest = "68C01801";

        /// <summary>
        /// 响应 - 检查配置文件疑似 68 C1 18 01
        /// </summary>
        public static string CfgFileConfigCheckResponse = "68C11801";

        /// <summary>
        /// 请求 - 恢复出厂设置  写入成功后，需要重启接口和设备 8小时后复位
        /// </summary>
        public static string FactoryInitRequest = "68FA72";

        /// <summary>
        /// 响应 - 恢复出厂设置 68 FB 73
        /// </summary>
        public static string FactoryInitResponse = "68FB73";

        /// <summary>
        /// 请求 - 检查RTCC校准值 68 c0 12 01
        /// </summary>
        public static string NewCheckingRTCCRequest = "68C01201";

        /// <summary>
        /// 响应 - 检查RTCC校准值 68 c1 12 01
        /// </summary>
        public static string NewCheckingRTCCResponse = "68C11201";

        /// <summary>
        /// 请求 - 设置配置文件 68 c0 14 01
        /// </summary>
        public static string ConfigurationRequest = "68C01401";

        /// <summary>
        /// 响应 - 设置配置文件 68 c1 14 01
        /// </summary>
        public static string ConfigurationResponse = "68C11401";

        /// <summary>
        /// 读湿度产品密钥 67
        /// </summary>
        public static string ReadRHValueRequest = "67";
        /// <summary>
        /// 读湿度产品密钥 67
        /// </summary>
        public static string ReadRHValueResponse = "67";

        /// <summary>
        /// 读温度产品密钥 66
        /// </summary>
        public static string ReadTempValueRequest = "66";
        /// <summary>
        /// 读温度产品密钥 66
        /// </summary>
        public static string ReadTempValueResponse = "66";

    }
}
