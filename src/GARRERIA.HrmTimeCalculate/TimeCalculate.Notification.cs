/*
 * Scans HR notification configurations and, for each enabled one, picks the employees whose data
 * meets that notification's rule, then sends them email, SMS or Zalo OA messages and records each
 * send attempt in a notification log. Send_Notification loads one employee table from
 * Notifications_Command and then walks the rows of Hr_Notifications_Config. Each row is handled by
 * one of two mutually exclusive blocks, chosen by its ByPass_Process flag. The first block tests
 * every employee directly and can use CC, BCC and Zalo. The second crosses each organisational
 * unit from Dm_Send_Notification_Auto with each employee and mails the unit's warning addresses.
 * For every configuration the shared log object is reloaded for a date window, consulted through
 * check_had_log, extended by Logging, and saved by UpdateData in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text.RegularExpressions;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;
using GARRERIA.Base.Classes;
using GARRERIA.HRMBusiness.HR;
using GARRERIA.ShareBusiness.HR;
using MimeKit.Text;
using GlobalFunctions = Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions;

namespace GARRERIA.HrmTimeCalculate
{
    public partial class TimeCalculate : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Runs one notification pass and returns the text of caught project exceptions joined with
        /// "_"; an empty string means none were caught. Notications_Type_List restricts the pass to
        /// the configuration codes it names, and when it is blank or whitespace every configuration
        /// row is eligible. The handlers in this method catch only the project exception type,
        /// apart from the inner catch blocks around image lookup, Zalo set-up, years parsing and
        /// the email send.
        /// </summary>
        public string Send_Notification(string Notications_Type_List)
        {
            // img_file_id and img_id both hold the numeric Img_Info id of the report file for the
            // current configuration row. img_file_id serves the per-employee block and img_id the
            // per-unit block, and each is reset to 0 before it is used.
            decimal img_file_id = 0;
            // mailGuId gets a fresh Guid while an embedded image is built, but it is set back to
            // Guid.Empty just before every Logging call, so each log record receives Guid.Empty.
            Guid mailGuId = Guid.Empty;
            decimal img_id = 0;
            // Defaults to true, so when EmailDefaultRedirect is absent or not a valid boolean,
            // embedded images use the {{dataCid}} placeholder path instead of a LinkedResource
            // attached here.
            bool email_Default_Redirect = true;
            try
            {
                // This read happens before PopulateSystemVars refreshes SystemVars below, so it
                // sees whatever values were held on entry. Any lookup or conversion failure is
                // swallowed and the default stays in force.
                email_Default_Redirect = System.Convert.ToBoolean(mainSystem.SystemVars["EmailDefaultRedirect"].ToString());
            }
            catch { }
            // Collects exception text. The per-configuration catches append "_" plus the
            // exception, so several failing configurations all show up, while the outer catch
            // replaces everything collected so far with its own exception.
            string message = string.Empty;
            // The configuration object serves several roles. Its DataTable supplies one row per
            // notification type, and it also resolves report files (GetFile), tests the log
            // (check_had_log), sends email and SMS, and carries image bytes through bytesImg for
            // the redirect path.
            Hr_Notifications_Config __Hr_Notifications_Config = new Hr_Notifications_Config(mainSystem);
            // One log object is shared by all configuration rows. Its Start_day, End_day and
            // Notifications_type are reset and LoadData is called again for each row. Records
            // added by Logging are saved in that row's finally block, before the next row reloads
            // the object.
            Hr_Notifications_Log _Hr_Notifications_Log = new Hr_Notifications_Log(mainSystem);

            try
            {
                // Refreshes SystemVars so that the filter lists, mail settings, contract type and
                // query names read below reflect the values currently stored.
                mainSystem.SystemVars.PopulateSystemVars();

                // Status_Active restricts Notifications_Command to rows whose Status is 1. The
                // gender codes and retirement ages below are used only by the CM_8_3, CM_20_10 and
                // RETIREMENT_AGE rules.
                int Status_Active = 1;
                string Gender_Male = "M";
                string Gender_Female = "F";
                // Retirement thresholds: an employee qualifies for RETIREMENT_AGE when
                // Retirement_Age is at least 60 with Gender_Code "M", or at least 55 with
                // Gender_Code "F". For example, a female employee whose Retirement_Age is 55 is
                // included, while a male employee of 55 is not.
                int Retirement_Age_Male = 60;
                int Retirement_Age_Female = 55;
                // Employee_Filter_List chooses which Employee_Filter_Code values the query
                // returns. Employees named in Check_Employee_List are added by
                // CHECK_SERVICE_STATUS, CONTRACT_EXP, CM_30_4 and CM_20_10 in the per-employee
                // block even when the date or first-match test fails. An empty Check_Employee_List
                // turns that override off.
                string Employee_Filter_List = mainSystem.SystemVars["Employee_Filter_List"].ToString();
                string Check_Employee_List = mainSystem.SystemVars["Check_Employee_List"].ToString();
                // The same name is used as the column in the query, as the name of the bound
                // parameter, and later to read each row's current status.
                string Employee_Status_Field = "Employee_Status_Code";

                // Selects active command rows for the configured filter codes where either the
                // current or the previous employee status equals the default status. Both
                // placeholders bind to the single parameter added below. The IN list is built by
                // PopulateString from Employee_Filter_List and is spliced into the SQL text.
                string strSQL = @"SELECT *
	                            FROM Notifications_Command 
	                            WHERE Status   =  " + Status_Active.ToString() + @"
	                            AND Employee_Filter_Code IN (" + Functions.PopulateString(Employee_Filter_List) + @")
	                            AND (" + Employee_Status_Field + " = " + mainSystem.BuildParameterName(Employee_Status_Field) + @"
	                            OR Employee_Status_Code_Old = " + mainSystem.BuildParameterName(Employee_Status_Field) + ")";

                DbCommand cmdCheck_Config = mainSystem.DbMain.GetSqlStringCommand(strSQL);
                // The default employee status serves two purposes. It is the query parameter, and
                // inside the loops it separates rows whose current status is the default from rows
                // that matched only through Employee_Status_Code_Old.
                string serviceEmployee_Status_Default = Hr_Default_Values.GetEmployee_Status_Default(mainSystem);
                mainSystem.DbMain.AddInParameter(cmdCheck_Config, Employee_Status_Field, DbType.String, serviceEmployee_Status_Default);
                // dataEmployees is loaded once and reused without change for every configuration
                // row and, in the per-unit block, once for every unit.
                DataTable dataEmployees = mainSystem.DbMain.LoadDataTable(cmdCheck_Config, "Check_config");

                // Now is the server date with its time removed. The exact-match rules (birthday,
                // seniority) therefore compare against midnight, and the window rules use Now as
                // an inclusive first day.
                DateTime Now = Functions.GetShortDateTimeServer(mainSystem);
                Now = new DateTime(Now.Year, Now.Month, Now.Day);
                // Startdate starts as today's midnight, but each configuration row replaces it
                // with the server time truncated to the minute.
                DateTime Startdate = Now;
                string MailServerIP_SendMail = mainSystem.SystemVars["MailServerIP"].ToString();
                string MailServerPort_SendMail = mainSystem.SystemVars["MailServerPort"].ToString();
                // The stored password is decrypted with Functions.Decrypt once per pass and passed
                // to every SendEmail call with the other mail settings.
                string MailServerPassword_SendMail = Functions.Decrypt(mainSystem.SystemVars["MailServerPassword"].ToString());
                // EnableSsl is read as a number rather than a boolean and passed on as an int.
                // Timeout is read as Int32 and StartTimeTLS as a boolean. A malformed value throws
                // a conversion exception here, before any configuration is processed.
                int EnableSsl_SendMail = Convert.ToInt16(mainSystem.SystemVars["EnableSsl"].ToString());
                int Timeout_SendMail = Convert.ToInt32(mainSystem.SystemVars["Timeout"].ToString());
                bool StartTimeTLS_SendMail = Convert.ToBoolean(mainSystem.SystemVars["StartTimeTLS"]);
                string ReplyAddress_SendMail = mainSystem.SystemVars["ReplyAddress"].ToString();
                // Check_Contract_type names the contract type that CONTRACT_EXP ignores.
                // Query_employees_labor_contract is handed to IS_Employee_Status_WorkOff for the
                // WORK_OFF rule.
                string Check_Contract_type = mainSystem.SystemVars["Check_Contract_type"].ToString();
                string Query_employees_labor_contract = mainSystem.SystemVars["Query_employees_labor_contract"].ToString();

                // SMS gateway settings, passed unchanged to every SendSMS call in both blocks
                // together with the phone number and message text.
                string Sms_Api_Url = "<SMS_API_URL>";
                string Sms_User_Name = "<SMS_USER_NAME>";
                string Sms_Password = "<SMS_PASSWORD>";
                string Sms_Brand_Name = "<SMS_BRAND_NAME>";
                string Sms_Api_Key = "<SMS_API_KEY>";

                // Fixed content for CHECK_SERVICE_STATUS. Because it is non-empty, it is enough on
                // its own to satisfy the send test.
                string Check_Service_Status_Content = "Check service status";
                // Department code accepted by the CM_20_10 rule, alongside an empty Dept_Code.
                string Dept_Code_CM_20_10 = "CN";
                // Formats used when a {column} placeholder is filled. DateTime values become
                // two-digit day, two-digit month and four-digit year joined by slashes. Decimal
                // values get group separators and no decimals; for example, 1234567.4 gives
                // 1,234,567 under a culture that groups with commas. Int32 values are written as
                // plain integers.
                string Email_Content_DateFormat = "dd/MM/yyyy";
                string Email_Content_NumberFormat = "#,##0";
                string Email_Content_NumberFormat2 = "0";
                // These wrap the body of BIRTHDAY and seniority emails that use a report file, so
                // the HTML alternate view is a complete document.
                string Email_Content_Source_HTML_Start = "<html><body>";
                string Email_Content_Source_HTML_End = "</body></html>";
                string Img_Link_Content = "<br/><img src=\"cid:{{dataCid}}\" />";
                // Start and end of the img tag appended after the body. The src placed between
                // them is either cid:{{dataCid}} or "cid:" followed by a Guid.
                string Img_Link_Content_Start = "<br/><img src=\"";
                string Img_Link_Content_End = "\" />";

                // Holds the MaNV of the employee being examined. It is shared by the
                // Check_Employee_List tests and by the IS_Employee_Status_WorkOff call.
                string employee_Code = string.Empty;

                // Each configuration row describes one notification type with its channels,
                // recipients, date window and content. Rows marked Deleted in the DataTable are
                // skipped by both blocks.
                foreach (DataRow _row in __Hr_Notifications_Config.DataTable.Rows)
                {
                    // Both values are per-configuration. file_nameDown (from Img_Url) is the Zalo
                    // attachment when no report is rendered. row_count counts the employee rows
                    // visited so the last one can be recognised.
                    string file_nameDown = string.Empty;
                    int row_count = 0;
                    // Per-employee block: runs when the row enables at least one of email, SMS or
                    // Zalo and ByPass_Process is false. Rows with ByPass_Process set are handled
                    // by the per-unit block further down.
                    if (_row.RowState != DataRowState.Deleted)
                    {
                        if (Convert.ToBoolean(_row["Send_Email"]) || (Convert.ToBoolean(_row["Send_Msg"]) || Convert.ToBoolean(_row["Send_Zalo_Oa"])))
                        {
                            if (!Convert.ToBoolean(_row["ByPass_Process"]))
                            {
                                // This try exists for its finally, which saves the log records of
                                // this configuration whenever the row is left, including through
                                // continue.
                                try
                                {
                                    try
                                    {
                                        // When a type list was passed, configuration rows whose
                                        // Notifications_config is not in it are skipped. The
                                        // continue jumps to the next configuration row after the
                                        // finally has run.
                                        if (Notications_Type_List.Trim().Length > 0)
                                        {
                                            if (!GlobalFunctions.InList(_row["Notifications_config"].ToString().Trim(), Notications_Type_List)) continue;
                                        }
                                        // End_Day is Now plus Range_Time_From days and closes the
                                        // look-ahead window. Interval_Log sets how far back the
                                        // log is loaded and how far back the EDIT_* and
                                        // non-default WORK_OFF rules look. For example,
                                        // Range_Time_From 7 and Interval_Log 3 give a span from
                                        // three days ago to seven days ahead.
                                        var Range_Time_From = Convert.ToInt32(_row["Range_Time_From"]);
                                        var Interval_Log = Convert.ToInt32(_row["Interval_Log"]);
                                        var End_Day = Now.AddDays(Range_Time_From);

                                        // The log must be loaded for this type and window before
                                        // the employee loop, because check_had_log reads
                                        // _Hr_Notifications_Log.DataTable to decide whether an
                                        // employee was already notified.
                                        _Hr_Notifications_Log.Start_day = Now.AddDays(-Interval_Log);
                                        _Hr_Notifications_Log.End_day = End_Day;
                                        _Hr_Notifications_Log.Notifications_type = _row["Notifications_config"].ToString();
                                        _Hr_Notifications_Log.LoadData();

                                        // Reset for each row so a file id from the previous
                                        // configuration does not carry over when Img_Info is empty
                                        // here.
                                        img_file_id = 0;
                                        string file_nameUp = string.Empty;
                                        // Subject, SMS text and email text come straight from the
                                        // configuration row. Msg_Content also serves as the email
                                        // body when SendEmail_Content is empty, and as the Zalo
                                        // text.
                                        string Subject_Noti = _row["Subject_Noti"].ToString();
                                        string Msg_Content = _row["Msg_Content"].ToString();
                                        string SendEmail_Content = _row["SendEmail_Content"].ToString();

                                        try
                                        {
                                            // Img_Url names a file used as the Zalo attachment.
                                            // Img_Info holds a numeric id that GetFile turns into
                                            // the report file name later passed to
                                            // RenderReportBody and RenderReportToTempFile. Any
                                            // failure here is swallowed, leaving file_nameUp empty
                                            // so the row falls back to plain content.
                                            if (_row["Img_Url"].ToString().Length > 0)
                                            {
                                                file_nameDown = _row["Img_Url"].ToString();
                                            }
                                            if (_row["Img_Info"].ToString().Length > 0)
                                            {
                                                img_file_id = Convert.ToDecimal(_row["Img_Info"]);
                                                file_nameUp = __Hr_Notifications_Config.GetFile(img_file_id);
                                            }
                                        }
                                        catch { }

                                        // A row with no report file, no email text, no SMS text
                                        // and no Img_Url has nothing to send and is skipped.
                                        if (file_nameUp == string.Empty)
                                        {
                                            if (SendEmail_Content.Length < 1)
                                            {
                                                if (Msg_Content.Length < 1)
                                                {
                                                    if (file_nameDown == string.Empty)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                        }

                                        // Send_To_Email is parsed for each send when the To list
                                        // is built. The CC and admin lists are parsed once here
                                        // and reused for every email of this configuration.
                                        string send_To_Email = _row["Send_To_Email"].ToString();
                                        var send_To_Email_CC = _row["Send_To_Email_CC"].ToString();
                                        var send_To_Email_Admin = _row["Send_To_Email_Admin"].ToString();
                                        List<MailAddress> mailCCAddresses = new List<MailAddress>();
                                        List<MailAddress> mailBCCAddresses = new List<MailAddress>();
                                        // An entry is kept only when, after trimming, it is
                                        // non-empty, contains '@' and has no inner space; an entry
                                        // such as "ab cd@ef" is dropped because of its space. The
                                        // untrimmed entry is used as both the address and the
                                        // display name.
                                        foreach (var item in send_To_Email_CC.Split(new char[] { ';' }))
                                        {
                                            if (item.Trim().Length > 0)
                                            {
                                                if (item.Contains(@"@"))
                                                {
                                                    if (!item.Trim().Contains(@" "))
                                                    {
                                                        mailCCAddresses.Add(new MailAddress(item, item));
                                                    }
                                                }
                                            }
                                        }
                                        // Admin addresses pass the same checks as the CC entries
                                        // but go to the BCC list.
                                        foreach (var item in send_To_Email_Admin.Split(new char[] { ';' }))
                                        {
                                            if (item.Trim().Length > 0)
                                            {
                                                if (item.Contains(@"@"))
                                                {
                                                    if (!item.Trim().Contains(@" "))
                                                    {
                                                        mailBCCAddresses.Add(new MailAddress(item, item));
                                                    }
                                                }
                                            }
                                        }

                                        // The server time, cut to whole minutes, is the timestamp
                                        // given to check_had_log and Logging for every employee of
                                        // this configuration.
                                        Startdate = Functions.GetDateTimeServer(mainSystem);
                                        Startdate = new DateTime(Startdate.Year, Startdate.Month, Startdate.Day, Startdate.Hour, Startdate.Minute, 0);
                                        // allow_SendEmail records that CHECK_SERVICE_STATUS has
                                        // already taken its first employee, so later employees do
                                        // not set the content again unless they are in
                                        // Check_Employee_List.
                                        bool allow_SendEmail = false;
                                        // Accumulates quoted employee codes, each followed by a
                                        // comma, for example "'E1','E2',". Some rules add an N
                                        // prefix, giving entries like "N'E3',". The list is
                                        // cleared after each send.
                                        string List_Content_Send = string.Empty;
                                        // is_Logged becomes true only when the last employee row
                                        // is found already logged. From then on it triggers
                                        // removal of the last code from the list.
                                        bool is_Logged = false;
                                        Hr_Zalo_Oa _Hr_Zalo_Oa = null;
                                        string zalo_User_Id = string.Empty;
                                        // If Hr_Zalo_Oa cannot be constructed, the exception is
                                        // swallowed and _Hr_Zalo_Oa stays null, which switches off
                                        // the Zalo channel for this configuration.
                                        try
                                        {
                                            _Hr_Zalo_Oa = new Hr_Zalo_Oa(mainSystem);
                                        }
                                        catch { }

                                        foreach (DataRow row in dataEmployees.Rows)
                                        {
                                            // row_count is incremented before the deleted-row
                                            // check, so it equals dataEmployees.Rows.Count exactly
                                            // on the last row. Both the group-send test and the
                                            // already-logged test compare against that count.
                                            row_count++;
                                            if (row.RowState != DataRowState.Deleted)
                                            {
                                                employee_Code = row["MaNV"].ToString();
                                                // An employee already logged for this type at
                                                // Startdate is skipped, except on the final row.
                                                // There processing goes on with is_Logged set, so a
                                                // pending group send can still fire.
                                                if (__Hr_Notifications_Config.check_had_log(_Hr_Notifications_Log.DataTable, _row["Notifications_config"].ToString(), row["MaNV"].ToString(), Startdate))
                                                {
                                                    if (row_count != dataEmployees.Rows.Count) continue;
                                                    is_Logged = true;
                                                }

                                                // The rules below run only for employees whose
                                                // current status is the default. Rows returned only
                                                // because their old status matched go to the
                                                // WORK_OFF branch further down instead.
                                                if (row[Employee_Status_Field].ToString() == serviceEmployee_Status_Default)
                                                {
                                                    // CHECK_SERVICE_STATUS: the first qualifying
                                                    // employee sets the fixed content and
                                                    // allow_SendEmail; later employees match only if
                                                    // they are listed in Check_Employee_List. Because &&
                                                    // binds tighter than ||, each side of the || is a
                                                    // complete test on its own.
                                                    if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CHECK_SERVICE_STATUS && !allow_SendEmail
                                                        || _row["Notifications_config"].ToString() == Hr_Notifications_Type.CHECK_SERVICE_STATUS && Check_Employee_List != string.Empty && GlobalFunctions.InList(employee_Code, Check_Employee_List))
                                                    {
                                                        allow_SendEmail = true;
                                                        List_Content_Send = Check_Service_Status_Content;
                                                    }
                                                    #region TỰ ĐỘNG GỬI THÔNG BÁO HỢP ĐỒNG HẾT HẠN
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CONTRACT_EXP)
                                                    {
                                                        // CONTRACT_EXP warns when the contract type is not
                                                        // Check_Contract_type and Contract_to_date falls on
                                                        // or before Now plus Num_Day_Warning days, which
                                                        // includes contracts that have already ended. With
                                                        // Num_Day_Warning 30, an end date 20 days ahead
                                                        // warns and one 40 days ahead does not.
                                                        bool contract_Warning = false;
                                                        if (row["Contract_type_Code"].ToString() != Check_Contract_type)
                                                        {
                                                            if (row["Contract_to_date"] != null)
                                                            {
                                                                if (row["Contract_to_date"] != DBNull.Value)
                                                                {
                                                                    DateTime dateContract = Convert.ToDateTime(row["Contract_to_date"]);
                                                                    contract_Warning = dateContract.CompareTo(Now.AddDays(Convert.ToInt16(row["Num_Day_Warning"]))) <= 0;
                                                                }
                                                            }
                                                        }
                                                        // Employees in Check_Employee_List are added even
                                                        // without a warning. The code appended here comes
                                                        // from Employee_Code rather than MaNV.
                                                        if (contract_Warning || (Check_Employee_List != string.Empty && GlobalFunctions.InList(employee_Code, Check_Employee_List)))
                                                        {
                                                            List_Content_Send = List_Content_Send + "'" + row["Employee_Code"].ToString() + "',";
                                                        }
                                                    }
                                                    #endregion
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.WORK_OFF)
                                                    {
                                                        // For default-status employees, WORK_OFF is decided
                                                        // entirely by IS_Employee_Status_WorkOff, using
                                                        // End_Day and the configured query name.
                                                        if (Hr_Employee_Status.IS_Employee_Status_WorkOff(mainSystem, employee_Code, End_Day, Query_employees_labor_contract))
                                                        {
                                                            List_Content_Send = List_Content_Send + "'" + row["Employee_Code"].ToString() + "',";
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.BIRTHDAY)
                                                    {
                                                        // BIRTHDAY matches only when the Birthday value
                                                        // equals today's midnight exactly, year included. A
                                                        // value with a time part, or one from another year,
                                                        // compares unequal.
                                                        if (row["Birthday"] != null)
                                                        {
                                                            if (row["Birthday"] != DBNull.Value)
                                                            {
                                                                DateTime dateBirthday = Convert.ToDateTime(row["Birthday"]);
                                                                if (dateBirthday.CompareTo(Now) == 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    //Gửi thư chúc mừng thâm niên
                                                    else if (_row["Notifications_config"].ToString().StartsWith(Hr_Notifications_Type.SEND_EMAIL_SENIORITY))
                                                    {
                                                        if (row["Work_Start_Date"] != null)
                                                        {
                                                            if (row["Work_Start_Date"] != DBNull.Value)
                                                            {
                                                                var Work_Start_Date = Convert.ToDateTime(row["Work_Start_Date"]);
                                                                var yearNotificationTime = 1;
                                                                try
                                                                {
                                                                    // The number of years comes from the first run of
                                                                    // digits followed by '_' in the configuration code;
                                                                    // for example, a code containing "_5_" gives 5. When
                                                                    // there is no such run, or parsing fails, 1 is kept.
                                                                    Match yearTimeSeniority = Regex.Match(_row["Notifications_config"].ToString(), @"\d+(?=_)");
                                                                    yearNotificationTime = yearTimeSeniority.Success ? int.Parse(yearTimeSeniority.Value) : 1;
                                                                }
                                                                catch (Exception)
                                                                {
                                                                }
                                                                DateTime Num_Day_Warning = Work_Start_Date.AddYears(yearNotificationTime);
                                                                // The employee matches only on the exact
                                                                // anniversary: Work_Start_Date plus the parsed years
                                                                // must equal today's midnight.
                                                                if (Num_Day_Warning.CompareTo(Now) == 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_8_3)
                                                    {
                                                        // CM_8_3 selects female employees only on the eighth
                                                        // of March, judged by the server date.
                                                        if (Now.Day == 8 && Now.Month == 3)
                                                        {
                                                            if (row["Gender_Code"].ToString() == Gender_Female)
                                                            {
                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_30_4 && (Now.Day == 30 && Now.Month == 4)
                                                        || _row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_30_4 && Check_Employee_List != string.Empty && GlobalFunctions.InList(employee_Code, Check_Employee_List))
                                                    {
                                                        // CM_30_4 selects every default-status employee on
                                                        // the thirtieth of April, and any employee in
                                                        // Check_Employee_List on any day.
                                                        List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_20_10
                                                        && (Now.Day == 20 && (Now.Month == 10 && (row["Gender_Code"].ToString() == Gender_Female
                                                            && (row["Dept_Code"].ToString() == Dept_Code_CM_20_10 || row["Dept_Code"].ToString() == ""))))
                                                        || _row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_20_10 && Check_Employee_List != string.Empty && GlobalFunctions.InList(employee_Code, Check_Employee_List))
                                                    {
                                                        // CM_20_10 selects, on the twentieth of October,
                                                        // female employees whose Dept_Code is
                                                        // Dept_Code_CM_20_10 or empty. Employees in
                                                        // Check_Employee_List match on any day, whatever
                                                        // their gender or department.
                                                        List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.RETIREMENT_AGE)
                                                    {
                                                        if (row["Retirement_Age"] != null)
                                                        {
                                                            if (row["Retirement_Age"] != DBNull.Value)
                                                            {
                                                                if (row["Gender_Code"] != null)
                                                                {
                                                                    if (row["Gender_Code"] != DBNull.Value)
                                                                    {
                                                                        // Retirement_Age and Gender_Code must both be
                                                                        // present before the thresholds are compared. A
                                                                        // gender code other than "M" or "F" matches neither
                                                                        // side.
                                                                        if ((Convert.ToInt32(row["Retirement_Age"]) >= Retirement_Age_Female && row["Gender_Code"].ToString() == Gender_Female)
                                                                            || (Convert.ToInt32(row["Retirement_Age"]) >= Retirement_Age_Male && row["Gender_Code"].ToString() == Gender_Male))
                                                                        {
                                                                            List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.POSITION_EXP)
                                                    {
                                                        if (row["Position_Update_Date_To_Date"] != null)
                                                        {
                                                            if (row["Position_Update_Date_To_Date"] != DBNull.Value)
                                                            {
                                                                var Position_Update_Date_To_Date = Convert.ToDateTime(row["Position_Update_Date_To_Date"]);
                                                                // Window rules like this one include a date d when
                                                                // Now <= d <= End_Day, with both ends inclusive.
                                                                // With Range_Time_From 7, a date three days ahead is
                                                                // included and yesterday is not. The code appended
                                                                // comes from Position_MaNV.
                                                                if ((Position_Update_Date_To_Date).CompareTo(Now) >= 0 && (Position_Update_Date_To_Date).CompareTo(End_Day) <= 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "'" + row["Position_MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.MATERNITY_LEAVE)
                                                    {
                                                        if (row["AllowanceStartDate"] != null)
                                                        {
                                                            if (row["AllowanceStartDate"] != DBNull.Value)
                                                            {
                                                                var AllowanceStartDate = Convert.ToDateTime(row["AllowanceStartDate"]);
                                                                if ((AllowanceStartDate).CompareTo(Now) >= 0 && (AllowanceStartDate).CompareTo(End_Day) <= 0)
                                                                {
                                                                    // Maternity uses AllowanceStartDate in the same
                                                                    // inclusive window and appends Maternity_MaNV.
                                                                    // Unlike the per-unit block, the entry here has no N
                                                                    // prefix.
                                                                    List_Content_Send = List_Content_Send + "'" + row["Maternity_MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_IDENTITY)
                                                    {
                                                        if (row["IDNo_Exp"] != null)
                                                        {
                                                            if (row["IDNo_Exp"] != DBNull.Value)
                                                            {
                                                                var IDNo_Exp = Convert.ToDateTime(row["IDNo_Exp"]);
                                                                // The identity, passport, work permit and visa rules
                                                                // each check their own expiry column for presence,
                                                                // then apply the same inclusive window from Now to
                                                                // End_Day.
                                                                if ((IDNo_Exp).CompareTo(Now) >= 0 && (IDNo_Exp).CompareTo(End_Day) <= 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_PASSPORT)
                                                    {
                                                        if (row["PassportNo_Exp_Date"] != null)
                                                        {
                                                            if (row["PassportNo_Exp_Date"] != DBNull.Value)
                                                            {
                                                                var PassportNo_Exp_Date = Convert.ToDateTime(row["PassportNo_Exp_Date"]);
                                                                if ((PassportNo_Exp_Date).CompareTo(Now) >= 0 && (PassportNo_Exp_Date).CompareTo(End_Day) <= 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_WORK_PERMIT)
                                                    {
                                                        if (row["WorkingPermitNo_Exp"] != null)
                                                        {
                                                            if (row["WorkingPermitNo_Exp"] != DBNull.Value)
                                                            {
                                                                var WorkingPermitNo_Exp = Convert.ToDateTime(row["WorkingPermitNo_Exp"]);
                                                                if ((WorkingPermitNo_Exp).CompareTo(Now) >= 0 && (WorkingPermitNo_Exp).CompareTo(End_Day) <= 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_VISA)
                                                    {
                                                        if (row["VisaNo_Exp_Date"] != null)
                                                        {
                                                            if (row["VisaNo_Exp_Date"] != DBNull.Value)
                                                            {
                                                                var VisaNo_Exp_Date = Convert.ToDateTime(row["VisaNo_Exp_Date"]);
                                                                if ((VisaNo_Exp_Date).CompareTo(Now) >= 0 && (VisaNo_Exp_Date).CompareTo(End_Day) <= 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.NEW_EMPLOYEE)
                                                    {
                                                        var Join_DateNew = Convert.ToDateTime(row["Join_DateNew"]);
                                                        if ((Join_DateNew).CompareTo(Now) >= 0 && (Join_DateNew).CompareTo(End_Day) <= 0)
                                                        {
                                                            // NEW_EMPLOYEE selects a Join_DateNew inside the
                                                            // inclusive window from Now to End_Day. The code
                                                            // carries an N prefix, which both the last-code
                                                            // removal and the report list keep.
                                                            List_Content_Send = List_Content_Send + "N'" + row["MaNV"].ToString() + "',";
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EDIT_POSITION)
                                                    {
                                                        var Update_Job = Convert.ToDateTime(row["Update_Job"]);
                                                        // EDIT_POSITION looks back as well as ahead.
                                                        // Update_Job must lie between the log's Start_day
                                                        // (Now minus Interval_Log days) and End_Day, and
                                                        // Position_OldCode must differ from Position_Code.
                                                        // With Interval_Log 3, a change made two days ago
                                                        // qualifies.
                                                        if ((Update_Job).CompareTo(_Hr_Notifications_Log.Start_day) >= 0 && (Update_Job).CompareTo(End_Day) <= 0)
                                                        {
                                                            if (row["Position_OldCode"].ToString() != row["Position_Code"].ToString())
                                                            {
                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                            }
                                                        }
                                                    }
                                                    else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EDIT_PR_ORGANIZATION)
                                                    {
                                                        var Update_Job = Convert.ToDateTime(row["Update_Job"]);
                                                        if ((Update_Job).CompareTo(_Hr_Notifications_Log.Start_day) >= 0 && (Update_Job).CompareTo(End_Day) <= 0)
                                                        {
                                                            // EDIT_PR_ORGANIZATION uses the same look-back
                                                            // window but compares PrOrg_OldCode with PrOrg_Code.
                                                            if (row["PrOrg_OldCode"].ToString() != row["PrOrg_Code"].ToString())
                                                            {
                                                                List_Content_Send = List_Content_Send + "N'" + row["MaNV"].ToString() + "',";
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.WORK_OFF)
                                                {
                                                    // Rows whose current status is not the default get
                                                    // here only through Employee_Status_Code_Old. For
                                                    // WORK_OFF they are selected when Join_DateNew lies
                                                    // between Start_day and End_Day; every other type
                                                    // ignores such rows.
                                                    var Join_DateNew = Convert.ToDateTime(row["Join_DateNew"]);
                                                    if ((Join_DateNew).CompareTo(_Hr_Notifications_Log.Start_day) >= 0 && (Join_DateNew).CompareTo(End_Day) <= 0)
                                                    {
                                                        List_Content_Send = List_Content_Send + "N'" + row["MaNV"].ToString() + "',";
                                                    }
                                                }

                                                // When the final row was already logged, the last
                                                // code is removed from the list. Splitting on ','
                                                // leaves an empty last element, so index Length-2
                                                // holds the last code: for "'E1','E2'," the parts
                                                // are 'E1', 'E2' and an empty string. 'E2' is
                                                // removed, ",," collapses to ",", and leading commas
                                                // are trimmed, giving "'E1',". Replace removes every
                                                // occurrence of that code text.
                                                if (is_Logged)
                                                {
                                                    if (List_Content_Send.Length > 0)
                                                    {
                                                        string[] array = List_Content_Send.Split(new char[] { ',' });
                                                        List_Content_Send = List_Content_Send.Replace(array[Math.Max(array.Length - 2, 0)], "").Replace(",,", ",").TrimStart(',');
                                                    }
                                                }

                                                // With Send_Group set, one message goes out only at
                                                // the last employee row, and only when a report file
                                                // exists and codes were collected, so the report
                                                // covers all of them. Without Send_Group, a send
                                                // happens as soon as the list is non-empty, once per
                                                // matching employee, because the list is cleared
                                                // after each send.
                                                if (Convert.ToBoolean(_row["Send_Group"]) && (file_nameUp != string.Empty && (row_count == dataEmployees.Rows.Count && List_Content_Send.Length > 0))
                                                    || !Convert.ToBoolean(_row["Send_Group"]) && List_Content_Send.Length > 0)
                                                {
                                                    string result_Send_Email = string.Empty;
                                                    string result_Send_SMS = string.Empty;
                                                    string result_Send_Zalo = string.Empty;
                                                    // Statuses written to the log: email is 1 when
                                                    // SendEmail returns "True" and 5 when it throws; SMS
                                                    // is 1 when the gateway returned an empty string;
                                                    // Zalo is 2 when the last Zalo send succeeded. Each
                                                    // stays 0 otherwise.
                                                    short status_Send_Email = 0;
                                                    short status_Send_SMS = 0;
                                                    short status_Send_Zalo = 0;
                                                    string zalo_Result = string.Empty;
                                                    // Recipients are built for each send from up to
                                                    // three sources: the employee's own address, the
                                                    // department address and the configured
                                                    // Send_To_Email list.
                                                    List<MailAddress> mailToAddresses = new List<MailAddress>();

                                                    if (Convert.ToBoolean(_row["Send_Email"]))
                                                    {
                                                        // With AddEmployeeEmail, Staff_Email is added under
                                                        // the employee's Fullname if it passes the same
                                                        // checks as the configured lists. The same flag also
                                                        // lets the employee's own phone receive SMS and Zalo
                                                        // below.
                                                        if (Convert.ToBoolean(_row["AddEmployeeEmail"]))
                                                        {
                                                            if (row["Staff_Email"].ToString().Trim().Length > 0)
                                                            {
                                                                if (row["Staff_Email"].ToString().Contains(@"@"))
                                                                {
                                                                    if (!row["Staff_Email"].ToString().Trim().Contains(@" "))
                                                                    {
                                                                        mailToAddresses.Add(new MailAddress(row["Staff_Email"].ToString().Trim(), row["Fullname"].ToString()));
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // With AddDeptTree_Email, Work_Dept_Mail is added
                                                        // with Work_Dept_Name as the display name when it is
                                                        // present and well-formed.
                                                        if (Convert.ToBoolean(_row["AddDeptTree_Email"]))
                                                        {
                                                            if (row["Work_Dept_Mail"] != null)
                                                            {
                                                                if (row["Work_Dept_Mail"] != DBNull.Value)
                                                                {
                                                                    if (row["Work_Dept_Mail"].ToString().Trim().Length > 0)
                                                                    {
                                                                        if (row["Work_Dept_Mail"].ToString().Contains(@"@"))
                                                                        {
                                                                            if (!row["Work_Dept_Mail"].ToString().Trim().Contains(@" "))
                                                                            {
                                                                                mailToAddresses.Add(new MailAddress(row["Work_Dept_Mail"].ToString().Trim(), row["Work_Dept_Name"].ToString().Trim()));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // Configured To entries are trimmed for the address
                                                        // but keep the raw entry as the display name.
                                                        foreach (var item in send_To_Email.Split(new char[] { ';' }))
                                                        {
                                                            if (item.Trim().Length > 0)
                                                            {
                                                                if (item.Contains(@"@"))
                                                                {
                                                                    if (!item.Trim().Contains(@" "))
                                                                    {
                                                                        mailToAddresses.Add(new MailAddress(item.Trim(), item));
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // With no To address the email is not attempted. The
                                                        // list is cleared and continue moves to the next
                                                        // employee, which also skips SMS, Zalo and the log
                                                        // record for this one.
                                                        if (mailToAddresses.Count == 0)
                                                        {
                                                            List_Content_Send = string.Empty;
                                                            continue;
                                                        }

                                                        // photo receives image bytes from RenderReportBody
                                                        // through ref. It stays null when no report is
                                                        // rendered.
                                                        byte[] photo = null;
                                                        string Email_Content = string.Empty;
                                                        if (file_nameUp != string.Empty)
                                                        {
                                                            // Dropping the trailing comma turns the collected
                                                            // codes into a parenthesised list: "'E1','E2',"
                                                            // becomes "('E1','E2')". That list is passed to
                                                            // RenderReportBody with the notification type and
                                                            // the report file.
                                                            Email_Content = RenderReportBody(_row["Notifications_config"].ToString(), file_nameUp, 0, "(" + List_Content_Send.Remove(List_Content_Send.Length - 1) + ")", ref photo);
                                                        }
                                                        else if (SendEmail_Content.Length > 0)
                                                        {
                                                            // Without a report, SendEmail_Content is used first,
                                                            // then Msg_Content.
                                                            Email_Content = SendEmail_Content;
                                                        }
                                                        else if (Msg_Content.Length > 0)
                                                        {
                                                            Email_Content = Msg_Content;
                                                        }

                                                        if (Email_Content.Length > 0)
                                                        {
                                                            // Placeholders are filled only in text content; a
                                                            // rendered report body is used exactly as returned.
                                                            if (file_nameUp == string.Empty)
                                                            {
                                                                // Each pass takes the text between the first '{' and
                                                                // the first '}' as a column name and replaces every
                                                                // "{name}" occurrence, so the loop ends once no '{'
                                                                // remains. For example, "Dear {Fullname}, due
                                                                // {Amount}" with Fullname X and a Decimal Amount of
                                                                // 1500 becomes "Dear X, due 1,500".
                                                                while (Email_Content.IndexOf('{') >= 0)
                                                                {
                                                                    string columnMail = Email_Content.Substring(Email_Content.IndexOf('{') + 1, Email_Content.IndexOf('}') - Email_Content.IndexOf('{') - 1);
                                                                    if (columnMail.Length > 0)
                                                                    {
                                                                        if (dataEmployees.Columns.Contains(columnMail))
                                                                        {
                                                                            if (row[columnMail] != null)
                                                                            {
                                                                                if (row[columnMail] != DBNull.Value)
                                                                                {
                                                                                    string valueColumn = string.Empty;
                                                                                    // The column's DataType chooses the format. A DBNull
                                                                                    // value skips this branch and falls through to the
                                                                                    // bare-name replacement below.
                                                                                    if (dataEmployees.Columns[columnMail].DataType == typeof(System.DateTime))
                                                                                    {
                                                                                        valueColumn = Convert.ToDateTime(row[columnMail]).ToString(Email_Content_DateFormat);
                                                                                    }
                                                                                    else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Decimal))
                                                                                    {
                                                                                        valueColumn = Convert.ToDecimal(row[columnMail]).ToString(Email_Content_NumberFormat);
                                                                                    }
                                                                                    else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Int32))
                                                                                    {
                                                                                        valueColumn = Convert.ToInt32(row[columnMail]).ToString(Email_Content_NumberFormat2);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        valueColumn = row[columnMail].ToString();
                                                                                    }
                                                                                    Email_Content = Email_Content.Replace("{" + columnMail + "}", valueColumn);
                                                                                    // continue restarts the while loop at the next
                                                                                    // remaining placeholder.
                                                                                    continue;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    // Unknown columns, empty names and absent values are
                                                                    // replaced by the bare name, so "{Nickname}" becomes
                                                                    // "Nickname" and "{}" disappears. Each pass
                                                                    // therefore removes one placeholder.
                                                                    Email_Content = Email_Content.Replace("{" + columnMail + "}", columnMail);
                                                                }
                                                            }
                                                        }

                                                        try
                                                        {
                                                            // Only BIRTHDAY and seniority emails that have a
                                                            // report file go out as an HTML alternate view,
                                                            // possibly with an embedded image. All other emails
                                                            // use the string overload of SendEmail.
                                                            if (file_nameUp != string.Empty
                                                                && ((_row["Notifications_config"].ToString() == Hr_Notifications_Type.BIRTHDAY)
                                                                    || (_row["Notifications_config"].ToString().StartsWith(Hr_Notifications_Type.SEND_EMAIL_SENIORITY))))
                                                            {
                                                                LinkedResource res_img_cache = null;
                                                                // The rendered body is HTML-decoded before it is
                                                                // wrapped in the html and body tags.
                                                                Email_Content = Email_Content_Source_HTML_Start + WebUtility.HtmlDecode(Email_Content);
                                                                if (photo != null)
                                                                {
                                                                    // A new Guid is created for each embedded image and
                                                                    // becomes the Content-ID when the image is attached
                                                                    // here.
                                                                    mailGuId = Guid.NewGuid();
                                                                    string img_cache_cid = mailGuId.ToString();
                                                                    // Redirect path: the img src is the literal
                                                                    // cid:{{dataCid}}, and the bytes are handed over
                                                                    // through bytesImg on the configuration object
                                                                    // rather than attached to the view.
                                                                    if (email_Default_Redirect)
                                                                    {
                                                                        img_cache_cid = @"cid:{{dataCid}}";
                                                                        __Hr_Notifications_Config.bytesImg = photo;
                                                                    }
                                                                    else
                                                                    {
                                                                        // Direct path: the image is wrapped as a JPEG
                                                                        // LinkedResource whose ContentId is the Guid, and
                                                                        // the src becomes "cid:" plus that Guid, so mail
                                                                        // clients resolve it to the attached part.
                                                                        res_img_cache = new LinkedResource(new MemoryStream(photo), MediaTypeNames.Image.Jpeg);
                                                                        res_img_cache.ContentId = img_cache_cid;
                                                                        img_cache_cid = "cid:" + img_cache_cid;
                                                                    }
                                                                    Email_Content = Email_Content + Img_Link_Content_Start + img_cache_cid + Img_Link_Content_End;
                                                                }
                                                                Email_Content = Email_Content + Email_Content_Source_HTML_End;
                                                                // The finished HTML becomes the alternate view. Any
                                                                // LinkedResource must be added to this same view for
                                                                // its cid reference to resolve.
                                                                AlternateView avSendEmail = AlternateView.CreateAlternateViewFromString(Email_Content, null, MediaTypeNames.Text.Html);
                                                                if (res_img_cache != null)
                                                                {
                                                                    avSendEmail.LinkedResources.Add(res_img_cache);
                                                                }
                                                                // This overload receives the alternate view and, as
                                                                // its last argument, the HTML string as well,
                                                                // together with CC, BCC and all the mail server
                                                                // settings.
                                                                result_Send_Email = __Hr_Notifications_Config.SendEmail(mailToAddresses, mailCCAddresses, mailBCCAddresses, Subject_Noti, avSendEmail, false,
                                                                    MailServerIP_SendMail,
                                                                    MailServerPort_SendMail,
                                                                    MailServerPassword_SendMail, EnableSsl_SendMail,
                                                                    Timeout_SendMail, StartTimeTLS_SendMail, ReplyAddress_SendMail, Email_Content);
                                                            }
                                                            else
                                                            {
                                                                result_Send_Email = __Hr_Notifications_Config.SendEmail(mailToAddresses, mailCCAddresses, mailBCCAddresses, Subject_Noti, Email_Content, false,
                                                                    MailServerIP_SendMail,
                                                                    MailServerPort_SendMail,
                                                                    MailServerPassword_SendMail, EnableSsl_SendMail,
                                                                    Timeout_SendMail, StartTimeTLS_SendMail, ReplyAddress_SendMail);
                                                            }
                                                            // Only the exact string "True" counts as success.
                                                            // Any other returned text leaves status 0 but still
                                                            // ends up in the log message.
                                                            if (result_Send_Email == "True")
                                                            {
                                                                status_Send_Email = 1;
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failure while sending is written to the service
                                                            // file log and recorded as status 5, and processing
                                                            // goes on to SMS and Zalo.
                                                            mainSystem.WriteToFile("SendEmail: " + ex.Message);
                                                            status_Send_Email = 5;
                                                        }
                                                    }

                                                    // phone_to_BD is the employee's own phone;
                                                    // phone_to_CM is the recipient phone set on the
                                                    // configuration row.
                                                    string phone_to_BD = row["Phone"].ToString().Trim();
                                                    string phone_to_CM = _row["Send_To_Phone"].ToString();

                                                    #region Send SMS
                                                    if (Convert.ToBoolean(_row["Send_Msg"]))
                                                    {
                                                        // Because && binds tighter than ||, SMS is attempted
                                                        // when the configured phone is set, or when
                                                        // AddEmployeeEmail is on and the employee has a
                                                        // phone.
                                                        if (Convert.ToBoolean(_row["AddEmployeeEmail"]) && phone_to_BD.Length > 0 || phone_to_CM.Length > 0)
                                                        {
                                                            string strMsgText = string.Empty;
                                                            if (Msg_Content.Length > 0)
                                                            {
                                                                // SMS text is HTML-decoded Msg_Content;
                                                                // SendEmail_Content and report files play no part in
                                                                // SMS. An empty Msg_Content leaves strMsgText empty,
                                                                // and it still passes the length test below.
                                                                strMsgText = HtmlUtils.HtmlDecode(Msg_Content);
                                                            }
                                                            if (strMsgText.Length > 0)
                                                            {
                                                                // Same placeholder loop as for email, except that a
                                                                // value whose text is empty is treated as absent and
                                                                // replaced by the bare column name.
                                                                while (strMsgText.IndexOf('{') >= 0)
                                                                {
                                                                    string columnMail = strMsgText.Substring(strMsgText.IndexOf('{') + 1, strMsgText.IndexOf('}') - strMsgText.IndexOf('{') - 1);
                                                                    if (columnMail.Length > 0)
                                                                    {
                                                                        if (dataEmployees.Columns.Contains(columnMail))
                                                                        {
                                                                            if (row[columnMail] != null)
                                                                            {
                                                                                if (row[columnMail] != DBNull.Value)
                                                                                {
                                                                                    if (row[columnMail].ToString().Length > 0)
                                                                                    {
                                                                                        string valueColumn = string.Empty;
                                                                                        if (dataEmployees.Columns[columnMail].DataType == typeof(System.DateTime))
                                                                                        {
                                                                                            valueColumn = Convert.ToDateTime(row[columnMail]).ToString(Email_Content_DateFormat);
                                                                                        }
                                                                                        else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Decimal))
                                                                                        {
                                                                                            valueColumn = Convert.ToDecimal(row[columnMail]).ToString(Email_Content_NumberFormat);
                                                                                        }
                                                                                        else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Int32))
                                                                                        {
                                                                                            valueColumn = Convert.ToInt32(row[columnMail]).ToString(Email_Content_NumberFormat2);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            valueColumn = row[columnMail].ToString();
                                                                                        }
                                                                                        strMsgText = strMsgText.Replace("{" + columnMail + "}", valueColumn);
                                                                                        continue;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    strMsgText = strMsgText.Replace("{" + columnMail + "}", columnMail);
                                                                }
                                                            }
                                                            // Texts of 10,000 characters or more are not sent,
                                                            // which leaves the result empty and the status at 0.
                                                            if (strMsgText.Length < 10000)
                                                            {
                                                                if (phone_to_CM.Length > 0)
                                                                {
                                                                    // The configured phone is sent to first, then the
                                                                    // employee's phone. When both are sent,
                                                                    // result_Send_SMS keeps only the second result.
                                                                    result_Send_SMS = __Hr_Notifications_Config.SendSMS(Sms_Api_Url, Sms_User_Name, Sms_Api_Key, Sms_Password, Sms_Brand_Name, phone_to_CM, strMsgText, "");
                                                                }
                                                                if (Convert.ToBoolean(_row["AddEmployeeEmail"]))
                                                                {
                                                                    if (phone_to_BD.Length > 0)
                                                                    {
                                                                        result_Send_SMS = __Hr_Notifications_Config.SendSMS(Sms_Api_Url, Sms_User_Name, Sms_Api_Key, Sms_Password, Sms_Brand_Name, phone_to_BD, strMsgText, "");
                                                                    }
                                                                }
                                                                // An empty return from SendSMS counts as success and
                                                                // is replaced by a fixed success text.
                                                                if (result_Send_SMS == string.Empty)
                                                                {
                                                                    result_Send_SMS = "Send SMS success";
                                                                    status_Send_SMS = 1;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    #endregion

                                                    #region GỬI TIN NHẮN ZALO CHO NHÂN VIÊN QUA OA ZALO
                                                    // Zalo is attempted under the same phone condition
                                                    // as SMS, and only when the Hr_Zalo_Oa object was
                                                    // created.
                                                    if (Convert.ToBoolean(_row["Send_Zalo_Oa"]))
                                                    {
                                                        if (Convert.ToBoolean(_row["AddEmployeeEmail"]) && phone_to_BD.Length > 0 || phone_to_CM.Length > 0)
                                                        {
                                                            if (_Hr_Zalo_Oa != null)
                                                            {
                                                                string zalo_File = string.Empty;
                                                                // With a report file, the report is rendered to a
                                                                // temporary file for the same code list. Otherwise
                                                                // the Img_Url file is attached, which may be empty.
                                                                if (!string.IsNullOrEmpty(file_nameUp))
                                                                {
                                                                    zalo_File = RenderReportToTempFile(_row["Notifications_config"].ToString(), file_nameUp, "(" + List_Content_Send.Remove(List_Content_Send.Length - 1) + ")");
                                                                }
                                                                else
                                                                {
                                                                    zalo_File = file_nameDown;
                                                                }
                                                                string zalo_Content = string.Empty;
                                                                // Zalo text is the raw Msg_Content, without the HTML
                                                                // decoding applied to SMS.
                                                                if (Msg_Content.Length > 0)
                                                                {
                                                                    zalo_Content = Msg_Content;
                                                                }
                                                                if (zalo_Content.Length > 0)
                                                                {
                                                                    // Placeholders are filled by the same rules as for
                                                                    // SMS, including treating empty values as absent.
                                                                    while (zalo_Content.IndexOf('{') >= 0)
                                                                    {
                                                                        string columnMail = zalo_Content.Substring(zalo_Content.IndexOf('{') + 1, zalo_Content.IndexOf('}') - zalo_Content.IndexOf('{') - 1);
                                                                        if (columnMail.Length > 0)
                                                                        {
                                                                            if (dataEmployees.Columns.Contains(columnMail))
                                                                            {
                                                                                if (row[columnMail] != null)
                                                                                {
                                                                                    if (row[columnMail] != DBNull.Value)
                                                                                    {
                                                                                        if (row[columnMail].ToString().Length > 0)
                                                                                        {
                                                                                            string valueColumn = string.Empty;
                                                                                            if (dataEmployees.Columns[columnMail].DataType == typeof(System.DateTime))
                                                                                            {
                                                                                                valueColumn = Convert.ToDateTime(row[columnMail]).ToString(Email_Content_DateFormat);
                                                                                            }
                                                                                            else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Decimal))
                                                                                            {
                                                                                                valueColumn = Convert.ToDecimal(row[columnMail]).ToString(Email_Content_NumberFormat);
                                                                                            }
                                                                                            else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Int32))
                                                                                            {
                                                                                                valueColumn = Convert.ToInt32(row[columnMail]).ToString(Email_Content_NumberFormat2);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                valueColumn = row[columnMail].ToString();
                                                                                            }
                                                                                            zalo_Content = zalo_Content.Replace("{" + columnMail + "}", valueColumn);
                                                                                            continue;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        zalo_Content = zalo_Content.Replace("{" + columnMail + "}", columnMail);
                                                                    }
                                                                }
                                                                // Trace lines to the service file log. The suffixes
                                                                // "1", "2" and "3" on later traces tell the steps of
                                                                // the Zalo and logging path apart.
                                                                mainSystem.WriteToFile(Startdate.ToString() + phone_to_BD + zalo_Content + Msg_Content);
                                                                // Same 10,000-character limit as for SMS.
                                                                if (zalo_Content.Length < 10000)
                                                                {
                                                                    zalo_User_Id = string.Empty;
                                                                    bool check_SendMsg = false;
                                                                    if (phone_to_CM.Length > 0)
                                                                    {
                                                                        // QuerySingleValue maps a phone number to the Zalo
                                                                        // user id that SendMsgZaloBoolean needs. The
                                                                        // configured phone is sent to first.
                                                                        zalo_User_Id = QuerySingleValue(phone_to_CM);
                                                                        check_SendMsg = _Hr_Zalo_Oa.SendMsgZaloBoolean(zalo_User_Id, phone_to_CM, zalo_Content, zalo_File, out zalo_Result);
                                                                        result_Send_Zalo = zalo_Result;
                                                                    }
                                                                    // The employee's phone is sent to second, so
                                                                    // check_SendMsg and result_Send_Zalo reflect that
                                                                    // send whenever both occur.
                                                                    if (Convert.ToBoolean(_row["AddEmployeeEmail"]))
                                                                    {
                                                                        if (phone_to_BD.Length > 0)
                                                                        {
                                                                            zalo_User_Id = QuerySingleValue(phone_to_BD);
                                                                            mainSystem.WriteToFile(Startdate.ToString() + phone_to_BD + zalo_Content + Msg_Content + "1");
                                                                            check_SendMsg = _Hr_Zalo_Oa.SendMsgZaloBoolean(zalo_User_Id, phone_to_BD, zalo_Content, zalo_File, out zalo_Result);
                                                                            result_Send_Zalo = zalo_Result;
                                                                        }
                                                                    }
                                                                    mainSystem.WriteToFile(Startdate.ToString() + phone_to_BD + zalo_Content + Msg_Content + "2");
                                                                    // Status 2 is recorded on success. On failure the
                                                                    // result text gets a prefix so the log message shows
                                                                    // the failure.
                                                                    if (check_SendMsg)
                                                                    {
                                                                        status_Send_Zalo = 2;
                                                                    }
                                                                    else
                                                                    {
                                                                        result_Send_Zalo = "Zalo failure: " + result_Send_Zalo;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    #endregion

                                                    // Final trace before the log record is written,
                                                    // reached whether or not any channel was sent.
                                                    mainSystem.WriteToFile(Startdate.ToString() + phone_to_BD + Msg_Content + "3");
                                                    // Clearing the list after each send lets a non-group
                                                    // configuration start afresh with the next employee.
                                                    List_Content_Send = string.Empty;
                                                    mailGuId = Guid.Empty;
                                                    // One log record per send, holding Startdate, the
                                                    // client machine name and IP from UserInfo, the
                                                    // employee and the type. The message joins the email
                                                    // result, the Zalo result and the subject with "_";
                                                    // the SMS result is not part of it.
                                                    _Hr_Notifications_Log.Logging(Startdate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                                        row["MaNV"].ToString(), row["Employee_Name"].ToString(), _row["Notifications_config"].ToString(),
                                                        result_Send_Email + "_" + result_Send_Zalo + "_" + Subject_Noti,
                                                        mailToAddresses, mailCCAddresses, mailBCCAddresses,
                                                        status_Send_Email, status_Send_SMS, status_Send_Zalo, mailGuId);
                                                }
                                            }
                                        }
                                    }
                                    catch (GARRERIAException exGarreria)
                                    {
                                        // A project exception in this configuration is appended to
                                        // message, and the loop carries on with the next
                                        // configuration.
                                        message = message + "_" + exGarreria.ToString();
                                    }
                                    // continue ends this row here, so the per-unit block below,
                                    // which requires ByPass_Process, is never reached for a row
                                    // handled above; the finally runs first.
                                    continue;
                                }
                                finally
                                {
                                    // Saves the log whenever its in-memory table has rows, on
                                    // every exit from the try, including continue.
                                    if (_Hr_Notifications_Log != null)
                                    {
                                        if (_Hr_Notifications_Log.DataTable.Rows.Count > 0)
                                        {
                                            _Hr_Notifications_Log.UpdateData();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Per-unit block for rows with ByPass_Process set. Only Send_Email and
                    // Send_Msg enable it, so Send_Zalo_Oa has no effect here, and no CC or BCC
                    // lists are used.
                    if (_row.RowState != DataRowState.Deleted)
                    {
                        if (Convert.ToBoolean(_row["Send_Email"]) || Convert.ToBoolean(_row["Send_Msg"]))
                        {
                            if (Convert.ToBoolean(_row["ByPass_Process"]))
                            {
                                try
                                {
                                    try
                                    {
                                        // Same type filter, window and log reload as in the
                                        // per-employee block, completed before any check_had_log
                                        // call.
                                        if (Notications_Type_List.Trim().Length > 0)
                                        {
                                            if (!GlobalFunctions.InList(_row["Notifications_config"].ToString().Trim(), Notications_Type_List)) continue;
                                        }
                                        var Range_Time_From = Convert.ToInt32(_row["Range_Time_From"]);
                                        var Interval_Log = Convert.ToInt32(_row["Interval_Log"]);
                                        var End_Day = Now.AddDays(Range_Time_From);

                                        _Hr_Notifications_Log.Start_day = Now.AddDays(-Interval_Log);
                                        _Hr_Notifications_Log.End_day = End_Day;
                                        _Hr_Notifications_Log.Notifications_type = _row["Notifications_config"].ToString();
                                        _Hr_Notifications_Log.LoadData();
                                        // img_id plays the role of img_file_id in this block.
                                        // Img_Url is not read here, so the skip test below needs a
                                        // report file, SendEmail_Content or Msg_Content.
                                        img_id = 0;
                                        string file_nameUp = string.Empty;
                                        string Subject_Noti = _row["Subject_Noti"].ToString();
                                        string Msg_Content = _row["Msg_Content"].ToString();
                                        string SendEmail_Content = _row["SendEmail_Content"].ToString();

                                        try
                                        {
                                            if (_row["Img_Info"].ToString().Length > 0)
                                            {
                                                img_id = Convert.ToDecimal(_row["Img_Info"]);
                                                file_nameUp = __Hr_Notifications_Config.GetFile(img_id);
                                            }
                                        }
                                        catch { }

                                        if (file_nameUp == string.Empty)
                                        {
                                            if (SendEmail_Content.Length < 1)
                                            {
                                                if (Msg_Content.Length < 1)
                                                {
                                                    continue;
                                                }
                                            }
                                        }

                                        // Each row of this table is a unit with a PrOrg_Code and a
                                        // Send_Warning_Email list; the employee table is scanned
                                        // once for every unit.
                                        DataTable dtPrOrgNotifi = new Dm_Send_Notification_Auto(mainSystem, true).GetListPrOrgSendNotice();

                                        Startdate = Functions.GetDateTimeServer(mainSystem);
                                        Startdate = new DateTime(Startdate.Year, Startdate.Month, Startdate.Day, Startdate.Hour, Startdate.Minute, 0);

                                        // allow_SendEmail, the list and is_Logged persist across
                                        // all units of this configuration rather than being reset
                                        // for each unit.
                                        bool allow_SendEmail = false;
                                        string List_Content_Send = string.Empty;
                                        bool is_Logged = false;
                                        foreach (DataRow _RowPrOrg in dtPrOrgNotifi.Rows)
                                        {
                                            // row_count keeps counting across units, so after the
                                            // k-th unit it equals k times
                                            // dataEmployees.Rows.Count. With 2 units and 50
                                            // employees it ends at 100.
                                            foreach (DataRow row in dataEmployees.Rows)
                                            {
                                                row_count++;
                                                if (row.RowState != DataRowState.Deleted)
                                                {
                                                    employee_Code = row["MaNV"].ToString();
                                                    // The last character of PrOrg_Code_List is dropped
                                                    // and the rest is split on commas. The employee
                                                    // belongs to the unit when one part equals
                                                    // PrOrg_Code exactly; for "U1,U2," the parts are
                                                    // "U1" and "U2". An empty list matches no unit.
                                                    if (row["PrOrg_Code_List"].ToString().Length > 0)
                                                    {
                                                        string prOrg_Code_List = row["PrOrg_Code_List"].ToString().Remove(row["PrOrg_Code_List"].ToString().Length - 1);
                                                        if (prOrg_Code_List.Split(new char[] { ',' }).ToList().FindIndex(x => x == _RowPrOrg["PrOrg_Code"].ToString()) > -1)
                                                        {
                                                            // The already-logged exception compares row_count
                                                            // with a single pass of the table, so only the last
                                                            // employee of the first unit can set is_Logged. In
                                                            // later units row_count never equals that count
                                                            // again, and logged employees are always skipped.
                                                            if (__Hr_Notifications_Config.check_had_log(_Hr_Notifications_Log.DataTable, _row["Notifications_config"].ToString(), row["MaNV"].ToString(), Startdate))
                                                            {
                                                                if (row_count != dataEmployees.Rows.Count) continue;
                                                                is_Logged = true;
                                                            }

                                                            if (row[Employee_Status_Field].ToString() == serviceEmployee_Status_Default)
                                                            {
                                                                // In this block, CHECK_SERVICE_STATUS and the dated
                                                                // rules below have no Check_Employee_List override.
                                                                if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CHECK_SERVICE_STATUS && !allow_SendEmail)
                                                                {
                                                                    allow_SendEmail = true;
                                                                    List_Content_Send = Check_Service_Status_Content;
                                                                }
                                                                #region TỰ ĐỘNG GỬI THÔNG BÁO HỢP ĐỒNG HẾT HẠN
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CONTRACT_EXP
                                                                    && row["Contract_type_Code"].ToString() != Check_Contract_type
                                                                    && row["Contract_to_date"] != null
                                                                    && row["Contract_to_date"] != DBNull.Value
                                                                    && Convert.ToDateTime(row["Contract_to_date"]).CompareTo(Now.AddDays(Convert.ToInt16(row["Num_Day_Warning"]))) <= 0)
                                                                {
                                                                    // CONTRACT_EXP folds the nested checks of the
                                                                    // per-employee block into one && chain.
                                                                    // Short-circuiting keeps Convert.ToDateTime from
                                                                    // running on a DBNull value.
                                                                    List_Content_Send = List_Content_Send + "'" + row["Employee_Code"].ToString() + "',";
                                                                }
                                                                #endregion
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.WORK_OFF)
                                                                {
                                                                    if (Hr_Employee_Status.IS_Employee_Status_WorkOff(mainSystem, employee_Code, End_Day, Query_employees_labor_contract))
                                                                    {
                                                                        List_Content_Send = List_Content_Send + "'" + row["Employee_Code"].ToString() + "',";
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.BIRTHDAY)
                                                                {
                                                                    if (row["Birthday"] != null)
                                                                    {
                                                                        if (row["Birthday"] != DBNull.Value)
                                                                        {
                                                                            DateTime dateBirthday = Convert.ToDateTime(row["Birthday"]);
                                                                            if (dateBirthday.CompareTo(Now) == 0)
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_8_3)
                                                                {
                                                                    if (Now.Day == 8 && Now.Month == 3)
                                                                    {
                                                                        if (row["Gender_Code"].ToString() == Gender_Female)
                                                                        {
                                                                            List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_30_4)
                                                                {
                                                                    // CM_30_4 here depends only on the date, with no
                                                                    // listed-employee override.
                                                                    if (Now.Day == 30 && Now.Month == 4)
                                                                    {
                                                                        List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.CM_20_10)
                                                                {
                                                                    if (Now.Day == 20 && Now.Month == 10)
                                                                    {
                                                                        if (row["Gender_Code"].ToString() == Gender_Female)
                                                                        {
                                                                            // Female employees qualify on this day only with
                                                                            // Dept_Code equal to Dept_Code_CM_20_10 or empty.
                                                                            if (row["Dept_Code"].ToString() == Dept_Code_CM_20_10 || row["Dept_Code"].ToString() == "")
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                //Gửi thư chúc mừng thâm niên
                                                                else if (_row["Notifications_config"].ToString().StartsWith(Hr_Notifications_Type.SEND_EMAIL_SENIORITY))
                                                                {
                                                                    if (row["Work_Start_Date"] != null)
                                                                    {
                                                                        if (row["Work_Start_Date"] != DBNull.Value)
                                                                        {
                                                                            var Work_Start_Date = Convert.ToDateTime(row["Work_Start_Date"]);
                                                                            var yearNotificationTime = 1;
                                                                            try
                                                                            {
                                                                                Match yearTimeSeniority = Regex.Match(_row["Notifications_config"].ToString(), @"\d+(?=_)");
                                                                                yearNotificationTime = yearTimeSeniority.Success ? int.Parse(yearTimeSeniority.Value) : 1;
                                                                            }
                                                                            catch (Exception)
                                                                            {
                                                                            }
                                                                            DateTime Num_Day_Warning = Work_Start_Date.AddYears(yearNotificationTime);
                                                                            if (Num_Day_Warning.CompareTo(Now) == 0)
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.RETIREMENT_AGE)
                                                                {
                                                                    if (row["Retirement_Age"] != null)
                                                                    {
                                                                        if (row["Retirement_Age"] != DBNull.Value)
                                                                        {
                                                                            if (row["Gender_Code"] != null)
                                                                            {
                                                                                if (row["Gender_Code"] != DBNull.Value)
                                                                                {
                                                                                    if ((Convert.ToInt32(row["Retirement_Age"]) >= Retirement_Age_Female && row["Gender_Code"].ToString() == Gender_Female)
                                                                                        || (Convert.ToInt32(row["Retirement_Age"]) >= Retirement_Age_Male && row["Gender_Code"].ToString() == Gender_Male))
                                                                                    {
                                                                                        List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.POSITION_EXP)
                                                                {
                                                                    if (row["Position_Update_Date_To_Date"] != null)
                                                                    {
                                                                        if (row["Position_Update_Date_To_Date"] != DBNull.Value)
                                                                        {
                                                                            var Position_Update_Date_To_Date = Convert.ToDateTime(row["Position_Update_Date_To_Date"]);
                                                                            if ((Position_Update_Date_To_Date).CompareTo(Now) >= 0 && (Position_Update_Date_To_Date).CompareTo(End_Day) <= 0)
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["Position_MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.MATERNITY_LEAVE)
                                                                {
                                                                    if (row["AllowanceStartDate"] != null)
                                                                    {
                                                                        if (row["AllowanceStartDate"] != DBNull.Value)
                                                                        {
                                                                            var AllowanceStartDate = Convert.ToDateTime(row["AllowanceStartDate"]);
                                                                            if ((AllowanceStartDate).CompareTo(Now) >= 0 && (AllowanceStartDate).CompareTo(End_Day) <= 0)
                                                                            {
                                                                                // Unlike the per-employee block, the maternity code
                                                                                // here carries an N prefix.
                                                                                List_Content_Send = List_Content_Send + "N'" + row["Maternity_MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_IDENTITY)
                                                                {
                                                                    if (row["IDNo_Exp"] != null)
                                                                    {
                                                                        if (row["IDNo_Exp"] != DBNull.Value)
                                                                        {
                                                                            var IDNo_Exp = Convert.ToDateTime(row["IDNo_Exp"]);
                                                                            if ((IDNo_Exp).CompareTo(Now) >= 0 && (IDNo_Exp).CompareTo(End_Day) <= 0)
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_PASSPORT)
                                                                {
                                                                    if (row["PassportNo_Exp_Date"] != null)
                                                                    {
                                                                        if (row["PassportNo_Exp_Date"] != DBNull.Value)
                                                                        {
                                                                            var PassportNo_Exp_Date = Convert.ToDateTime(row["PassportNo_Exp_Date"]);
                                                                            if ((PassportNo_Exp_Date).CompareTo(Now) >= 0 && (PassportNo_Exp_Date).CompareTo(End_Day) <= 0)
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_WORK_PERMIT)
                                                                {
                                                                    if (row["WorkingPermitNo_Exp"] != null)
                                                                    {
                                                                        if (row["WorkingPermitNo_Exp"] != DBNull.Value)
                                                                        {
                                                                            var WorkingPermitNo_Exp = Convert.ToDateTime(row["WorkingPermitNo_Exp"]);
                                                                            if ((WorkingPermitNo_Exp).CompareTo(Now) >= 0 && (WorkingPermitNo_Exp).CompareTo(End_Day) <= 0)
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EXP_VISA)
                                                                {
                                                                    if (row["VisaNo_Exp_Date"] != null)
                                                                    {
                                                                        if (row["VisaNo_Exp_Date"] != DBNull.Value)
                                                                        {
                                                                            var VisaNo_Exp_Date = Convert.ToDateTime(row["VisaNo_Exp_Date"]);
                                                                            if ((VisaNo_Exp_Date).CompareTo(Now) >= 0 && (VisaNo_Exp_Date).CompareTo(End_Day) <= 0)
                                                                            {
                                                                                List_Content_Send = List_Content_Send + "'" + row["MaNV"].ToString() + "',";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.NEW_EMPLOYEE)
                                                                {
                                                                    var Join_DateNew = Convert.ToDateTime(row["Join_DateNew"]);
                                                                    if ((Join_DateNew).CompareTo(Now) >= 0 && (Join_DateNew).CompareTo(End_Day) <= 0)
                                                                    {
                                                                        List_Content_Send = List_Content_Send + "N'" + row["MaNV"].ToString() + "',";
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EDIT_POSITION)
                                                                {
                                                                    var Update_Job = Convert.ToDateTime(row["Update_Job"]);
                                                                    if ((Update_Job).CompareTo(_Hr_Notifications_Log.Start_day) >= 0 && (Update_Job).CompareTo(End_Day) <= 0)
                                                                    {
                                                                        if (row["Position_OldCode"].ToString() != row["Position_Code"].ToString())
                                                                        {
                                                                            // EDIT_POSITION codes also carry the N prefix in
                                                                            // this block.
                                                                            List_Content_Send = List_Content_Send + "N'" + row["MaNV"].ToString() + "',";
                                                                        }
                                                                    }
                                                                }
                                                                else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.EDIT_PR_ORGANIZATION)
                                                                {
                                                                    var Update_Job = Convert.ToDateTime(row["Update_Job"]);
                                                                    if ((Update_Job).CompareTo(_Hr_Notifications_Log.Start_day) >= 0 && (Update_Job).CompareTo(End_Day) <= 0)
                                                                    {
                                                                        if (row["PrOrg_OldCode"].ToString() != row["PrOrg_Code"].ToString())
                                                                        {
                                                                            List_Content_Send = List_Content_Send + "N'" + row["MaNV"].ToString() + "',";
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (_row["Notifications_config"].ToString() == Hr_Notifications_Type.WORK_OFF)
                                                            {
                                                                var Join_DateNew = Convert.ToDateTime(row["Join_DateNew"]);
                                                                if ((Join_DateNew).CompareTo(_Hr_Notifications_Log.Start_day) >= 0 && (Join_DateNew).CompareTo(End_Day) <= 0)
                                                                {
                                                                    List_Content_Send = List_Content_Send + "N'" + row["MaNV"].ToString() + "',";
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Same last-code removal as in the per-employee
                                                    // block. It is triggered once is_Logged has been set
                                                    // at the end of the first unit.
                                                    if (is_Logged)
                                                    {
                                                        if (List_Content_Send.Length > 0)
                                                        {
                                                            string[] array = List_Content_Send.Split(new char[] { ',' });
                                                            List_Content_Send = List_Content_Send.Replace(array[Math.Max(array.Length - 2, 0)], "").Replace(",,", ",").TrimStart(',');
                                                        }
                                                    }

                                                    // Group sends fire at the end of the first unit pass
                                                    // or at the end of the last one (employees times
                                                    // units), each time only with a report file and
                                                    // collected codes. Without Send_Group, every
                                                    // non-empty list is sent at once. Recipient fields
                                                    // are read from the employee row at which the send
                                                    // fires.
                                                    if (Convert.ToBoolean(_row["Send_Group"]) && (file_nameUp != string.Empty && (row_count == dataEmployees.Rows.Count && List_Content_Send.Length > 0))
                                                        || (Convert.ToBoolean(_row["Send_Group"]) && (file_nameUp != string.Empty && (row_count == dataEmployees.Rows.Count * dtPrOrgNotifi.Rows.Count && List_Content_Send.Length > 0))
                                                            || !Convert.ToBoolean(_row["Send_Group"]) && List_Content_Send.Length > 0))
                                                    {
                                                        string result_Send_Email = string.Empty;
                                                        string result_Send_SMS = string.Empty;
                                                        short status_Send_Email = 0;
                                                        short status_Send_SMS = 0;
                                                        // Recipients come from the employee's address, the
                                                        // department address and the unit's warning list.
                                                        List<MailAddress> mailToAddresses = new List<MailAddress>();

                                                        if (Convert.ToBoolean(_row["Send_Email"]))
                                                        {
                                                            if (Convert.ToBoolean(_row["AddEmployeeEmail"]))
                                                            {
                                                                if (row["Staff_Email"].ToString().Trim().Length > 0)
                                                                {
                                                                    if (row["Staff_Email"].ToString().Contains(@"@"))
                                                                    {
                                                                        if (!row["Staff_Email"].ToString().Trim().Contains(@" "))
                                                                        {
                                                                            mailToAddresses.Add(new MailAddress(row["Staff_Email"].ToString().Trim(), row["Fullname"].ToString()));
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            if (Convert.ToBoolean(_row["AddDeptTree_Email"]))
                                                            {
                                                                if (row["Work_Dept_Mail"] != null)
                                                                {
                                                                    if (row["Work_Dept_Mail"] != DBNull.Value)
                                                                    {
                                                                        if (row["Work_Dept_Mail"].ToString().Trim().Length > 0)
                                                                        {
                                                                            if (row["Work_Dept_Mail"].ToString().Contains(@"@"))
                                                                            {
                                                                                if (!row["Work_Dept_Mail"].ToString().Trim().Contains(@" "))
                                                                                {
                                                                                    mailToAddresses.Add(new MailAddress(row["Work_Dept_Mail"].ToString().Trim(), row["Work_Dept_Name"].ToString().Trim()));
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            // The unit's Send_Warning_Email list takes the place
                                                            // of the configuration's Send_To_Email, with the
                                                            // same address checks.
                                                            foreach (var item in _RowPrOrg["Send_Warning_Email"].ToString().Split(new char[] { ';' }))
                                                            {
                                                                if (item.Trim().Length > 0)
                                                                {
                                                                    if (item.Contains(@"@"))
                                                                    {
                                                                        if (!item.Trim().Contains(@" "))
                                                                        {
                                                                            mailToAddresses.Add(new MailAddress(item.Trim(), item));
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // As in the per-employee block, with no To address
                                                            // the employee is skipped entirely, including SMS
                                                            // and logging.
                                                            if (mailToAddresses.Count == 0)
                                                            {
                                                                List_Content_Send = string.Empty;
                                                                continue;
                                                            }

                                                            byte[] photo = null;
                                                            string Email_Content = string.Empty;
                                                            if (file_nameUp != string.Empty)
                                                            {
                                                                // The report receives the codes gathered so far,
                                                                // across units, in the same parenthesised form.
                                                                Email_Content = RenderReportBody(_row["Notifications_config"].ToString(), file_nameUp, 0, "(" + List_Content_Send.Remove(List_Content_Send.Length - 1) + ")", ref photo);
                                                            }
                                                            else if (SendEmail_Content.Length > 0)
                                                            {
                                                                Email_Content = SendEmail_Content;
                                                            }
                                                            else if (Msg_Content.Length > 0)
                                                            {
                                                                Email_Content = Msg_Content;
                                                            }

                                                            if (Email_Content.Length > 0)
                                                            {
                                                                if (file_nameUp == string.Empty)
                                                                {
                                                                    while (Email_Content.IndexOf('{') >= 0)
                                                                    {
                                                                        string columnMail = Email_Content.Substring(Email_Content.IndexOf('{') + 1, Email_Content.IndexOf('}') - Email_Content.IndexOf('{') - 1);
                                                                        if (columnMail.Length > 0)
                                                                        {
                                                                            if (dataEmployees.Columns.Contains(columnMail))
                                                                            {
                                                                                if (row[columnMail] != null)
                                                                                {
                                                                                    if (row[columnMail] != DBNull.Value)
                                                                                    {
                                                                                        string valueColumn = string.Empty;
                                                                                        if (dataEmployees.Columns[columnMail].DataType == typeof(System.DateTime))
                                                                                        {
                                                                                            valueColumn = Convert.ToDateTime(row[columnMail]).ToString(Email_Content_DateFormat);
                                                                                        }
                                                                                        else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Decimal))
                                                                                        {
                                                                                            valueColumn = Convert.ToDecimal(row[columnMail]).ToString(Email_Content_NumberFormat);
                                                                                        }
                                                                                        else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Int32))
                                                                                        {
                                                                                            valueColumn = Convert.ToInt32(row[columnMail]).ToString(Email_Content_NumberFormat2);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            valueColumn = row[columnMail].ToString();
                                                                                        }
                                                                                        Email_Content = Email_Content.Replace("{" + columnMail + "}", valueColumn);
                                                                                        continue;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        Email_Content = Email_Content.Replace("{" + columnMail + "}", columnMail);
                                                                    }
                                                                }
                                                            }

                                                            try
                                                            {
                                                                // Same HTML path for BIRTHDAY and seniority emails
                                                                // with a report, using either the redirect
                                                                // placeholder or a LinkedResource.
                                                                if (file_nameUp != string.Empty
                                                                    && ((_row["Notifications_config"].ToString() == Hr_Notifications_Type.BIRTHDAY)
                                                                        || (_row["Notifications_config"].ToString().StartsWith(Hr_Notifications_Type.SEND_EMAIL_SENIORITY))))
                                                                {
                                                                    LinkedResource res_img_cache = null;
                                                                    Email_Content = Email_Content_Source_HTML_Start + WebUtility.HtmlDecode(Email_Content);
                                                                    if (photo != null)
                                                                    {
                                                                        mailGuId = Guid.NewGuid();
                                                                        string img_cache_cid = mailGuId.ToString();
                                                                        if (email_Default_Redirect)
                                                                        {
                                                                            img_cache_cid = @"cid:{{dataCid}}";
                                                                            __Hr_Notifications_Config.bytesImg = photo;
                                                                        }
                                                                        else
                                                                        {
                                                                            res_img_cache = new LinkedResource(new MemoryStream(photo), MediaTypeNames.Image.Jpeg);
                                                                            res_img_cache.ContentId = img_cache_cid;
                                                                            img_cache_cid = "cid:" + img_cache_cid;
                                                                        }
                                                                        Email_Content = Email_Content + Img_Link_Content_Start + img_cache_cid + Img_Link_Content_End;
                                                                    }
                                                                    Email_Content = Email_Content + Email_Content_Source_HTML_End;
                                                                    AlternateView avSendEmail = AlternateView.CreateAlternateViewFromString(Email_Content, null, MediaTypeNames.Text.Html);
                                                                    if (res_img_cache != null)
                                                                    {
                                                                        avSendEmail.LinkedResources.Add(res_img_cache);
                                                                    }
                                                                    // CC and BCC are fresh empty lists in this block,
                                                                    // both here and in the log record.
                                                                    result_Send_Email = __Hr_Notifications_Config.SendEmail(mailToAddresses, new List<MailAddress>(), new List<MailAddress>(), Subject_Noti, avSendEmail, false,
                                                                        MailServerIP_SendMail,
                                                                        MailServerPort_SendMail,
                                                                        MailServerPassword_SendMail, EnableSsl_SendMail,
                                                                        Timeout_SendMail, StartTimeTLS_SendMail, ReplyAddress_SendMail, Email_Content);
                                                                }
                                                                else
                                                                {
                                                                    result_Send_Email = __Hr_Notifications_Config.SendEmail(mailToAddresses, new List<MailAddress>(), new List<MailAddress>(), Subject_Noti, Email_Content, false,
                                                                        MailServerIP_SendMail,
                                                                        MailServerPort_SendMail,
                                                                        MailServerPassword_SendMail, EnableSsl_SendMail,
                                                                        Timeout_SendMail, StartTimeTLS_SendMail, ReplyAddress_SendMail);
                                                                }
                                                                if (result_Send_Email == "True")
                                                                {
                                                                    status_Send_Email = 1;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Here the failure goes to ExceptionManager.LogError
                                                                // instead of the service file log, and status 5 is
                                                                // recorded.
                                                                status_Send_Email = 5;
                                                                mainSystem.ExceptionManager.LogError(ex.Message);
                                                            }
                                                        }

                                                        string phone_to_BD = row["Phone"].ToString().Trim();
                                                        string phone_to_CM = _row["Send_To_Phone"].ToString();

                                                        #region Send SMS
                                                        if (Convert.ToBoolean(_row["Send_Msg"]))
                                                        {
                                                            // Same phone condition as in the per-employee block:
                                                            // the configured phone, or the employee's phone when
                                                            // AddEmployeeEmail is on.
                                                            if (Convert.ToBoolean(_row["AddEmployeeEmail"]) && phone_to_BD.Length > 0 || phone_to_CM.Length > 0)
                                                            {
                                                                string strMsgText = string.Empty;
                                                                if (Msg_Content.Length > 0)
                                                                {
                                                                    strMsgText = HtmlUtils.HtmlDecode(Msg_Content);
                                                                }
                                                                if (strMsgText.Length > 0)
                                                                {
                                                                    while (strMsgText.IndexOf('{') >= 0)
                                                                    {
                                                                        string columnMail = strMsgText.Substring(strMsgText.IndexOf('{') + 1, strMsgText.IndexOf('}') - strMsgText.IndexOf('{') - 1);
                                                                        if (columnMail.Length > 0)
                                                                        {
                                                                            if (dataEmployees.Columns.Contains(columnMail))
                                                                            {
                                                                                if (row[columnMail] != null)
                                                                                {
                                                                                    if (row[columnMail] != DBNull.Value)
                                                                                    {
                                                                                        if (row[columnMail].ToString().Length > 0)
                                                                                        {
                                                                                            string valueColumn = string.Empty;
                                                                                            if (dataEmployees.Columns[columnMail].DataType == typeof(System.DateTime))
                                                                                            {
                                                                                                valueColumn = Convert.ToDateTime(row[columnMail]).ToString(Email_Content_DateFormat);
                                                                                            }
                                                                                            else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Decimal))
                                                                                            {
                                                                                                valueColumn = Convert.ToDecimal(row[columnMail]).ToString(Email_Content_NumberFormat);
                                                                                            }
                                                                                            else if (dataEmployees.Columns[columnMail].DataType == typeof(System.Int32))
                                                                                            {
                                                                                                valueColumn = Convert.ToInt32(row[columnMail]).ToString(Email_Content_NumberFormat2);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                valueColumn = row[columnMail].ToString();
                                                                                            }
                                                                                            strMsgText = strMsgText.Replace("{" + columnMail + "}", valueColumn);
                                                                                            continue;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        strMsgText = strMsgText.Replace("{" + columnMail + "}", columnMail);
                                                                    }
                                                                }
                                                                // Same 10,000-character limit. The configured phone
                                                                // is sent to before the employee's phone, and the
                                                                // later result overwrites the earlier one.
                                                                if (strMsgText.Length < 10000)
                                                                {
                                                                    if (phone_to_CM.Length > 0)
                                                                    {
                                                                        result_Send_SMS = __Hr_Notifications_Config.SendSMS(Sms_Api_Url, Sms_User_Name, Sms_Api_Key, Sms_Password, Sms_Brand_Name, phone_to_CM, strMsgText, "");
                                                                    }
                                                                    if (Convert.ToBoolean(_row["AddEmployeeEmail"]))
                                                                    {
                                                                        if (phone_to_BD.Length > 0)
                                                                        {
                                                                            result_Send_SMS = __Hr_Notifications_Config.SendSMS(Sms_Api_Url, Sms_User_Name, Sms_Api_Key, Sms_Password, Sms_Brand_Name, phone_to_BD, strMsgText, "");
                                                                        }
                                                                    }
                                                                    if (result_Send_SMS == string.Empty)
                                                                    {
                                                                        result_Send_SMS = "Send SMS success";
                                                                        status_Send_SMS = 1;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        #endregion

                                                        List_Content_Send = string.Empty;
                                                        mailGuId = Guid.Empty;
                                                        // The log message joins the email and SMS results
                                                        // with the subject, and the Logging overload used
                                                        // here takes no Zalo status.
                                                        _Hr_Notifications_Log.Logging(Startdate, mainSystem.UserInfo.ClientMachineName, mainSystem.UserInfo.ClientIP,
                                                            row["MaNV"].ToString(), row["Employee_Name"].ToString(), _row["Notifications_config"].ToString(),
                                                            result_Send_Email + "_" + result_Send_SMS + "_" + Subject_Noti,
                                                            mailToAddresses, new List<MailAddress>(), new List<MailAddress>(),
                                                            status_Send_Email, status_Send_SMS, mailGuId);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (GARRERIAException exGarreria)
                                    {
                                        // A project exception in this configuration is appended to
                                        // message and processing moves to the next configuration
                                        // row.
                                        message = message + "_" + exGarreria.ToString();
                                    }
                                }
                                finally
                                {
                                    if (_Hr_Notifications_Log != null)
                                    {
                                        if (_Hr_Notifications_Log.DataTable.Rows.Count > 0)
                                        {
                                            _Hr_Notifications_Log.UpdateData();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (GARRERIAException exGarreria)
            {
                // A project exception raised outside the per-configuration handlers, for example
                // while loading employees, replaces all collected messages.
                message = exGarreria.ToString();
            }
            // Returns the collected messages, or an empty string when nothing was caught.
            return message;
        }
    }
}
