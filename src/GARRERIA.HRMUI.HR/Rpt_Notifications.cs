/*
 * Defines three notification reports that add no behaviour of their own: each constructor only
 * hands Rpt_Notification_Base a Vietnamese title, the caller's layout file and filter, a code
 * ("MANV" or "POSITION_MANV"), and a column list. The column list is written as SQL select items,
 * and each item is aliased to a quoted Vietnamese header.
 */
using GARRERIA.Base.Systems;
using GARRERIA.HRMBusiness.HR;

namespace GARRERIA.HRMUI.HR
{
    // Birthday, seniority, 8/3, 20/10 and ID / passport / work-permit / visa expiry.
    public class Rpt_Alarm_Employee_Birthday : Rpt_Notification_Base
    {
        /// <summary>
        /// Shares the "MANV" code with Rpt_Retirement_Age, while Rpt_Hr_Position_Exp passes
        /// "POSITION_MANV". The double-quoted aliases let the headers keep their spaces and
        /// diacritics as SQL identifiers.
        /// </summary>
        public Rpt_Alarm_Employee_Birthday(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
            : base(mainSystem, "Danh sách nhân viên", layoutFile, filter, "MANV",
                "EMPLOYEE_CODE AS \"Mã NV\", FULLNAME AS \"Họ tên\", BIRTHDAY AS \"Sinh nhật\", WORK_START_DATE AS \"Ngày vào làm\", IDNO_EXP AS \"Hết hạn CCCD\", "
                + "PASSPORTNO_EXP_DATE AS \"Hết hạn hộ chiếu\", WORKINGPERMITNO_EXP AS \"Hết hạn giấy phép lao động\", VISANO_EXP_DATE AS \"Hết hạn visa\"")
        {
        }
    }

    public class Rpt_Hr_Position_Exp : Rpt_Notification_Base
    {
        /// <summary>
        /// Selects the position code and POSITION_UPDATE_DATE_TO_DATE, which is shown as the
        /// expiry-date column.
        /// </summary>
        public Rpt_Hr_Position_Exp(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
            : base(mainSystem, "Danh sách nhân viên sắp hết hạn chức vụ", layoutFile, filter, "POSITION_MANV",
                "EMPLOYEE_CODE AS \"Mã NV\", FULLNAME AS \"Họ tên\", POSITION_CODE AS \"Chức vụ\", POSITION_UPDATE_DATE_TO_DATE AS \"Ngày hết hạn\"")
        {
        }
    }

    public class Rpt_Retirement_Age : Rpt_Notification_Base
    {
        /// <summary>
        /// Selects gender and RETIREMENT_AGE next to the employee code and name.
        /// </summary>
        public Rpt_Retirement_Age(GARRERIAMain mainSystem, string notificationType, string layoutFile, int employeeId, object filter)
            : base(mainSystem, "Danh sách nhân viên đến tuổi nghỉ hưu", layoutFile, filter, "MANV",
                "EMPLOYEE_CODE AS \"Mã NV\", FULLNAME AS \"Họ tên\", GENDER_CODE AS \"Giới tính\", RETIREMENT_AGE AS \"Tuổi\"")
        {
        }
    }
}
