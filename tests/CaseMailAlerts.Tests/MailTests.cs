using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace CaseMailAlerts.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Send's first line for each mail, which is the From header, a space, then the Subject
        /// header.
        /// </summary>
        const string Sender = "\"Legal Dashboard\" <donotreply@mail.example> Case Status Update Dashboard";
        static readonly string Pickup = Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "..", "stubs", "MailService", "mail");
        readonly operation oper = new operation();

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with no cases, the single
        /// AHRO division 1 mail row and an empty pickup folder.
        /// </summary>
        public MailTests()
        {
            oper.sqdelete("DELETE FROM CASE_MASTER");
            oper.sqdelete("DELETE FROM CM_AUTOEMAIL_MAST");
            oper.sqinsert("INSERT INTO CM_AUTOEMAIL_MAST VALUES ('AHRO', 1, 'CASE_MAIL_ALERTS', 'ahro@corp.example', 'ahro.cc@corp.example', 'ahro.bcc@corp.example')");
            foreach (string file in Directory.GetFiles(Pickup, "*.eml"))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// CallerFilePath makes the compiler fill in this file's path, so Pickup is found from the
        /// source tree and not from the build output folder.
        /// </summary>
        static string SourceFile([CallerFilePath] string path = "")
        {
            return path;
        }

        /// <summary>
        /// Negative daysAgo puts the date ahead. For example, -1 gives CURRENT_DATE - -1, which is
        /// tomorrow. nobFlag and delFlage go into the SQL as they are, so callers pass quoted
        /// literals such as "'Y'", and the default is SQL NULL.
        /// </summary>
        void Case(string region, int division, string caseNo, int daysAgo, string nobFlag = "NULL", string delFlage = "NULL")
        {
            oper.sqinsert("INSERT INTO CASE_MASTER VALUES ('" + region + "', " + division + ", '" + caseNo + "', 'P" + caseNo + "', 'D" + caseNo
                + "', CURRENT_DATE - " + daysAgo + ", 'COURT', " + nobFlag + ", " + delFlage + ")");
        }

        /// <summary>
        /// Same columns as Case, without the division, and with the status before the date. The
        /// date is in dd-MMM-yyyy form with the month in capitals.
        /// </summary>
        static string Row(int srNo, string region, string caseNo, string status, int daysAgo)
        {
            string day = DateTime.Today.AddDays(-daysAgo).ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture).ToUpperInvariant();
            return string.Join("|", srNo, region, caseNo, "P" + caseNo, "D" + caseNo, "COURT", status, day);
        }

        // Runs the program, whose Mail window sends the mails when it loads, until it is idle; then
        // each mail by its To: sender and subject, CC, all receivers, then its table's rows.
        static Dictionary<string, string[]> Send()
        {
            // Exits the message loop the first time the program goes idle, so ExecuteAssembly
            // returns once the mails are sent.
            Application.Idle += (sender, e) => Application.Exit();
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(Mail).Assembly.Location);
            Dictionary<string, string[]> mails = new Dictionary<string, string[]>();
            foreach (string file in Directory.GetFiles(Pickup, "*.eml"))
            {
                string text = File.ReadAllText(file);
                Func<string, string> header = name => Regex.Match(text, "^" + name + ": (.*?)\r?$", RegexOptions.Multiline).Groups[1].Value;
                List<string> lines = new List<string> { header("From") + " " + header("Subject"), header("Cc"), header("X-Receiver") };
                // Only rows whose first cell is a td are counted, and in them only cells of class
                // dtl1, so heading rows give no line.
                foreach (Match row in Regex.Matches(text, "<tr><td.*?</tr>"))
                {
                    lines.Add(string.Join("|", Regex.Matches(row.Value, "<td class='dtl1'>([^<]*)</td>").Cast<Match>().Select(cell => cell.Groups[1].Value.Trim())));
                }
                // Dictionary.Add throws on a key it already has, so two mails with the same To
                // make the test fail.
                mails.Add(header("To"), lines.ToArray());
            }
            return mails;
        }

        /// <summary>
        /// One mail for each region and division with cases. The statuses follow the day offset: 0
        /// is TODAY, -1 is UPCOMING TOMMOROW, 400 is VERY OLD CASE, 7 is WEEK, 20 is LAST 15 DAYS
        /// and -10 is UPCOMING IN 10 DAYS. The serial number starts again at 1 in each mail, and
        /// the rows are not in date order.
        /// </summary>
        [Fact]
        public void EachRegionDivisionGetsItsDashboard()
        {
            Case("AHRO", 1, "A-OLD", 400);
            Case("AHRO", 1, "A-TODAY", 0);
            Case("AHRO", 1, "A-NEXT", -1);
            Case("BRO", 1, "B-WEEK", 7);
            Case("BRO", 1, "B-MONTH", 20);
            Case("CRO", 2, "C-SOON", -10);
            Dictionary<string, string[]> mails = Send();
            Assert.Equal(3, mails.Count);
            Assert.Equal(new[]
            {
                Sender, "ahro.cc@corp.example", "ahro@corp.example,ahro.cc@corp.example,ahro.bcc@corp.example",
                Row(1, "AHRO", "A-TODAY", "TODAY", 0), Row(2, "AHRO", "A-NEXT", "UPCOMING TOMMOROW", -1), Row(3, "AHRO", "A-OLD", "VERY OLD CASE", 400)
            }, mails["ahro@corp.example"]);
            Assert.Equal(new[]
            {
                Sender, "ahro.cc@corp.example", "legal.office@corp.example,legal@corp.example,ahro.cc@corp.example,ahro.bcc@corp.example",
                Row(1, "BRO", "B-MONTH", "LAST 15 DAYS", 20), Row(2, "BRO", "B-WEEK", "WEEK", 7)
            }, mails["legal.office@corp.example, legal@corp.example"]);
            Assert.Equal(new[]
            {
                Sender, "LEGAL.COPY@CORP.EXAMPLE", "LEGAL.DESK@DIVISION2.EXAMPLE,CASE.OFFICER@DIVISION2.EXAMPLE,LEGAL.HEAD@DIVISION2.EXAMPLE,LEGAL.COPY@CORP.EXAMPLE",
                Row(1, "CRO", "C-SOON", "UPCOMING IN 10 DAYS", -10)
            }, mails["LEGAL.DESK@DIVISION2.EXAMPLE, CASE.OFFICER@DIVISION2.EXAMPLE, LEGAL.HEAD@DIVISION2.EXAMPLE"]);
        }

        /// <summary>
        /// Left out are cases 16, 3 and 20 days ahead, one with nobFlag 'Y' and two with delFlage
        /// 'C'. BRO then has nothing to send, so no mail goes to it. The AHRO mail has 4 lines: its
        /// three header lines and the one A-TODAY row.
        /// </summary>
        [Fact]
        public void CasesOutsideTheRulesAreLeftOut()
        {
            Case("AHRO", 1, "A-TODAY", 0);
            Case("AHRO", 1, "A-FAR", -16);
            Case("AHRO", 1, "A-BETWEEN", -3);
            Case("AHRO", 1, "A-NOB", 0, "'Y'");
            Case("AHRO", 1, "A-CLOSED", 0, "NULL", "'C'");
            Case("BRO", 1, "B-FAR", -20);
            Case("BRO", 1, "B-CLOSED", 5, "'N'", "'C'");
            Dictionary<string, string[]> mails = Send();
            Assert.Equal(new[] { "ahro@corp.example" }, mails.Keys);
            Assert.Equal(Row(1, "AHRO", "A-TODAY", "TODAY", 0), mails["ahro@corp.example"].Last());
            Assert.Equal(4, mails["ahro@corp.example"].Length);
        }
    }
}
