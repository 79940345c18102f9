/*
 * Sends hearing-status alert mails built from an Oracle case table. When the form loads, one query
 * finds every region and division pair that has qualifying cases and works out that pair's To, Cc
 * and Bcc lists. Mailer then queries the cases of one pair, renders them as an HTML table and
 * passes the result to the mail web service. The operation class wraps a single OracleConnection
 * per instance; most of its methods open that connection when needed and leave it open. The form
 * holds one operation instance, so the recipient query and every per-pair query share one
 * connection.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Oracle.DataAccess.Client;
using CaseMailAlerts.MailService;
using System.Net.Mail;

/// <summary>
/// Holds one connection, the most recently built command and the current transaction as fields, so
/// every call on an instance works against the same connection and overwrites cmd.
/// </summary>
public class operation
{
    OracleConnection con;
    OracleCommand cmd;
    OracleTransaction trans;
    /// <summary>
    /// Used only by the parameterless constructor; the string constructor builds its connection
    /// from ConnStr instead.
    /// </summary>
    public string ConnectionString = "\r\n        USER ID=<DB_USER>;\r\n        PASSWORD=<DB_PASSWORD>;\r\n        DATA SOURCE=TLOG;";
    public string ConnStr = "";

    public operation()
	{		
		con = new OracleConnection(ConnectionString);
	}
	/// <summary>
	/// DivCode is never read; the connection always comes from ConnStr.
	/// </summary>
	public operation(string DivCode)
	{
        ConnStr = "\r\n       USER ID=<DB_USER>;\r\n        PASSWORD=<DB_PASSWORD>;\r\n        DATA SOURCE=TLOG;";
        con = new OracleConnection(ConnStr);
	}
	/// <summary>
	/// The transaction is kept in trans, so Trans_Commit or Trans_Rollback must follow this call on
	/// the same instance; without it trans is null and both throw.
	/// </summary>
	public void Trans_Begin()
	{
        if (con.State != ConnectionState.Open)
            con.Open();
        trans = con.BeginTransaction();

	}
    public void open_con()
    {
        if (con.State != ConnectionState.Open)
            con.Open();
    }

	/// <summary>
	/// Closing after the commit means the next query or command reopens the connection through its
	/// own state check.
	/// </summary>
	public void Trans_Commit()
	{
        trans.Commit();
        con.Close();
	}
	
	public void Trans_Rollback()
	{
        trans.Rollback();
		con.Close();
	}

	/// <summary>
	/// OracleDataAdapter.Fill opens a closed connection itself and closes it again afterwards, but
	/// leaves an already open one open; results always go into a table named "Cns", which callers
	/// read as Tables[0].
	/// </summary>
	public DataSet DTSET(string sqlst)
	{
		DataSet DTST = new DataSet();
        OracleDataAdapter MyDA = new OracleDataAdapter(sqlst, con);
		MyDA.Fill(DTST,"Cns");
		return DTST;
    }

    public DataSet DTSET(string sqlst, OracleParameter[] Param)
    {
        DataSet DTST = new DataSet();
        OracleCommand ParamCmd = new OracleCommand(sqlst, con);
        // Binding by name matches parameters to :NAME placeholders, so the array order does not
        // need to follow their order in the SQL.
        ParamCmd.BindByName = true;
        for (int i = 0; i < Param.Length; i++)
        {
            ParamCmd.Parameters.Add(Param[i]);
        }
        OracleDataAdapter MyDA = new OracleDataAdapter(ParamCmd);
        MyDA.Fill(DTST, "Cns");
        return DTST;
    }

    /// <summary>
    /// Returns a live reader on the shared connection; the caller must close it before running
    /// another reader-dependent step on this instance.
    /// </summary>
    public OracleDataReader datadisp(string sqlst)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqlst, con);
        return cmd.ExecuteReader();
    }

    public void sqinsert(string sqin)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqin, con);
        cmd.ExecuteNonQuery();
    }
	
	public void sqedit(string sqin)
	{
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqin, con);
		cmd.ExecuteNonQuery();
	}

    /// <summary>
    /// Same as sqedit but returns the affected row count from ExecuteNonQuery, for example 0 when
    /// no row matched.
    /// </summary>
    public int testsqedit(string sqin)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqin, con);
        return cmd.ExecuteNonQuery();
    }

    public void sqdelete(string sqin)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqin, con);
        cmd.ExecuteNonQuery();
	}
	/// <summary>
	/// After Dispose the connection object is finished with; unset clears the references, so any
	/// later call on this instance throws NullReferenceException.
	/// </summary>
	public void closecon()
	{
		con.Close();
		con.Dispose();
	}
	public void unset()
	{
		cmd = null;
		con = null;
    }

    /// <summary>
    /// SqlStr is a stored procedure name; parameters are added in array order, and output values
    /// stay on the caller's OracleParameter objects after execution.
    /// </summary>
    public void ProcedureExec(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }

    public OracleDataReader ProcGetData(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        return cmd.ExecuteReader();
    }

    /// <summary>
    /// The last element of Param must be the output ref cursor: with three parameters,
    /// Parameters[2].Value is cast to OracleRefCursor and filled into the DataSet. An empty array
    /// makes the index -1 and throws.
    /// </summary>
    public DataSet ProcGetDataSet(string SqlStr, OracleParameter[] Param)
    {
        if (con.State != ConnectionState.Open)
        {
            con.Open();
        }
        cmd = new OracleCommand(SqlStr, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Clear();
        for (int i = 0; i < Param.Length; i++)
        {
            cmd.Parameters.Add(Param[i]);
        }
        OracleDataAdapter DA = new OracleDataAdapter(cmd);
        // Running the procedure first populates the ref cursor output that Fill reads next.
        cmd.ExecuteNonQuery();
        DataSet DS = new DataSet();
        DA.Fill(DS, ((Oracle.DataAccess.Types.OracleRefCursor)cmd.Parameters[Param.Length - 1].Value));
        cmd.Dispose();
        return DS;
    }

    public void ProcExecNoParam(string sqin)
    {
        // Opens only when the state is Closed; any other non-open state goes straight to
        // execution.
        if (con.State == ConnectionState.Closed)
        {
            con.Open();
        }
        cmd = new OracleCommand(sqin, con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.ExecuteNonQuery();
        cmd.Dispose();
    }
}

namespace CaseMailAlerts
{
    public partial class Mail : Form
    {
        /// <summary>
        /// ds holds the recipient rows; oper is created with the form and reused for every query in
        /// this run.
        /// </summary>
        DataSet ds;
        operation oper = new operation();
        Mail_WebServices WebServiceQUARAVIO = new Mail_WebServices();

        public Mail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The whole mailing runs inside the Load event, before the form is shown.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            NewMailerAgain();

        }


        public void NewMailerAgain()
        {
            string Qry = "";
            string StrMailTo = "";
            string StrMailCC = "";
            string StrMailBCC = "";

            // In case of division code 2, Address will be taken separately; No dependency of mail table for division = 2
            Qry = @"SELECT DISTINCT A.REGION_CODE,A.DIVISION_CODE,
                    CASE WHEN A.DIVISION_CODE='2' THEN 'LEGAL.DESK@DIVISION2.EXAMPLE,CASE.OFFICER@DIVISION2.EXAMPLE,LEGAL.HEAD@DIVISION2.EXAMPLE' ELSE CASE WHEN B.TO_MAIL IS NULL THEN 'legal.office@corp.example,legal@corp.example' ELSE B.TO_MAIL END END TO_MAIL,
                    CASE WHEN A.DIVISION_CODE='2' THEN 'LEGAL.COPY@CORP.EXAMPLE' ELSE CASE WHEN NVL(B.CC_MAIL,C.CC_MAIL) IS NULL THEN '' ELSE NVL(B.CC_MAIL,C.CC_MAIL) END END CC_MAIL,
                    CASE WHEN A.DIVISION_CODE='2' THEN '' ELSE CASE WHEN NVL(B.BCC_MAIL,C.BCC_MAIL) IS NULL THEN '' ELSE NVL(B.BCC_MAIL,C.BCC_MAIL) END END BCC_MAIL
                      FROM (
                      SELECT REGION_CODE,DIVISION_CODE,
                      CASE WHEN DIFFERENCE>365 THEN '8' 
                      WHEN DIFFERENCE BETWEEN 180 AND 365 THEN '9' 
                      WHEN DIFFERENCE BETWEEN 90 AND 179 THEN '10'
                      WHEN DIFFERENCE BETWEEN 60 AND 89 THEN '11'
                      WHEN DIFFERENCE BETWEEN 30 AND 59 THEN '12'
                      WHEN DIFFERENCE BETWEEN 15 AND 29 THEN '13'
                      WHEN DIFFERENCE BETWEEN 1 AND 14 THEN '14'
                      WHEN DIFFERENCE < -15 THEN '7'
                      WHEN DIFFERENCE = -15 THEN '6'
                      WHEN DIFFERENCE = -10 THEN '5'
                      WHEN DIFFERENCE = -7 THEN '4'
                      WHEN DIFFERENCE = -5 THEN '3'
                      WHEN DIFFERENCE = -2 THEN '2' 
                      WHEN DIFFERENCE = -1 THEN '1' 
                      WHEN DIFFERENCE = 0 THEN '0' END MAIL_SR,
                      CASE WHEN DIFFERENCE>365 THEN 'VERY OLD CASE ' 
                      WHEN DIFFERENCE BETWEEN 180 AND 365 THEN 'MORE THEN 6 MONTHS' 
                      WHEN DIFFERENCE BETWEEN 90 AND 179 THEN 'MORE THEN 3 MONTHS'
                      WHEN DIFFERENCE BETWEEN 60 AND 89 THEN 'MORE THEN 2 MONTHS'
                      WHEN DIFFERENCE BETWEEN 30 AND 59 THEN '1MORE THEN 1 MONTHS'
                      WHEN DIFFERENCE BETWEEN 15 AND 29 THEN 'LAST 15 DAYS'
                      WHEN DIFFERENCE BETWEEN 1 AND 14 THEN ' WEEK'
                      WHEN DIFFERENCE < -15 THEN 'APPROACHING'
                      WHEN DIFFERENCE = -15 THEN 'UPCOMING IN 15 DAYS'
                      WHEN DIFFERENCE = -10 THEN 'UPCOMING IN 10 DAYS'
                      WHEN DIFFERENCE = -7 THEN 'UPCOMING IN 7 DAYS'
                      WHEN DIFFERENCE = -5 THEN 'UPCOMING IN 5 DAYS'
                      WHEN DIFFERENCE = -2 THEN 'UPCOMING IN 2 DAYS' 
                      WHEN DIFFERENCE = -1 THEN 'UPCOMING TOMMOROW' 
                      WHEN DIFFERENCE = 0 THEN 'TODAY' END MAIL_REASON,DIFFERENCE,
                      NEXT1 LAST_UPDATE,TODAY,CASE_NO,PLANTIFF1,DEFENDANT1,NEXT_HEARING,COURT_NAME FROM
                      ( 
                      SELECT REGION_CODE,DIVISION_CODE,to_DATE(SYSDATE,'DD/MM/YYYY') TODAY,TO_DATE(NVL(NEXT_HEARING,TO_DATE('01/01/1980','DD/MM/YYYY')),'DD/MM/YYYY') NEXT1,
                      to_DATE(SYSDATE,'DD/MM/YYYY')-TO_DATE(NVL(NEXT_HEARING,TO_DATE('01/01/1980','DD/MM/YYYY')),'DD/MM/YYYY') DIFFERENCE,
                      CASE_NO,PLANTIFF1,DEFENDANT1,NEXT_HEARING,COURT_NAME 
                      FROM CASE_MASTER WHERE nvl(NOB_FLAG,'N')='N' AND NVL(DEL_FLAGE,'N') NOT IN ('C')
                      AND NEXT_HEARING IS NOT NULL
                      )) A,CM_AUTOEMAIL_MAST B,CM_AUTOEMAIL_MAST C 
                      WHERE A.REGION_CODE=B.REGION_CODE(+) AND A.DIVISION_CODE=B.DIVISION_CODE(+)
                      AND B.MODULE_NAME(+) = 'CASE_MAIL_ALERTS' AND A.MAIL_SR NOT IN ('7') 
                      AND C.REGION_CODE='AHRO' AND C.DIVISION_CODE=1                     
                      AND C.MODULE_NAME = 'CASE_MAIL_ALERTS'
                      order by 2,1";

            // Per case, DIFFERENCE is today minus the next hearing date in days, and MAIL_SR
            // buckets it. Rows with MAIL_SR '7' (more than 15 days ahead) are dropped, and so are
            // unbucketed days because NULL NOT IN ('7') is not true. So -20 gives '7' and -3 gives
            // NULL, both dropped, while 10 gives '14' and is kept. B supplies per-pair recipients
            // through an outer join; C is inner-joined to one fixed row that supplies fallback Cc
            // and Bcc, so if that row is missing the query returns nothing. DISTINCT collapses the
            // case rows to one row per pair and recipient set, ordered by division and then
            // region.
            ds = oper.DTSET(Qry);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // One Mailer call per recipient row, so each pair normally receives one mail.
                for (int e = 0; e < ds.Tables[0].Rows.Count; e++)
                {
                    StrMailTo = ds.Tables[0].Rows[e]["TO_MAIL"].ToString();
                    StrMailCC = ds.Tables[0].Rows[e]["CC_MAIL"].ToString();
                    StrMailBCC = ds.Tables[0].Rows[e]["BCC_MAIL"].ToString();
                    Mailer(ds.Tables[0].Rows[e]["REGION_CODE"].ToString(), ds.Tables[0].Rows[e]["DIVISION_CODE"].ToString(), StrMailTo, StrMailCC, StrMailBCC);
                }
            }
        }

        public void Mailer(string Region, string Div, string strMailTo, string strMailCC, string strMailBCC)
        {
            string Qry = "";
            string EmailFrom = ""; 
            string StrMailTo = strMailTo;
            string StrMailCC = strMailCC;
            // EmailFrom is empty, so StrMailBCC equals strMailBCC.
            string StrMailBCC = strMailBCC + EmailFrom;
            // Uses the same case filter and bucketing as the recipient query, limited to one
            // division and region through bind variables. TO_NUMBER on MAIL_SR orders the rows
            // numerically: '0' (today) first and '14' last. Text ordering would put '10' before
            // '2'. NEXT_HEARING comes back as DD-MON-RRRR text and is shown under the Last_Hearing
            // heading.
            Qry = @"SELECT * 
                      FROM (
                      SELECT REGION_CODE,DIVISION_CODE,
                      CASE WHEN DIFFERENCE>365 THEN '8' 
                      WHEN DIFFERENCE BETWEEN 180 AND 365 THEN '9' 
                      WHEN DIFFERENCE BETWEEN 90 AND 179 THEN '10'
                      WHEN DIFFERENCE BETWEEN 60 AND 89 THEN '11'
                      WHEN DIFFERENCE BETWEEN 30 AND 59 THEN '12'
                      WHEN DIFFERENCE BETWEEN 15 AND 29 THEN '13'
                      WHEN DIFFERENCE BETWEEN 1 AND 14 THEN '14'
                      WHEN DIFFERENCE < -15 THEN '7'
                      WHEN DIFFERENCE = -15 THEN '6'
                      WHEN DIFFERENCE = -10 THEN '5'
                      WHEN DIFFERENCE = -7 THEN '4'
                      WHEN DIFFERENCE = -5 THEN '3'
                      WHEN DIFFERENCE = -2 THEN '2' 
                      WHEN DIFFERENCE = -1 THEN '1' 
                      WHEN DIFFERENCE = 0 THEN '0' END MAIL_SR,
                      CASE WHEN DIFFERENCE>365 THEN 'VERY OLD CASE ' 
                      WHEN DIFFERENCE BETWEEN 180 AND 365 THEN 'MORE THEN 6 MONTHS' 
                      WHEN DIFFERENCE BETWEEN 90 AND 179 THEN 'MORE THEN 3 MONTHS'
                      WHEN DIFFERENCE BETWEEN 60 AND 89 THEN 'MORE THEN 2 MONTHS'
                      WHEN DIFFERENCE BETWEEN 30 AND 59 THEN '1MORE THEN 1 MONTHS'
                      WHEN DIFFERENCE BETWEEN 15 AND 29 THEN 'LAST 15 DAYS'
                      WHEN DIFFERENCE BETWEEN 1 AND 14 THEN ' WEEK'
                      WHEN DIFFERENCE < -15 THEN 'APPROACHING'
                      WHEN DIFFERENCE = -15 THEN 'UPCOMING IN 15 DAYS'
                      WHEN DIFFERENCE = -10 THEN 'UPCOMING IN 10 DAYS'
                      WHEN DIFFERENCE = -7 THEN 'UPCOMING IN 7 DAYS'
                      WHEN DIFFERENCE = -5 THEN 'UPCOMING IN 5 DAYS'
                      WHEN DIFFERENCE = -2 THEN 'UPCOMING IN 2 DAYS' 
                      WHEN DIFFERENCE = -1 THEN 'UPCOMING TOMMOROW' 
                      WHEN DIFFERENCE = 0 THEN 'TODAY' END MAIL_REASON,DIFFERENCE,
                      NEXT1 LAST_UPDATE,TODAY,CASE_NO,PLANTIFF1,DEFENDANT1,TO_CHAR(NEXT_HEARING,'DD-MON-RRRR') NEXT_HEARING,COURT_NAME FROM
                      ( 
                      SELECT REGION_CODE,DIVISION_CODE,to_DATE(SYSDATE,'DD/MM/YYYY') TODAY,TO_DATE(NVL(NEXT_HEARING,TO_DATE('01/01/1980','DD/MM/YYYY')),'DD/MM/YYYY') NEXT1,
                      to_DATE(SYSDATE,'DD/MM/YYYY')-TO_DATE(NVL(NEXT_HEARING,TO_DATE('01/01/1980','DD/MM/YYYY')),'DD/MM/YYYY') DIFFERENCE,
                      CASE_NO,PLANTIFF1,DEFENDANT1,NEXT_HEARING,COURT_NAME 
                      FROM CASE_MASTER WHERE nvl(NOB_FLAG,'N')='N' AND NVL(DEL_FLAGE,'N') NOT IN ('C')
                      AND NEXT_HEARING IS NOT NULL
                      )) WHERE MAIL_SR NOT IN ('7') AND DIVISION_CODE=:DIV_CD AND  REGION_CODE=:REGION_CD
                      ORDER BY 2,1,TO_NUMBER(MAIL_SR)";

            // Parameter names must match the :DIV_CD and :REGION_CD placeholders, because DTSET
            // binds by name.
            DataSet DS1 = oper.DTSET(Qry, new OracleParameter[] { new OracleParameter("DIV_CD", Div), new OracleParameter("REGION_CD", Region) });
            // The header row has eight cells, and each detail row below must keep the same
            // eight-cell order for the columns to line up.
            string MessageBody =
                @"<html>
                    <head>
                        <style>                                            
                            .hdr1{text-align:center; font-size:12pt;font-weight:bold;border-top:solid 1px #afafaf;border-left:solid 1.5px #afafaf;border-bottom:solid 1px #afafaf;}
                            .hdr2{text-align:center; font-size:12pt;font-weight:bold;border-top:solid 1px #afafaf;border-left:solid 1.5px #afafaf;border-right:solid 1px #afafaf;border-bottom:solid 1px #afafaf;}
                            .dtl1{border-left:solid 1px #afafaf;border-bottom:solid 1.5px #afafaf;}
                            .dtlSN{border-left:solid 1px #afafaf;border-bottom:solid 1.5px #afafaf;text-align:center;}
                            .dtl2{border-left:solid 1px #afafaf;border-right:solid 1.5px #afafaf;border-bottom:solid 1px #afafaf;text-align:center;}
                            .tableClass{font-size:11pt;font-family:Calibri;}
                        </style>
                    </head>
                    <body>
                    <p>  Dear Sir / Madam, </p>
                     <p>
                     Please find below the detailed Dashboard of Cases with Upcoming Hearings / Hearing not updated </p>                   
                    <table cellpadding='2' cellspacing='0' class='tableClass'>
                    <tr style='background-color: #35404F; color: white;'>
                        <td class='hdr1'>Sr.No.</td><td class='hdr1'>Region</td><td class='hdr1'>Case No</td>
                        <td class='hdr1'>Plantif Name</td><td class='hdr1'>Defendant Name</td>
                        <td class='hdr1'>Court Name</td><td class='hdr1'> Status </td> <td class='hdr1'> Last_Hearing</td>  </tr> ";

            // SrNo is numbered from 1 within each mail, in the query's sort order.
            int SrNo = 0;
            // When the pair has no rows, nothing is sent and the unfinished body is discarded.
            if (DS1.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < DS1.Tables[0].Rows.Count; i++)
                {
                    SrNo = SrNo + 1;
                    MessageBody = MessageBody +
                        "<tr>" +
                        "<td class='dtl1'>" + SrNo.ToString() + "</td>" + "<td class='dtl1'>" + DS1.Tables[0].Rows[i]["REGION_CODE"].ToString() + "</td>" +
                        "<td class='dtl1'>" + DS1.Tables[0].Rows[i]["CASE_NO"].ToString() + "</td>" +
                        "<td class='dtl1'>" + DS1.Tables[0].Rows[i]["PLANTIFF1"].ToString() + "</td>" +
                        "<td class='dtl1'>" + DS1.Tables[0].Rows[i]["DEFENDANT1"].ToString() + "</td>" +
                        "<td class='dtl1'>" + DS1.Tables[0].Rows[i]["COURT_NAME"].ToString() + "</td>" +
                        "<td class='dtl1'> " + DS1.Tables[0].Rows[i]["MAIL_REASON"].ToString() + " </td> " +
                        "<td class='dtl1'> " + DS1.Tables[0].Rows[i]["NEXT_HEARING"].ToString() + "</td>" +
                        " </tr> ";

                }
                // The table is closed and the footer is appended only after every row has been
                // added.
                MessageBody = MessageBody + "</table>" +
                           "<br/>" +
                           "<br/>" +
                           "<br/>" +
                           "<p>Regards,</p>" +
                           "<br/> <b>Legal Team - CRPO</b>" +
                           "<br/>" +
                           "<br/>" +
                           "<br/>" +
                           "<p> ********* This is a System Generated Mail Please Do not Reply ************</p>";

                // The recipient strings are passed on exactly as the recipient query returned
                // them, as comma-separated lists.
                WebServiceQUARAVIO.MailSend("Legal Dashboard <donotreply@mail.example>", StrMailTo, StrMailCC, StrMailBCC, "Case Status Update Dashboard", MessageBody);
            }

        }        
    }
}
