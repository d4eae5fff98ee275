/*
 * Gathers the string constants of six namespaces in one file: service task codes, device sync
 * kinds, a device command format, an SDK type, job, permission, leave and employee statuses, leave
 * lots, notification kinds and a SQL format. Members are const, so their values are copied into
 * the code that uses them at compile time, and changing a value means rebuilding those users.
 */
namespace GARRERIA.HRMBusiness.TimeKeeping
{
    /// <summary>
    /// Each value here equals its constant's name.
    /// </summary>
    public static class Hr_Service_Type
    {
        public const string NOTIFICATION_REPORT_EMAIL = "NOTIFICATION_REPORT_EMAIL";
        public const string SYNC_MCC = "SYNC_MCC";
        public const string TIMEKEEPING = "TIMEKEEPING";
        public const string CALC_AND_SEND_TIMECHECK = "CALC_AND_SEND_TIMECHECK";
        public const string NOTIFICATION = "NOTIFICATION";
        public const string NOTIFICATION_LATE_EARLY_EVERYDAY = "NOTIFICATION_LATE_EARLY_EVERYDAY";
        public const string NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK = "NOTIFICATION_LATE_EARLY_FIRST_OF_WEEK";
        public const string AUTO_APPROVED_LEAVE_ABOUT = "AUTO_APPROVED_LEAVE_ABOUT";
        public const string AUTO_APPROVED_LEAVE_ABOUT_DX = "AUTO_APPROVED_LEAVE_ABOUT_DX";
        public const string AUTO_CREATE_NEW_EMPLOYEE_PER = "AUTO_CREATE_NEW_EMPLOYEE_PER";
        public const string AUTO_APPROVED_HR_PERMISSION = "AUTO_APPROVED_HR_PERMISSION";
        public const string AUTO_END_HR_TRAVEL_BUSSINESS_TIMEKEEPING = "AUTO_END_HR_TRAVEL_BUSSINESS_TIMEKEEPING";
        public const string AUTO_APPROVED_HR_EMPLOYEE_LEAVE = "AUTO_APPROVED_HR_EMPLOYEE_LEAVE";
        public const string TK_AUTO_DELETE_EMPLOYEE_NVIEC = "TK_AUTO_DELETE_EMPLOYEE_NVIEC";
    }

    public static class Device_Sync_Type
    {
        public const string INPUT_NEW = "INPUT_NEW";
        public const string SYNC_AUTO = "SYNC_AUTO";
    }

    public static class Dm_Conmands_List
    {
        /// <summary>
        /// A composite format whose {0} is filled by string.Format; with 15 it gives DATA DELETE
        /// USERINFO PIN=15.
        /// </summary>
        public const string DELETE_USERINFO = "DATA DELETE USERINFO PIN={0}";
    }
}

namespace GARRERIA.HRMBusiness.TimeKeeping.Sdk
{
    public static class Device_Sdk_Type
    {
        public const string PL = "PL";
    }
}

namespace GARRERIA.HRMBusiness.JobOfferManagement
{
    public static class Job_Tran_Status
    {
        public const string APPROVED = "APPROVED";
    }
}

namespace GARRERIA.ShareBusiness.HR
{
    public static class Dm_Type_Premission_Approval
    {
        /// <summary>
        /// The permission approval update treats this value, and also a null STATUS_ID through
        /// COALESCE, as pending.
        /// </summary>
        public const string Pending = "PENDING";
        public const string TK_Premission = "TK";
        public const string All_Table = "ALL";
        /// <summary>
        /// Approve has the same text as Job_Tran_Status.APPROVED and Hr_Employee_Leave_Status.OK,
        /// so a comparison against any of them gives the same result.
        /// </summary>
        public const string Approve = "APPROVED";
    }

    public static class Hr_LOT_Status
    {
        public const string LOT1 = "LOT1";
        public const string LOT2 = "LOT2";
    }
}

namespace GARRERIA.HRMBusiness.HR
{
    public static class Hr_Notifications_Type
    {
        public const string CONTRACT_EXP = "CONTRACT_EXP";
        public const string BIRTHDAY = "BIRTHDAY";
        public const string CM_8_3 = "CM_8_3";
        public const string CM_20_10 = "CM_20_10";
        public const string CM_30_4 = "CM_30_4";
        public const string EXP_VISA = "EXP_VISA";
        public const string EXP_WORK_PERMIT = "EXP_WORK_PERMIT";
        public const string EXP_PASSPORT = "EXP_PASSPORT";
        public const string EXP_IDENTITY = "EXP_IDENTITY";
        public const string SEND_EMAIL_SENIORITY = "SEND_EMAIL_SENIORITY";
        public const string MATERNITY_LEAVE = "MATERNITY_LEAVE";
        public const string POSITION_EXP = "POSITION_EXP";
        public const string RETIREMENT_AGE = "RETIREMENT_AGE";
        public const string EDIT_POSITION = "EDIT_POSITION";
        public const string EDIT_PR_ORGANIZATION = "EDIT_PR_ORGANIZATION";
        public const string CHECK_SERVICE_STATUS = "CHECK_SERVICE_STATUS";
        public const string WORK_OFF = "WORK_OFF";
        public const string NEW_EMPLOYEE = "NEW_EMPLOYEE";
    }

    public static class Hr_Employee_Leave_Status
    {
        public const string Wait = "WAIT";
        public const string OK = "APPROVED";
    }

    public static class Dm_Employee_Status
    {
        public const string NVIEC = "NVIEC";
    }
}

namespace GARRERIA.HRMBusiness.ServiceGARRERIA
{
    public static class ServiceGARRERIA
    {
        // {0} = phone number; returns the Zalo OA user id that follows the OA with that phone.
        public const string SELECT_SGROUPSSERVICE_FORMAT = "SELECT ZALO_USER_ID FROM HR_ZALO_USER WHERE PHONE = '{0}'";
    }
}
