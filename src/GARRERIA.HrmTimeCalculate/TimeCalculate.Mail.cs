/*
 * Holds the mail-related parts of the TimeCalculate service: a single-value database lookup keyed
 * by phone, a static routine that runs the automatic mail send when the app config enables it, and
 * three report renderers. Each renderer picks a DevExpress report class from the notification type
 * with the same if/else chain and exports it. The output is an HTML string or image bytes, a PDF
 * MIME attachment, or a temporary HTML file. Unrecognised types give an empty string or null.
 * SendMailServiceAuto uses the shared static isEnabled flag to skip a run while a previous one is
 * still in progress.
 */
using System;
using System.ServiceProcess;
namespace GARRERIA.HrmTimeCalculate
{
    public partial class TimeCalculate : ServiceBase
    {
        /// <summary>
        /// Runs the SGROUPSSERVICE query formatted with the phone and returns the first column of
        /// the first row as text, or "" when the query yields no value.
        /// </summary>
        string QuerySingleValue(string phone)
        {
            // A null phone becomes an empty string, and single quotes are doubled before
            // formatting, so "O'Neil" goes into the SQL text as "O''Neil".
            string sqlZaloUser = string.Format(GARRERIA.HRMBusiness.ServiceGARRERIA.ServiceGARRERIA.SELECT_SGROUPSSERVICE_FORMAT, (phone ?? string.Empty).Replace("'", "''"));
            object result = mainSystem.DbMain.ExecuteScalar(mainSystem.DbMain.GetSqlStringCommand(sqlZaloUser));
            // ExecuteScalar returns null when there is no row; a database NULL comes back as
            // DBNull, whose ToString is also "".
            if (result != null)
            {
                return result.ToString();
            }
            return "";
        }
        /// <summary>
        /// Returns whether sending is switched on in the config, not whether mail went out: it
        /// still returns true when a run is skipped because one is in progress, and returns false
        /// after any exception.
        /// </summary>
        public static bool SendMailServiceAuto(GARRERIA.Base.Systems.GARRERIAMain garreriaMain)
        {
            try
            {
                // enableSendMail is read as an integer and then turned into a bool, so "1" enables
                // and "0" disables. A missing key converts to 0, and a non-numeric value throws
                // into the empty catch, so both leave sending off.
                bool enableTimer = false;//mặc định ko chạy
                #region lấy config gửi auto
                try
                {
                    //lấy config từ app
                    enableTimer = Convert.ToBoolean(Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["enableSendMail"]));
                }
                catch (Exception e) { }
                #endregion
                if (enableTimer)
                {
                    // Guard against overlapping runs: a second call while the flag is set does
                    // nothing.
                    if (!isEnabled)
                    {
                        isEnabled = true;
                        // Number of days handed to HRM_Send_Email_Log.Send.
                        int dayCount = 85;//mặc định là 85 ngày

                        #region lấy config gửi auto
                        try
                        {
                            //lấy config từ app
                            dayCount = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SendMailDayPreResidual"] ?? dayCount.ToString());
                        }
                        catch (Exception e) { }
                        #endregion
                        garreriaMain.WriteToFile("Start Send Mail... " + DateTime.Now.ToLongTimeString());
                        //thực hiện send mail
                        new GARRERIA.HRMUI.Systems.HRM_Send_Email_Log(garreriaMain).Send(dayCount);

                        garreriaMain.WriteToFile("End Send Mail... " + DateTime.Now.ToLongTimeString());
                        // Cleared after a normal run; the outer catch also clears it, so a failed
                        // send does not block later runs.
                        isEnabled = false;
                    }
                }

                return enableTimer;
            }
            catch (Exception ex)
            {
                // Reset here too, otherwise an exception thrown by Send would leave isEnabled
                // stuck at true and every later call would skip sending.
                isEnabled = false;
                garreriaMain.ExceptionManager.LogError("TimeCalculate --> TimerSendMail" + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Builds the report for the notification type. For BIRTHDAY and
        /// SEND_EMAIL_SENIORITY-prefixed types it writes a single image into reportImages and
        /// returns "". For the other handled types it returns HTML with images embedded and leaves
        /// reportImages unchanged. Unhandled types return "" at once without touching reportImages.
        /// </summary>
        private string RenderReportBody(string notificationType, string layoutFile, int employeeId, object filter, ref byte[] reportImages)
        {
            string html = "";
            DevExpress.XtraReports.UI.XtraReport xrpt = mainSystem.ReportTemplate;
            // Starts from mainSystem.ReportTemplate, but every matched branch replaces it and
            // every unmatched type returns early, so the template itself is never exported.
            if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.CONTRACT_EXP)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Warning_Contract_Exp(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.BIRTHDAY || notificationType == HRMBusiness.HR.Hr_Notifications_Type.CM_8_3
               || notificationType == HRMBusiness.HR.Hr_Notifications_Type.CM_20_10 || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_VISA || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_WORK_PERMIT || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_PASSPORT || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_IDENTITY || notificationType.StartsWith(HRMBusiness.HR.Hr_Notifications_Type.SEND_EMAIL_SENIORITY))
            {
                // Birthday, the two commemoration days, the visa, work-permit, passport and
                // identity expiry types, and any type starting with the seniority prefix all share
                // this report class.
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Alarm_Employee_Birthday(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.MATERNITY_LEAVE)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Alarm_Maternity_Leave(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.POSITION_EXP)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Hr_Position_Exp(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.RETIREMENT_AGE)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Retirement_Age(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.EDIT_POSITION)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Hr_Edit_Position(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else { return string.Empty; }

            if (xrpt != null)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                try
                {
                    // Must match the image-producing types above; a type left out of this test
                    // falls to the HTML branch.
                    if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.BIRTHDAY || notificationType.StartsWith(HRMBusiness.HR.Hr_Notifications_Type.SEND_EMAIL_SENIORITY))
                    {
                        DevExpress.XtraPrinting.ImageExportOptions options = new DevExpress.XtraPrinting.ImageExportOptions();
                        // SingleFile puts all pages into one image rather than one image per page.
                        options.ExportMode = DevExpress.XtraPrinting.ImageExportMode.SingleFile;
                        xrpt.ExportToImage(stream, options);
                        // Rewinds the stream, which export leaves at its end, so ToArray and the
                        // reader see the content from the start.
                        stream.Seek(0, System.IO.SeekOrigin.Begin);
                        reportImages = stream.ToArray();
                    }
                    else
                    {
                        DevExpress.XtraPrinting.HtmlExportOptions options1 = new DevExpress.XtraPrinting.HtmlExportOptions();
                        options1.EmbedImagesInHTML = true;
                        xrpt.ExportToHtml(stream, options1);
                        stream.Seek(0, System.IO.SeekOrigin.Begin);

                        // Reads the whole exported HTML as the mail body.
                        html = new System.IO.StreamReader(stream).ReadToEnd();
                    }


                }
                catch (GARRERIA.Base.Systems.GARRERIAException fex)
                {
                    // Only this exception type is caught here, and it is passed on to the caller;
                    // other exceptions propagate unchanged.
                    throw fex;
                }
                finally
                {
                    // Runs on success and failure, so the stream is closed before the method
                    // returns or rethrows.
                    stream.Close();
                    stream.Flush();//Clear resources        
                }

            }

            return html;
        }
        /// <summary>
        /// Exports the chosen report as PDF into the caller's memStream and wraps it in a base64
        /// MIME attachment with a temp-style .pdf file name. The attachment content reads from
        /// memStream, so the caller must keep that stream open until the message is written.
        /// Seniority types are not in this chain and, like other unhandled types, yield null.
        /// </summary>
        private MimeKit.MimePart CreateReportAttachment(string notificationType, string layoutFile, int employeeId, object filter, System.IO.MemoryStream memStream)
        {
            DevExpress.XtraReports.UI.XtraReport xrpt = mainSystem.ReportTemplate;
            MimeKit.MimePart attachment = null;
            if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.CONTRACT_EXP)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Warning_Contract_Exp(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.BIRTHDAY || notificationType == HRMBusiness.HR.Hr_Notifications_Type.CM_8_3
                || notificationType == HRMBusiness.HR.Hr_Notifications_Type.CM_20_10 || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_VISA || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_WORK_PERMIT || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_PASSPORT || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_IDENTITY)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Alarm_Employee_Birthday(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.MATERNITY_LEAVE)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Alarm_Maternity_Leave(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.POSITION_EXP)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Hr_Position_Exp(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.RETIREMENT_AGE)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Retirement_Age(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.EDIT_POSITION)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Hr_Edit_Position(mainSystem, notificationType, layoutFile, employeeId, filter);
            }
            else { return null; }

