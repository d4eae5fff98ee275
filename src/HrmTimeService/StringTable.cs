/*
 * Two static classes map integer offsets to constant values: StringTable to strings, EmbeddedData
 * to 32-bit integers and to doubles, each held in its own read-only dictionary that the type
 * initializer fills once. A caller asks for a value by offset and gets back exactly what the
 * initializer stored. Nothing is computed, and the tables are never written after initialization.
 * The strings include SQL filter and query text, parameter and column names, job codes and the
 * Vietnamese log and mail texts, among them the RESULT1 success texts that the tests in this
 * document compare against.
 */
using System.Collections.Generic;

namespace HrmTimeService
{
    // The literals of CalculateTimekeeping, kept by offset.
    internal static class StringTable
    {
        /// <summary>
        /// Keys are sparse positions, not indexes, and each key must be unique. A repeated key
        /// makes the collection initializer throw ArgumentException, and every later use of
        /// StringTable would then fail with TypeInitializationException. Values may repeat, as
        /// "\r\n" does under 1086 and 2962.
        /// </summary>
        private static readonly Dictionary<int, string> values = new Dictionary<int, string>
        {
            { 370, "ISNULL(IS_ACTIVE, 0) = 1 AND REPORT_TIME IS NOT NULL" },
            { 506, ";" },
            { 509, "," },
            { 715, "Bắt đầu gửi email từ " },
            { 758, " - " },
            { 786, "Không có lỗi" },
            { 811, "NOTIFICATION_REPORT_EMAIL thành công" },
            { 884, "TimeCalculate --> NOTIFICATION_REPORT_EMAIL --> " },
            { 1042, "Input new SN: " },
            { 1071, " - ID: " },
            { 1086, "\r\n" },
            { 1091, "Auto sync " },
            { 1112, "Đồng bộ máy chấm công (SYNC_MCC) thành công, 0 lỗi" },
            { 1213, "Đồng bộ máy chấm công: " },
            { 1260, "Máy chấm công cần đồng bộ: INPUT_NEW = thêm NV mới, SYNC_AUTO = tự động" },
            { 1404, "OPTION_DELETE_EVENT_TIME_DEVICE" },
            { 1467, "SEND_EMAIL_TIMEKEEPING_YESTERDAY" },
            { 1532, "SEND_EMAIL_TIMEKEEPING_TODAY" },
            { 1589, "CALCULATE_TIMEKEEPING_MONTH" },
            { 1644, "SEND_EMPLOYEE" },
            { 1671, "SEND_MANAGER" },
            { 1696, "SEND_HR_ADMIN" },
            { 1723, "Tổng số máy chấm công tải: " },
            { 1778, " - lúc " },
            { 1793, "MODEL" },
            { 1840, "KEYNUMBER" },
            { 1859, "Thiết bị: " },
            { 1880, ", IP: " },
            { 1893, ", Status: " },
            { 1927, "MSG_DEVICE" },
            { 1948, "Máy chấm số: " },
            { 1975, "-" },
            { 1978, " - IP:" },
            { 1991, "MSG_DEVICE_RESULT" },
            { 2026, " => Kết quả: " },
            { 2053, "Lỗi: " },
            { 2064, "MSG_DEVICE_CONNECT_ERROR_SEND_MAIL" },
            { 2133, "Cảnh báo: lỗi kết nối máy chấm công - HRM TimeService" },
            { 2240, " " },
            { 2243, "MSG_DEVICE_OFF" },
            { 2272, "Không hoạt động" },
            { 2303, "Thiết bị số: " },
            { 2330, "MSG_RECORDS" },
            { 2353, " - Tổng số dòng đã tải về: " },
            { 2408, ";\r\n" },
            { 2415, "Lấy dữ liệu máy chấm công xong" },
            { 2476, "TIMEKEEPING_V4" },
            { 2505, "-1" },
            { 2510, "ALL" },
            { 2517, "Gửi mail hôm qua" },
            { 2550, " - Số NV gửi: " },
            { 2579, "Không gửi mail cho ngày: " },
            { 2630, "Không gửi email ngày hôm trước: " },
            { 2695, "Đã tính công xong cho ngày: " },
            { 2752, "Gửi hôm nay: " },
            { 2779, "Không gửi email hôm nay: " },
            { 2830, "Hoàn thành tính công V4, ngày: " },
            { 2893, "dd/MM/yyyy" },
            { 2914, " - Result: " },
            { 2937, " - Scripts: " },
            { 2962, "\r\n" },
            { 2967, "Lỗi tính lại công V3 đầu tháng từ " },
            { 3036, " - đến " },
            { 3051, " at " },
            { 3060, "Đã tính lại công từ ngày " },
            { 3111, "Tính công V3 và gửi email ngày: " },
            { 3176, "Thành công" },
            { 3197, "TimeCalculate --> BPRO_TIMEKEEP --> " },
            { 3270, "NOTIFICATION thành công" },
            { 3317, "TimeCalculate --> NOTIFICATION --> " },
            { 3388, "NOTIFICATION_LATE_EARLY_EVERYDAY thành công" },
            { 3475, "TimeCalculate --> NOTIFICATION_LATE_EARLY_EVERYDAY --> " },
            { 3586, "NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK thành công" },
            { 3683, "TimeCalculate --> NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK --> " },
            { 4075, "AUTO_APPROVED_LEAVE thành công" },
            { 4136, "TimeCalculate --> AUTO_APPROVED_LEAVE_ABOUT --> " },
            { 5020, "FDATE" },
            { 5175, "P_TYPE_PERMISS" },
            { 5204, "TK" },
            { 5209, "P_EMPID" },
            { 5224, "P_STATUS_APPROVE" },
            { 5257, "NEW" },
            { 5264, "P_LANGUAGE_CODE" },
            { 5295, "VN" },
            { 5614, "AUTO_CREATE_NEW_EMPLOYEE_PER thành công" },
            { 5693, "TimeCalculate --> PKG_PRE_PR.PUT_NEW_EMPLOYEE_TIME_PER: " },
            { 5806, "SELECT DISTINCT P.EMPLOYEE_ID FROM HR_EMPLOYEE_PERMISSION_APPROVAL P WHERE CAST(P.DAY_START AS DATE) BETWEEN TO_DATE('" },
            { 6036, "','dd/MM/yyyy') AND TO_DATE('" },
            { 6071, "','dd/MM/yyyy') AND P.TYPE_PERMISSION = 'TK' AND COALESCE(P.STATUS_ID, 'PENDING') = '" },
            { 6211, "'" },
            { 6237, "AUTO_APPROVED_HR_PERMISSION thành công" },
            { 6314, "TimeCalculate --> AUTO_APPROVED_HR_PERMISSION: " },
            { 6409, "AUTO_END_TRAVEL_BUSSINESS thành công" },
            { 6482, "TimeCalculate --> AUTO_END_HR_TRAVEL_BUSSINESS_TIMEKEEPING --> " },
            { 6765, "LEAVE_TYPE_CODE" },
            { 6796, "NUMBER_OF_DAY" },
            { 6823, "FR_KEY" },
            { 6836, "Status" },
            { 6849, "Noon" },
            { 6858, "AUTO_APPROVED_HR_EMPLOYEE thành công" },
            { 6931, "TimeCalculate --> AUTO_APPROVED_HR_EMPLOYEE_LEAVE --> Error: " },
            { 7099, "SELECT E.EMPLOYEE_ID FROM HR_EMPLOYEE E WHERE E.EMPLOYEE_STATUS = '" },
            { 8195, "' AND CAST(E.DATE_OFF AS DATE) <= :DeleteDate AND CAST(E.DATE_OFF AS DATE) > :EffectiveDate - 1" },
            { 8654, "EffectiveDate" },
            { 9441, "TK_AUTO_DELETE_EMPLOYEE_NVIEC thành công" },
            { 9522, "TimeCalculate --> TK_AUTO_DELETE_EMPLOYEE_NVIEC --> " },
        };

