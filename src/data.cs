/*
 * Serves read-only figures for a school dashboard from SQL Server: student, teacher, transport and
 * staff counts, today's attendance, fee totals and fee defaulters, each scoped to a branch id and
 * mostly to a session id. Most methods follow one path: they build a fresh SqlConnection from the
 * shared connection string, run one parameterised SQL batch, let SqlDataAdapter fill a DataTable,
 * and copy each row into a new dasboard object whose fields are set from Convert.ToString. The
 * methods share nothing but that connection string, so they can be called in any order. Many
 * queries filter on GETDATE(), so their results follow the database server's current date, not a
 * date passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace API.Models
{
    /// <summary>
    /// Callers create an instance and call whichever query a dashboard widget needs. An empty list
    /// means the query returned no rows. Several queries produce this on purpose with HAVING
    /// count(*) &gt; 0 instead of returning a zero, so callers must treat an empty list and a "0"
    /// value alike.
    /// </summary>
    public class data
    {
        /// <summary>
        /// Holds the connection string. Each method opens its own connection from it, so one data
        /// serves any number of calls.
        /// </summary>
        SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["schooldb"].ConnectionString);


        /// <summary>
        /// Counts promotion rows with status '1' for the branch and session, joined through class
        /// structure and class master. A promotion row whose class structure or class is missing is
        /// therefore not counted. COUNT(*) without GROUP BY returns exactly one row even when
        /// nothing matches, so the list holds one item whose student field can be "0".
        /// </summary>
        public List<dasboard> Get_Total_Student(int branchId, int sessionid)
        {
            List<dasboard> dashboardList = new List<dasboard>();
            // The field's own connection is never opened. A new connection built from its string
            // is disposed when the using block ends, so concurrent calls do not share a connection
            // object.
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                string cnt = @"select COUNT(*) as totalstudent from StudentMaster_promotion smp inner join StudentMaster sm on sm.studentid=smp.student_id inner join class_structure cs on cs.clsstrucId=smp.ClassStrucID inner join ClassMaster cm on cm.classid= cs.fk_clsid where sm.branchid=@branchid and smp.status='1' and smp.session_id_fk=@sessionId";
                using (SqlCommand cmd = new SqlCommand(cnt, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchId);
                    cmd.Parameters.AddWithValue("@sessionId", sessionid);
                    cmd.CommandText = cnt;
                    // Fill opens the closed connection, runs the query and closes the connection
                    // again, so no explicit Open is needed here.
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    // There is one dasboard per result row. Here the loop runs exactly once
                    // because the count query returns one row.
                    foreach (DataRow dr in dt.Rows)
                    {
                        dashboardList.Add(new dasboard
                        {

                            student = dr["totalstudent"].ToString()

                        });
                    }

                }
            }
            return dashboardList;
        }


        /// <summary>
        /// Sums receipt-detail amounts for payments in this branch and session dated in the
        /// server's current calendar month and year. The query groups by month, but the WHERE
        /// clause keeps only the current month, so the list has at most one item. It is empty when
        /// nothing has been paid this month.
        /// </summary>
        public List<dasboard> Get_Total_Fees_Monthwise(int branchid, int sessionId)
        {
            List<dasboard> dl = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // FORMAT with 'N2' returns text rather than a number, using the session language's
                // separators. For example, a sum of 12345.5 comes back as "12,345.50" under an
                // English session, so totalFees is ready for display but not for arithmetic.
                string qr = @"
            			 SELECT 
    DATENAME(MONTH, pr.DateofPayment) AS MonthName, 
    FORMAT(SUM(prd.TotalAmt), 'N2') AS TotalFees -- Format to two decimal places
FROM 
    paymentreceiptdetail prd  
INNER JOIN 
    PaymentReceipt pr ON pr.PayReceiptID = prd.PaymentRecptIDFK 
WHERE 
    pr.SessionID = @sessionId
    AND pr.Branchidfk = @branchid
    AND YEAR(pr.DateofPayment) = YEAR(GETDATE()) 
    AND MONTH(pr.DateofPayment) = MONTH(GETDATE())  
GROUP BY 
    DATENAME(MONTH, pr.DateofPayment), 
    MONTH(pr.DateofPayment)
ORDER BY 
    MONTH(pr.DateofPayment)";

                using (SqlCommand cmd = new SqlCommand(qr, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessionId", sessionId);
                    cmd.CommandText = qr;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Convert.ToString turns a DBNull into an empty string. If every TotalAmt
                        // in the month is NULL, SUM gives NULL and totalFees arrives as "".
                        dl.Add(new dasboard
                        {
                            Monthname = Convert.ToString(dr["MonthName"]),
                            totalFees = Convert.ToString(dr["TotalFees"])

                        });
                    }

                }

            }
            return dl;
        }

        /// <summary>
        /// Counts distinct students with any TransportGenMain row for the branch and session.
        /// </summary>
        public List<dasboard> Get_Total_Trasnport(int branchid, int sessionId)
        {
            List<dasboard> dl = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {

                // HAVING COUNT(DISTINCT StudentID) > 0 removes the single aggregate row when the
                // count is zero. A branch with no transport users therefore yields an empty list
                // instead of an item holding "0".
                string qry = @"
            
SELECT COUNT(DISTINCT(StudentID)) AS TotTransport
FROM [dbo].[TransportGenMain]
WHERE sessionid = @sessionId
  AND branchid = @branchid 

HAVING COUNT(DISTINCT(StudentID)) > 0		 

";

                using (SqlCommand cmd = new SqlCommand(qry, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessionId", sessionId);
                    cmd.CommandText = qry;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        dl.Add(new dasboard
                        {
                            totaltransport = Convert.ToString(dr["TotTransport"])

                        });

                    }



                }
            }
            return dl;
        }


        /// <summary>
        /// Counts distinct employee ids with status '1' in the branch whose joined staff type name
        /// contains TEACHER. No session filter applies.
        /// </summary>
        public List<dasboard> Get_Total_Teacher(int branchid)
        {
            List<dasboard> dl = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // As with transport, the HAVING clause means a branch with no matching teachers
                // returns no row and so an empty list.
                string qry = @"
            

Select
  
   count(distinct id) as teacher
    FROM
        EmpMaster em
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.staff_id_fk
    WHERE
        em.BranchID = @branchid
        AND em.status = '1'
	
  and ss.Staff_Name like '%TEACHER%'		 
 having count(distinct (id))>0
";
                using (SqlCommand cmd = new SqlCommand(qry, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);

                    cmd.CommandText = qry;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        dl.Add(new dasboard
                        {
                            countteacher = Convert.ToString(dr["teacher"])
                        });

                    }
                }
            }
            return dl;
        }



        /// <summary>
        /// Builds today's attendance per class. The TotalStudents CTE counts distinct students with
        /// a status-1 promotion row per class structure in the branch and session. The main query
        /// counts distinct students with an attendance row today in those class structures, and
        /// AbsentCount is the difference. For example, 40 promoted students with 35 having at least
        /// one punch today gives TotalStudents 40, PresentCount 35, AbsentCount 5.
        /// </summary>
        public List<dasboard> stud_attendance_Daywise(int branchid, int sessionid)
        {
            List<dasboard> dalist = new List<dasboard>();

            try
            {
                using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
                {
                    // Both sides of the date test use CONVERT style 23 (yyyy-mm-dd), so the time
                    // part of punchdate is ignored and any punch on the server's current day
                    // matches. The query starts from attendance rows, so a class where nobody
                    // punched today produces no row at all. Rows come back ordered by class id.
                    string qry = @"
WITH TotalStudents AS (
    SELECT 
        smp.ClassStrucID,
        COUNT(DISTINCT sm.studentid) AS TotalCount
    FROM 
        StudentMaster_Promotion smp
    JOIN 
        StudentMaster sm ON smp.Student_ID = sm.studentid
    JOIN 
        Class_Structure cs ON smp.ClassStrucID = cs.clsstrucId
    WHERE 
        smp.Session_Id_FK = @sessionid
        AND smp.Status = 1
        AND sm.BranchID = @branchid
        AND cs.BranchIDFK = @branchid
    GROUP BY 
        smp.ClassStrucID
)
SELECT 
    CONVERT(VARCHAR, sa.punchdate, 23) AS Date,
    cm.classnm AS ClassName,
    ts.TotalCount AS TotalStudents,
    COUNT(DISTINCT sa.stuRefIDFK) AS PresentCount,
    (ts.TotalCount - COUNT(DISTINCT sa.stuRefIDFK)) AS AbsentCount
FROM 
    Student_Attandence sa
JOIN 
    StudentMaster_Promotion smp ON sa.stuRefIDFK = smp.Student_ID
JOIN 
    StudentMaster sm ON smp.Student_ID = sm.studentid
JOIN 
    Class_Structure cs ON smp.ClassStrucID = cs.clsstrucId
JOIN 
    ClassMaster cm ON cs.fk_clsid = cm.classid
JOIN 
    TotalStudents ts ON smp.ClassStrucID = ts.ClassStrucID
WHERE 
    CONVERT(VARCHAR, sa.punchdate, 23) = CONVERT(VARCHAR, GETDATE(), 23)
    AND smp.Session_Id_FK = @sessionid
    AND smp.Status = 1
    AND sm.BranchID = @branchid
    AND cs.BranchIDFK = @branchid
GROUP BY 
    sa.punchdate, cm.classid, cm.classnm, ts.TotalCount
ORDER BY 
    cm.classid;";

                    using (SqlCommand cmd = new SqlCommand(qry, con))
                    {
                        cmd.Parameters.AddWithValue("@branchid", branchid);
                        cmd.Parameters.AddWithValue("@sessionid", sessionid);
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        DataTable dt = new DataTable();

                        // The connection is opened explicitly here. Fill leaves an already open
                        // connection open, so Close is called after it. If Fill throws, the using
                        // block still closes the connection.
                        con.Open();
                        sda.Fill(dt);
                        con.Close();

                        foreach (DataRow dr in dt.Rows)
                        {
                            dalist.Add(new dasboard
                            {
                                Date = Convert.ToString(dr["Date"]),
                                Present = Convert.ToString(dr["PresentCount"]),
                                Absent = Convert.ToString(dr["AbsentCount"]),
                                Classname = Convert.ToString(dr["ClassName"]),
                                totalstudent = Convert.ToString(dr["TotalStudents"])
                            });
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // The message goes to the console, and the bare throw rethrows the same
                // SqlException with its stack trace intact, so callers still see the failure.
                Console.WriteLine("SQL Error: " + sqlEx.Message);
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and rethrown the same way. Nothing is swallowed, so
                // the return below is reached only after a successful fill.
                Console.WriteLine("Error: " + ex.Message);
                throw;
            }

            return dalist;
        }


        /// <summary>
        /// Returns today's branch-wide staff totals: active employees (status '1'), employees with
        /// a punch today, and the difference. For example, 20 active employees of whom 14 punched
        /// today, one of them three times, gives Total_Staff 20, Present_Staff 14, Absent_Staff 6.
        /// </summary>
        public List<dasboard> tot_staff_atten_daywise(int branchId)
        {
            List<dasboard> tlist = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // AccPunch joins the date (style 112, yyyymmdd) and the time (style 108, hh:mi:ss)
                // into one DATETIME. ROW_NUMBER then orders each employee's punches within the day
                // by real time, and PresentStaff counts only rn = 1, so an employee who punched in
                // and out counts once.
                string qry = @"
	
	WITH RankedPunches AS (
    SELECT 
        CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108)) AS AccPunch,
        Staff_Attandence.PunchDate, 
        PunchTime, 
        Staff_Name, 
        UserRefId,
        ss.Staff_PKId,
        ROW_NUMBER() OVER (PARTITION BY UserRefId, CAST(PunchDate AS DATE) ORDER BY CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108))) AS rn
    FROM 
        Staff_Attandence 
        INNER JOIN EmpMaster em ON Staff_Attandence.UserRefId = em.id 
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.Staff_Id_Fk
    WHERE     CAST(Staff_Attandence.PunchDate AS DATE) = CAST(GETDATE() AS DATE)
        AND em.branchid =@branchid
        AND YEAR(Staff_Attandence.PunchDate) = YEAR(GETDATE())
),
TotalStaff AS (
    SELECT 
        COUNT(*) AS Total_Staff
    FROM 
        EmpMaster em
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.staff_id_fk
    WHERE 
        em.BranchID = @branchid
        AND em.status = '1'
having count(*)>0
),
PresentStaff AS (
    SELECT 
        COUNT(RankedPunches.Staff_Name) AS Present_Staff
    FROM 
        RankedPunches
    WHERE 
        rn = 1
)
SELECT 
    TotalStaff.Total_Staff,
    ISNULL(PresentStaff.Present_Staff, 0) AS Present_Staff,
    TotalStaff.Total_Staff - ISNULL(PresentStaff.Present_Staff, 0) AS Absent_Staff
FROM 
    TotalStaff
LEFT JOIN 
    PresentStaff ON 1 = 1
ORDER BY 
    TotalStaff.Total_Staff




";
                // TotalStaff has HAVING count(*) > 0, so a branch without active employees yields
                // no row and an empty list. PresentStaff always yields one row, because COUNT
                // without GROUP BY does. This is why LEFT JOIN ON 1 = 1 pairs the total with
                // exactly one present figure, and ISNULL covers a NULL there.
                using (SqlCommand cmd = new SqlCommand(qry, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchId);

                    cmd.CommandText = qry;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        tlist.Add(new dasboard
                        {
                            tot_staff = Convert.ToString(dr["Total_Staff"]),
                            staff_presnt = Convert.ToString(dr["Present_Staff"]),
                            staff_absent = Convert.ToString(dr["Absent_Staff"])
                        });
                    }
                    // Returning from inside the using blocks still disposes the command and the
                    // connection before the caller receives the list.
                    return tlist;
                }
            }
        }


        /// <summary>
        /// Applies the same present/absent arithmetic as tot_staff_atten_daywise, broken down by
        /// staff group. Each staff type name maps to Teacher, Admin/Principal, Ayah/Aayah or Other,
        /// tested in that order. A name containing both "Teacher" and "Admin" therefore lands in
        /// Teacher. Groups with no punches get Present_Staff 0 through ISNULL. For example, a
        /// Teacher group of 12 with 10 present gives Absent_Staff 2. Rows come back largest group
        /// first.
        /// </summary>
        public List<dasboard> get_att_staff_day_graphwise(int branchId, int sessionid)
        {

            // This method builds its own connection from the schooldb connection string in
            // Web.config rather than from the shared field.
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["schooldb"].ConnectionString;


            List<dasboard> dash = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                // SQL Server does not accept a SELECT alias in GROUP BY, so the CASE appears four
                // times: select and group in TotalStaff, and select and group in PresentStaff. Any
                // change to the grouping rules must be made in all four copies, or totals and
                // presents stop joining on matching Staff_Group labels.
                string queryS = @"


WITH RankedPunches AS (
    SELECT 
        CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108)) AS AccPunch,
        Staff_Attandence.PunchDate, 
        PunchTime, 
        Staff_Name, 
        UserRefId,
        ss.Staff_PKId,
        ROW_NUMBER() OVER (PARTITION BY UserRefId, CAST(PunchDate AS DATE) ORDER BY CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108))) AS rn
    FROM 
        Staff_Attandence 
        INNER JOIN EmpMaster em ON Staff_Attandence.UserRefId = em.id 
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.Staff_Id_Fk
    WHERE 
        Staff_Attandence.PunchDate = CAST(GETDATE() AS DATE)  -- Current date used here
        AND em.branchid = @branchid
        AND YEAR(Staff_Attandence.PunchDate) = YEAR(GETDATE())  -- Automatically filter by current year
),
TotalStaff AS (
    SELECT 
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END AS Staff_Group,
        COUNT(*) AS Total_Staff
    FROM 
        EmpMaster em
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.staff_id_fk
    WHERE 
        em.BranchID = @branchid
        AND em.status = '1'
    GROUP BY
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END
),
PresentStaff AS (
    SELECT 
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END AS Staff_Group,
        COUNT(RankedPunches.Staff_Name) AS Present_Staff
    FROM 
        RankedPunches
    WHERE 
        rn = 1
    GROUP BY 
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END
)
SELECT 
    ts.Staff_Group,
    SUM(ts.Total_Staff) AS Total_Staff,
    ISNULL(SUM(ps.Present_Staff), 0) AS Present_Staff,
    SUM(ts.Total_Staff) - ISNULL(SUM(ps.Present_Staff), 0) AS Absent_Staff
FROM 
    TotalStaff ts
LEFT JOIN 
    PresentStaff ps ON ts.Staff_Group = ps.Staff_Group
GROUP BY 
    ts.Staff_Group
ORDER BY 
    SUM(ts.Total_Staff) DESC 


";
                // Only @branchid is bound because the batch refers to no other parameter.
                using (SqlCommand cmd = new SqlCommand(queryS, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchId);
                    cmd.CommandText = queryS;
                    SqlDataAdapter adt = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    adt.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        dash.Add(new dasboard
                        {
                            staff_group = Convert.ToString(dr["Staff_Group"]),
                            tot_staff = Convert.ToString(dr["Total_Staff"]),
                            staff_presnt = Convert.ToString(dr["Present_Staff"]),
                            staff_absent = Convert.ToString(dr["Absent_Staff"])
                        });
                    }
                }
            }

            return dash;
        }



        /// <summary>
        /// Counts unpaid earlier fees. The batch finds the term named after the current month,
        /// stores the ids of generated fee periods with a lower term id in #storetermid, then
        /// counts FeeGeneration_master rows of status-1 students in the branch that have no
        /// FeeReceipts row for the same student, branch and period. The count is one per unmatched
        /// generated row. For example, with the current month's term id 3 and one generated row per
        /// student and period, a student missing periods 1 and 2 plus another missing only period 1
        /// gives Defaulter 3.
        /// </summary>
        public List<dasboard> total_fees_deaulter_curmnth(int branchid, int sessionId)
        {
            List<dasboard> dl = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // FORMAT(GETDATE(), 'MMMM') yields the month name in the session language, so
                // FeeTermName must match that spelling, for example 'June'. If no term matches,
                // @currentFeeReceiptId stays NULL and the < test matches nothing. The temp table
                // is then empty, and HAVING count(*) > 0 turns the zero into no row, giving an
                // empty list. The #storetermid table is local to the connection, so parallel calls
                // each get their own copy.
                string qryString = @"


DECLARE @monthstore VARCHAR(50);
DECLARE @currentFeeReceiptId INT;

-- Get the current month name
SET @monthstore = FORMAT(GETDATE(), 'MMMM');

-- Get the current FeeReceiptTermId for the current month
SELECT 
    @currentFeeReceiptId = feereceipttermid
FROM 
    [FeeTermSchedule]
WHERE 
    branchid = @branchid
    AND sessionid = @sessionId
    AND feetermname = @monthstore;

-- Create a temporary table to store FeePeriodIds
CREATE TABLE #storetermid (FeePeriodID INT);

-- Insert distinct FeePeriodId values into the temporary table
INSERT INTO #storetermid
SELECT DISTINCT 
    fg.FeePeriodId
FROM 
    [FeeGeneration_master] fg
WHERE 
    fg.BranchID =@branchid
    AND fg.Scl_SessionID = @sessionId
    AND fg.FeePeriodId IN (
        SELECT 
            ft.feereceipttermid
        FROM 
            [FeeTermSchedule] ft
        WHERE 
            ft.branchid =@branchid
            AND ft.sessionid = @sessionId
            AND ft.feereceipttermid < @currentFeeReceiptId -- IDs less than current month
    );

-- Select all values from the temporary table to verify

			SELECT 
 count(*) as Defaulter
FROM 
    [FeeGeneration_master] fgm
inner join 
    StudentMaster sm ON  fgm.StudentID=sm.studentid 
LEFT JOIN 
    FeeReceipts fr
ON 
    fgm.StudentID = fr.StudentID 
    AND fgm.BranchID = fr.Branchidfk 
    AND fgm.FeePeriodId = fr.Termid_FK
WHERE 
    fr.StudentID IS    NULL  and fgm.BranchID=@branchid	and fgm.FeePeriodId in(SELECT * FROM #storetermid)  and sm.status=1 
 having count(*)>0	 
-- Drop the temporary table (optional if not needed further)
DROP TABLE #storetermid;
	 
";
                using (SqlCommand cmd = new SqlCommand(qryString, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessionId", sessionId);
                    cmd.CommandText = qryString;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        dl.Add(new dasboard
                        {
                            totaldefaulter = Convert.ToString(dr["Defaulter"])
                        });
                    }
                    // The list holds one item when there are defaulters and none otherwise.
                    return dl;
                }
            }
        }


        /// <summary>
        /// For each class, counts students with a status-1 promotion row in the branch and session,
        /// and how many of them have a FeeReceipts row for the current month's term. PaidStatus is
        /// 1 when the left join finds a receipt. DISTINCT keeps one row per student and status, so
        /// several receipts for that term still count once. For example, 30 students with 22
        /// receipts gives TotalStudents 30, PaidStudents 22, UnpaidStudents 8. Rows are ordered by
        /// class id.
        /// </summary>
        public List<dasboard> defaulter_graphwise(int branchid, int sessionId)
        {
            List<dasboard> dl = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // DATENAME gives the month name in the session language. If no term has that name,
                // @feereceiptid is NULL, no receipt joins, and every student shows as unpaid. If
                // two terms share the name for this branch and session, the scalar subquery in SET
                // raises an error.
                string qryString = @"


	  DECLARE @feereceiptid INT;
DECLARE @storevar VARCHAR(50);

-- Get the current month name
SET @storevar = (SELECT DATENAME(MONTH, GETDATE()));

	   SET @feereceiptid = (
    SELECT FeeReceiptTermID
    FROM [dbo].[FeeTermSchedule]
    WHERE branchid = @branchid
      AND FeeTermName = @storevar
      AND SessionID = @sessionId
);
	
WITH FeeStatus AS (
    SELECT DISTINCT sm.studentid, 
           sm.studentname, 
           cm.ClassNm,
           cm.ClassID,
           CASE 
               WHEN fs.studentid IS NOT NULL THEN 1 ELSE 0 
           END AS PaidStatus  -- 1 if paid, 0 if unpaid
    FROM StudentMaster_Promotion smp 
    INNER JOIN StudentMaster sm ON sm.studentid = smp.Student_ID
    LEFT JOIN class_structure cs ON smp.classStrucid = cs.clsstrucId
    INNER JOIN classmaster cm ON cm.ClassID = cs.Fk_clsid
    LEFT JOIN FeeReceipts fs ON fs.studentid = sm.studentid
     
        AND fs.termid_fk = @feereceiptid  -- Specific term ID
    WHERE smp.status = '1'
      AND sm.branchid = @branchid
      AND smp.Session_Id_FK = @sessionId 
	
)
SELECT ClassNm, 
       COUNT(studentid) AS TotalStudents,   -- Total number of students
       SUM(PaidStatus) AS PaidStudents,     -- Count of paid students
       COUNT(studentid) - SUM(PaidStatus) AS UnpaidStudents  -- Total minus paid gives unpaid
FROM FeeStatus
GROUP BY ClassNm,ClassID
order by ClassID
";
                using (SqlCommand cmd = new SqlCommand(qryString, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessionId", sessionId);
                    cmd.CommandText = qryString;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        dl.Add(new dasboard
                        {
                            totalstudent = Convert.ToString(dr["TotalStudents"]),
                            paidfees = Convert.ToString(dr["PaidStudents"]),
                            unpaidfees = Convert.ToString(dr["UnpaidStudents"]),
                            Classname = Convert.ToString(dr["ClassNm"])
                        });
                    }
                    return dl;
                }
            }
        }


        /// <summary>
        /// For each class structure and fee term, reports the distinct students who paid, the sum
        /// of their receipts, the class headcount, the class's expected fee and what remains. The
        /// WHERE tests on frs and fts discard rows where those left joins found nothing, so only
        /// students with a receipt in a term of this session contribute. For example, 25 students ×
        /// TotfeeAmt 1000 = 25000 expected, and receipts of 18000 in April give PendingFees 7000 on
        /// the April row.
        /// </summary>
        public List<dasboard> feescollect_pending_allmonths(int branchid, int sessionId)
        {
            List<dasboard> dl = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // TotalClassFee is joined per class id, not per term, so every term row of a class
                // is compared with the same expected total. TotalStudentsPerClass is a correlated
                // count per ClassStrucID. There is no ORDER BY, so row order is whatever the
                // server returns.
                string q = @"



SELECT  
    cm.ClassNm,
    
    COUNT(DISTINCT sm.studentid) AS StudentsPaidFeesCount,  -- Students who have paid fees
    SUM(frs.TotalReceiptAmt) AS TotalReceivedAmount,
    fts.FeeTermName,

    (SELECT COUNT(DISTINCT sm1.studentid)
     FROM StudentMaster_promotion smp1
     INNER JOIN StudentMaster sm1 ON sm1.studentid = smp1.student_id
     WHERE smp1.ClassStrucID = smp.ClassStrucID
       AND sm1.branchid = @branchid
       AND smp1.status = '1'
       AND smp1.session_id_fk = @sessionId) AS TotalStudentsPerClass,  -- Total students in the class
    total_class_fee.total_fee AS TotalClassFee,  -- Added total class fee from Query 2
    (total_class_fee.total_fee - SUM(frs.TotalReceiptAmt)) AS PendingFees  -- Calculate pending fees
FROM 
    StudentMaster_promotion smp
INNER JOIN 
    StudentMaster sm ON sm.studentid = smp.student_id
INNER JOIN 
    class_structure cs ON cs.clsstrucId = smp.ClassStrucID
INNER JOIN 
    ClassMaster cm ON cm.classid = cs.fk_clsid
LEFT JOIN 
    FeeReceipts frs ON frs.studentid = smp.student_id
LEFT JOIN 
    FeeTermSchedule fts ON fts.feereceipttermid = frs.Termid_FK
LEFT JOIN 
    (
        SELECT 
            cm.classid,
            COUNT(DISTINCT sm.studentid) AS totalclass_wise_student,
            fgm.TotfeeAmt,
            COUNT(DISTINCT sm.studentid) * fgm.TotfeeAmt AS total_fee
        FROM 
            StudentMaster_promotion smp
        INNER JOIN 
            StudentMaster sm ON sm.studentid = smp.student_id
        INNER JOIN 
            class_structure cs ON cs.clsstrucId = smp.ClassStrucID
        INNER JOIN 
            ClassMaster cm ON cm.classid = cs.fk_clsid
        INNER JOIN 
            FeeGeneration_master fgm ON fgm.ClassStrID = cs.clsstrucId
        WHERE 
            sm.branchid = @branchid
            AND smp.status = '1'
            AND smp.session_id_fk = @sessionId
        GROUP BY 
            cm.classid, 
            fgm.TotfeeAmt
    ) AS total_class_fee ON total_class_fee.classid = cm.classid
WHERE 
    sm.branchid = @branchid
    AND smp.status = '1'
    AND fts.SessionID = @sessionId
    AND smp.session_id_fk = @sessionId
    AND frs.TotalReceiptAmt IS NOT NULL
    AND fts.feetermname IS NOT NULL
GROUP BY 
    cm.ClassNm, fts.FeeTermName,  smp.ClassStrucID, total_class_fee.total_fee;

";

                // Both parameters are referenced several times in the batch, and each reference
                // reads the same bound value.
                using (SqlCommand cmd = new SqlCommand(q, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessionId", sessionId);
                    cmd.CommandText = q;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        dl.Add(new dasboard
                        {
                            totalstudent = Convert.ToString(dr["TotalStudentsPerClass"]),
                            nooffeespaidbystudent = Convert.ToString(dr["StudentsPaidFeesCount"]),
                            Monthname = Convert.ToString(dr["FeeTermName"]),
                            totalclassfees = Convert.ToString(dr["TotalClassFee"]),
                            pendingfees = Convert.ToString(dr["PendingFees"]),
                            paidfees = Convert.ToString(dr["TotalReceivedAmount"]),
                            Classname = Convert.ToString(dr["ClassNm"])
                        });
                    }

                    return dl;
                }
            }
        }



        /// <summary>
        /// Loads the two filter option lists on one connection opened up front. The first holds the
        /// fee terms of the branch and session (name and term id), the second the distinct classes
        /// set up for them (name and class id). Both reuse dasboard with only Monthname or
        /// Classname plus id filled. They are returned together in one DashboardData.
        /// </summary>
        public dasboard.DashboardData get_classname_Month(int branchid, int sessionId)
        {
            List<dasboard> monthnames = new List<dasboard>();
            List<dasboard> classnames = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // Because the connection is already open, neither Fill closes it between the two
                // queries. The later Close, and disposal at the end of the using block, end it.
                con.Open();

                // Query 1: Fee Terms for Months
                string mnthqry = @"SELECT FeeReceiptTermID, FeeTermName 
                          FROM FeeTermSchedule 
                          WHERE branchid = @branchid AND sessionid = @sessionId";
                using (SqlCommand cmd1 = new SqlCommand(mnthqry, con))
                {
                    cmd1.Parameters.AddWithValue("@branchid", branchid);
                    cmd1.Parameters.AddWithValue("@sessionId", sessionId);
                    SqlDataAdapter sda1 = new SqlDataAdapter(cmd1);
                    DataTable dt1 = new DataTable();
                    sda1.Fill(dt1);
                    foreach (DataRow dr in dt1.Rows)
                    {
                        // Convert.ToInt32 throws on a DBNull, so a term row with a NULL
                        // FeeReceiptTermID would fail the whole call.
                        monthnames.Add(new dasboard
                        {
                            Monthname = Convert.ToString(dr["FeeTermName"]),
                            id = Convert.ToInt32(dr["FeeReceiptTermID"])
                        });
                    }
                }

                // Query 2: Classes
                string classqry = @"SELECT DISTINCT cm.ClassID, cm.ClassNm 
                          FROM class_structure cs 
                          INNER JOIN ClassMaster cm ON cs.fk_clsid = cm.classid  
                          WHERE cs.BranchIDFK = @branchid AND Fk_sessionid = @sessionId";
                using (SqlCommand cmd2 = new SqlCommand(classqry, con))
                {
                    cmd2.Parameters.AddWithValue("@branchid", branchid);
                    cmd2.Parameters.AddWithValue("@sessionId", sessionId);
                    SqlDataAdapter sda2 = new SqlDataAdapter(cmd2);
                    DataTable dt2 = new DataTable();
                    sda2.Fill(dt2);
                    foreach (DataRow dr in dt2.Rows)
                    {
                        classnames.Add(new dasboard
                        {
                            Classname = Convert.ToString(dr["ClassNm"]),
                            id = Convert.ToInt32(dr["ClassID"])
                        });
                    }
                }

                con.Close();
            }

            // Either list may be empty when the branch and session have no terms or no classes.
            return new dasboard.DashboardData
            {
                FeeTerms = monthnames,
                Classes = classnames
            };
        }


        public List<dasboard> feerec_pending_parm(int classid, int branchid, int sessionid)
        {
            List<dasboard> dl = new List<dasboard>();
            using (SqlConnection con = new SqlConnection(this.con.ConnectionString))
            {
                // Term selection mirrors total_fees_deaulter_curmnth, except that the comparison
                // is <=, so the current month's term itself is kept. As there, a month name with
                // no matching term leaves #storetermid empty, and the final query then returns no
                // rows.
                string qry = @"
         

 DECLARE @monthstore VARCHAR(50);
DECLARE @currentFeeReceiptId INT;

-- Get the current month name
SET @monthstore = FORMAT(GETDATE(), 'MMMM');

-- Get the current FeeReceiptTermId for the current month
SELECT 
    @currentFeeReceiptId = feereceipttermid
FROM 
    [FeeTermSchedule]
WHERE 
    branchid = @branchid 
    AND sessionid = @sessionid
    AND feetermname = @monthstore;

-- Create a temporary table to store FeePeriodIds
CREATE TABLE #storetermid (FeePeriodID INT);

-- Insert distinct FeePeriodId values into the temporary table
INSERT INTO #storetermid
SELECT DISTINCT 
    fg.FeePeriodId
FROM 
    [FeeGeneration_master] fg
WHERE 
    fg.BranchID =@branchid
    AND fg.Scl_SessionID = @sessionid
    AND fg.FeePeriodId IN (
        SELECT 
            ft.feereceipttermid
        FROM 
            [FeeTermSchedule] ft
        WHERE 
            ft.branchid =@branchid
            AND ft.sessionid = @sessionid
            AND ft.feereceipttermid <= @currentFeeReceiptId -- IDs less than current month
    );

 
 SELECT
      cm.ClassNm,
      COUNT(DISTINCT sm.studentid) AS StudentsPaidFeesCount,
      SUM(frs.TotalReceiptAmt) AS TotalReceivedAmount,
      fts.FeeTermName,
      (SELECT COUNT(DISTINCT sm1.studentid)
       FROM StudentMaster_promotion smp1
       INNER JOIN StudentMaster sm1 ON sm1.studentid = smp1.student_id
       WHERE smp1.ClassStrucID = smp.ClassStrucID
         AND sm1.branchid = @branchid
         AND smp1.status = '1'
         AND smp1.session_id_fk = @sessionid) AS TotalStudentsPerClass,
      total_class_fee.total_fee AS TotalClassFee,
      (total_class_fee.total_fee - SUM(frs.TotalReceiptAmt)) AS PendingFees
  FROM 
      StudentMaster_promotion smp
  INNER JOIN 
      StudentMaster sm ON sm.studentid = smp.student_id
  INNER JOIN 
      class_structure cs ON cs.clsstrucId = smp.ClassStrucID
  INNER JOIN 
      ClassMaster cm ON cm.classid = cs.fk_clsid
  LEFT JOIN 
      FeeReceipts frs ON frs.studentid = smp.student_id
  LEFT JOIN 
      FeeTermSchedule fts ON fts.feereceipttermid = frs.Termid_FK
  LEFT JOIN 
      (
          SELECT 
              cm.classid,
              COUNT(DISTINCT sm.studentid) AS totalclass_wise_student,
              fgm.TotfeeAmt,
              COUNT(DISTINCT sm.studentid) * fgm.TotfeeAmt AS total_fee
          FROM 
              StudentMaster_promotion smp
          INNER JOIN 
              StudentMaster sm ON sm.studentid = smp.student_id
          INNER JOIN 
              class_structure cs ON cs.clsstrucId = smp.ClassStrucID
          INNER JOIN 
              ClassMaster cm ON cm.classid = cs.fk_clsid
          INNER JOIN 
              FeeGeneration_master fgm ON fgm.ClassStrID = cs.clsstrucId
          WHERE 
              sm.branchid = @branchid
              AND smp.status = '1'
              AND smp.session_id_fk = @sessionid
          GROUP BY 
              cm.classid,
              fgm.TotfeeAmt
      ) AS total_class_fee ON total_class_fee.classid = cm.classid
  WHERE 
      sm.branchid = @branchid
      AND smp.status = '1'
      AND (@ClassID = 0 OR cm.ClassID = @ClassID)
    
      AND smp.session_id_fk = @sessionid
      AND frs.TotalReceiptAmt IS NOT NULL
      AND fts.FeeReceiptTermID in(SELECT * FROM #storetermid)
  GROUP BY 
      cm.ClassNm, fts.FeeTermName, smp.ClassStrucID, total_class_fee.total_fee
	  order by

CASE
        WHEN fts.FeeTermName = 'January' THEN 1
        WHEN fts.FeeTermName = 'February' THEN 2
        WHEN fts.FeeTermName = 'March' THEN 3
        WHEN fts.FeeTermName = 'April' THEN 4
        WHEN fts.FeeTermName = 'May' THEN 5
        WHEN fts.FeeTermName = 'June' THEN 6
        WHEN fts.FeeTermName = 'July' THEN 7
        WHEN fts.FeeTermName = 'August' THEN 8
        WHEN fts.FeeTermName = 'September' THEN 9
        WHEN fts.FeeTermName = 'October' THEN 10
        WHEN fts.FeeTermName = 'November' THEN 11
        WHEN fts.FeeTermName = 'December' THEN 12
        ELSE 13 -- Default case for unrecognized terms
    END;
	  DROP TABLE #storetermid;
        ";

                // The ORDER BY CASE sorts terms named January to December in calendar order from
                // January, and maps any other name to 13 so it comes last. For example, terms
                // April, January and Term-A come out January, April, Term-A. Classes within the
                // same term keep no guaranteed order.
                using (SqlCommand cmd = new SqlCommand(qry, con))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessionid", sessionid);
                    // @ClassID must always be bound because the batch references it. Passing 0
                    // turns the class filter off, and any other value keeps only rows with that
                    // ClassID.
                    if (classid == 0)
                    {
                        cmd.Parameters.AddWithValue("@ClassID", 0);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ClassID", classid);
                    }

                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        dl.Add(new dasboard
                        {
                            totalstudent = Convert.ToString(dr["TotalStudentsPerClass"]),
                            nooffeespaidbystudent = Convert.ToString(dr["StudentsPaidFeesCount"]),
                            totalclassfees = Convert.ToString(dr["TotalClassFee"]),
                            pendingfees = Convert.ToString(dr["PendingFees"]),
                            paidfees = Convert.ToString(dr["TotalReceivedAmount"]),
                            Classname = Convert.ToString(dr["ClassNm"]),
                            Monthname = Convert.ToString(dr["FeeTermName"])
                        });
                    }
                }
            }
            // The list is empty when no term or receipt qualifies.
            return dl;
        }



    }
}
