/*
 * Sends a notification mail whose body comes from a database template. SendMail loads the template
 * by MailID through CtrlDB and fills its {name} placeholders from a dictionary. It applies the
 * pickup-directory delivery setting when one is configured and sends through SmtpClient. Any
 * exception is turned into its message text, so callers test the returned string for emptiness
 * instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using TM.Controller;

namespace BL.Message.BIZ
{
    /// <summary>
    /// 通知信件：以資料庫中的郵件範本組成信件並寄出（寄送方式依 Web.config 的 mailSettings）。
    /// </summary>
    public static class BLMail
    {
        /// <summary>
        /// 以第 MailID 號範本寄信；範本中的 {名稱} 以 Args 的值代入（未提供者代入空字串）。
        /// </summary>
        /// <returns>成功為空字串，失敗為錯誤訊息。</returns>
        public static string SendMail(List<MailAddress> Receivers, string Subject, int MailID, Dictionary<string, string> Args)
        {
            try
            {
                SQLScript script = new SQLScript();
                script.SQL = "SELECT Body FROM msgMailTemplate WHERE MailID = @MailID";
                DataTable dt = CtrlDB.ExecQuery(script, new DBParam("@MailID", MailID));
                // A missing template is reported as text, not as an exception, and nothing is
                // sent.
                if (dt.Rows.Count == 0)
                    return "找不到編號 " + MailID + " 的郵件範本。";

                using (MailMessage message = new MailMessage())
                using (SmtpClient client = new SmtpClient())
                {
                    // Mono 的 SmtpClient 不讀取設定中的寄送方式與收件資料夾，故由此套用。
                    SmtpSection config = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    // With any other delivery method the client keeps the settings it was
                    // constructed with.
                    if (config != null && config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        client.DeliveryMethod = config.DeliveryMethod;
                        client.PickupDirectoryLocation = config.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    }
                    foreach (MailAddress receiver in Receivers)
                    {
                        message.To.Add(receiver);
                    }
                    message.Subject = Subject;
                    message.SubjectEncoding = Encoding.UTF8;
                    message.BodyEncoding = Encoding.UTF8;
                    // Each {word} is replaced by its value, or removed when Args lacks the name;
                    // e.g. the body "To {Name}: {No}" with Args {Name: X} becomes "To X: ". Braced
                    // text containing non-word characters is left as is.
                    message.Body = Regex.Replace(dt.Rows[0]["Body"].ToString(), @"\{(\w+)\}",
                        m => Args.ContainsKey(m.Groups[1].Value) ? Args[m.Groups[1].Value] : string.Empty);
                    client.Send(message);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