            if (xrpt != null)
            {
                try
                {
                    xrpt.ExportToPdf(memStream);
                    // Rewinds after export so the MIME content is read from the first byte of the
                    // PDF.
                    memStream.Seek(0, System.IO.SeekOrigin.Begin);

                    // Prepare the attachment for Message export
                    attachment = new MimeKit.MimePart("application", "pdf")
                    {
                        Content = new MimeKit.MimeContent(memStream, MimeKit.ContentEncoding.Default),
                        ContentDisposition = new MimeKit.ContentDisposition(MimeKit.ContentDisposition.Attachment),
                        ContentTransferEncoding = MimeKit.ContentEncoding.Base64,
                        FileName = GARRERIA.Base.Utilities.Functions.GetTempFilePathWithExtension(GARRERIA.Base.Utilities.Functions.TYPE_FILE_PDF)
                    };
                }
                catch (GARRERIA.Base.Systems.GARRERIAException fex)
                {
                    throw fex;
                }
            }
            return attachment;
        }
        /// <summary>
        /// Exports the report as HTML with embedded images to a new temp file and returns its path.
        /// Employee id 0 is passed to every report. An unhandled type returns "" without deleting
        /// the layout file; a GARRERIAException during export is logged and also returns "".
        /// </summary>
        private string RenderReportToTempFile(string notificationType, string layoutFile, object filter)
        {
            DevExpress.XtraReports.UI.XtraReport xrpt = mainSystem.ReportTemplate;
            if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.CONTRACT_EXP)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Warning_Contract_Exp(mainSystem, notificationType, layoutFile, 0, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.BIRTHDAY || notificationType == HRMBusiness.HR.Hr_Notifications_Type.CM_8_3
                || notificationType == HRMBusiness.HR.Hr_Notifications_Type.CM_20_10 || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_VISA || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_WORK_PERMIT || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_PASSPORT || notificationType == HRMBusiness.HR.Hr_Notifications_Type.EXP_IDENTITY)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Alarm_Employee_Birthday(mainSystem, notificationType, layoutFile, 0, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.MATERNITY_LEAVE)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Alarm_Maternity_Leave(mainSystem, notificationType, layoutFile, 0, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.POSITION_EXP)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Hr_Position_Exp(mainSystem, notificationType, layoutFile, 0, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.RETIREMENT_AGE)
            {
                xrpt = new GARRERIA.HRMUI.HR.Rpt_Retirement_Age(mainSystem, notificationType, layoutFile, 0, filter);
            }
            else if (notificationType == HRMBusiness.HR.Hr_Notifications_Type.EDIT_POSITION)
            {
                xrpt = new GARRERIA.HRMBusiness.HR.Rpt_Hr_Edit_Position(mainSystem, notificationType, layoutFile, 0, filter);
            }
            else { return string.Empty; }

            if (xrpt != null)
            {
                try
                {
                    DevExpress.XtraPrinting.HtmlExportOptions options;
                    options = new DevExpress.XtraPrinting.HtmlExportOptions();
                    options.EmbedImagesInHTML = true;

                    // The path comes from the shared helper with the HTML extension; the caller
                    // receives it and owns the file afterwards.
                    string fileName = Base.Utilities.Functions.GetTempFilePathWithExtension(GARRERIA.Base.Utilities.Functions.TYPE_FILE_HTML);
                    xrpt.ExportToHtml(fileName, options);
                    return fileName;
                }
                catch (GARRERIA.Base.Systems.GARRERIAException fex)
                {
                    mainSystem.ExceptionManager.LogError("TimeCalculate --> RenderReportToTempFile" + fex.Message);
                    return string.Empty;
                }
                finally
                {
                    // Deletes the layout file after every export attempt, successful or not, so
                    // callers cannot reuse layoutFile once a report has been built from it.
                    GARRERIA.Base.Utilities.Functions.FileDelete(layoutFile);
                }
            }
            return string.Empty;
        }
    }
}