        /// <summary>
        /// For example, ReadString(2893) returns "dd/MM/yyyy" and ReadString(3176) returns "Thành
        /// công". An offset that falls between keys, such as 2894, finds nothing.
        /// </summary>
        public static string ReadString(int offset)
        {
            // The indexer is used rather than TryGetValue, so an unknown offset throws
            // KeyNotFoundException at the call instead of handing back null.
            return values[offset];
        }
    }

    /// <summary>
    /// Integers and doubles live in separate maps, so the caller must use the reader that matches
    /// the stored type. Offset 168 is an integer entry, and ReadDouble(168) throws because the
    /// double map has no such key.
    /// </summary>
    internal static class EmbeddedData
    {
        /// <summary>
        /// Integer entries as stored: ReadInt32(176) returns 4000, ReadInt32(1452) returns 44, and
        /// most other offsets return 0 or 1.
        /// </summary>
        private static readonly Dictionary<int, int> int32Values = new Dictionary<int, int>
        {
            { 168, 0 }, { 172, 0 }, { 176, 4000 }, { 180, 0 }, { 184, 0 }, { 188, 0 }, { 192, 0 }, { 216, 0 },
            { 220, 0 }, { 260, 1 }, { 268, 0 }, { 272, 1 }, { 276, 1 }, { 384, 2 }, { 388, 0 }, { 392, 1 },
            { 440, 0 }, { 444, 1 }, { 492, 0 }, { 496, 1 }, { 544, 0 }, { 548, 1 }, { 604, 0 }, { 608, 1 },
            { 636, 1 }, { 648, 0 }, { 652, 0 }, { 656, 0 }, { 660, 0 }, { 664, 1 }, { 676, 0 }, { 680, 1 },
            { 684, 1 }, { 688, 0 }, { 692, 1 }, { 696, 0 }, { 732, 1 }, { 788, 1 }, { 792, 0 }, { 796, 1 },
            { 800, 1 }, { 804, 0 }, { 808, 1 }, { 812, 0 }, { 824, 2 }, { 828, 0 }, { 832, 1 }, { 880, 0 },
            { 884, 1 }, { 932, 0 }, { 936, 1 }, { 940, 0 }, { 944, 1 }, { 992, 0 }, { 996, 1 }, { 1000, 0 },
            { 1004, 1 }, { 1060, 1 }, { 1064, 0 }, { 1068, 1 }, { 1072, 1 }, { 1076, 0 }, { 1080, 1 }, { 1084, 0 },
            { 1088, 0 }, { 1092, 1 }, { 1144, 0 }, { 1184, 0 }, { 1188, 0 }, { 1372, 0 }, { 1452, 44 }, { 1464, 1 },
            { 1524, 1 }, { 1572, 2 }, { 1624, 0 }, { 1628, 0 },
        };

        /// <summary>
        /// Double entries as stored: every value here is -1, -2, -3 or 0.5. For example,
        /// ReadDouble(976) returns -3 and ReadDouble(1596) returns 0.5.
        /// </summary>
        private static readonly Dictionary<int, double> doubleValues = new Dictionary<int, double>
        {
            { 360, -1 }, { 368, -1 }, { 376, -1 }, { 424, -1 }, { 432, -1 }, { 476, -2 }, { 484, -2 }, { 528, -3 },
            { 536, -3 }, { 640, -1 }, { 756, -1 }, { 772, -1 }, { 780, -1 }, { 816, -1 }, { 864, -1 }, { 872, -1 },
            { 916, -2 }, { 924, -2 }, { 976, -3 }, { 984, -3 }, { 1488, 0.5 }, { 1516, 0.5 }, { 1548, 0.5 }, { 1596, 0.5 },
        };

        /// <summary>
        /// Same lookup rule as StringTable.ReadString: the offset must be a key of the integer map,
        /// or KeyNotFoundException is thrown.
        /// </summary>
        public static int ReadInt32(int offset)
        {
            return int32Values[offset];
        }

        /// <summary>
        /// Reads only the double map, so an offset stored as an integer, such as 176, is not found
        /// here and throws.
        /// </summary>
        public static double ReadDouble(int offset)
        {
            return doubleValues[offset];
        }
    }
}
