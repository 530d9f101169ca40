using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using API.Controllers;
using API.Models;
using Xunit;

namespace API.Tests
{
    /// <summary>
    /// One test a job, through DashboardController as the web API calls it, against data.sql.
    /// </summary>
    [Collection("stand-in")]
    public class DashboardTests
    {
        /// <summary>
        /// This gives yyyy-MM-dd text, the form every Date returned by stud_attendance_Daywise must
        /// equal.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");
        static readonly string[] Term = { StandIn.Month(-2), StandIn.Month(-1), StandIn.Month(0) };

        // Class, term, students, students who paid, received, class fee, pending; terms up to this month.
        static readonly string[] Collection = new[]
        {
            "KG " + Term[0] + " 2 2 2400 2400 0",
            "KG " + Term[1] + " 2 1 1200 2400 1200",
            "Nursery " + Term[0] + " 3 2 2000 3000 1000",
            "Nursery " + Term[1] + " 3 1 1000 3000 2000",
            "Nursery " + Term[2] + " 3 1 1500 3000 1500",
        }.OrderBy(r => r, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// xUnit builds a new test class instance for each Fact, so each test gets its own
        /// controller.
        /// </summary>
        readonly DashboardController controller = new DashboardController();

        /// <summary>
        /// Projects each row to one string and sorts the strings ordinally, so results whose order
        /// is not fixed compare as sets. Collection is sorted the same way so the two arrays line
        /// up element by element.
        /// </summary>
        static string[] Sorted(System.Collections.Generic.IEnumerable<dasboard> rows, Func<dasboard, string> row)
        {
            return rows.Select(row).OrderBy(r => r, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The field order matches the Collection strings. For example, "KG &lt;term&gt; 2 1 1200
        /// 2400 1200" means 1 of 2 students paid 1200 of a 2400 class fee, leaving 2400 - 1200 =
        /// 1200 pending.
        /// </summary>
        static string Fees(dasboard r)
        {
            return string.Join(" ", r.Classname, r.Monthname, r.totalstudent, r.nooffeespaidbystudent, r.paidfees, r.totalclassfees, r.pendingfees);
        }

        [Fact]
        public void Get_Total_Student_counts_the_active_roll()
        {
            Assert.Equal("5", controller.Get_Total_Student(1, 1).Single().student);
            // One data serves more than one call.
            var same = new data();
            // Running another query on the same instance first checks that the student count still
            // comes back as 5 afterwards.
            same.Get_Total_Teacher(1);
            Assert.Equal("5", same.Get_Total_Student(1, 1).Single().student);
        }

        [Fact]
        public void Get_Total_Fees_Monthwise_totals_this_month_as_text()
        {
            var row = controller.Get_Total_Fees_Monthwise(1, 1).Single();
            Assert.Equal(Term[2], row.Monthname);
            // The total arrives as formatted text, with a thousands separator and two decimals,
            // not as a number.
            Assert.Equal("12,345.00", row.totalFees);
        }

        [Fact]
        public void Get_Total_Trasnport_counts_each_student_once()
        {
            Assert.Equal("2", controller.Get_Total_Trasnport(1, 1).Single().totaltransport);
        }

        [Fact]
        public void Get_Total_Teacher_counts_active_teachers()
        {
            Assert.Equal("2", controller.Get_Total_Teacher(1).Single().countteacher);
        }

        [Fact]
        public void stud_attendance_Daywise_gives_each_class_today()
        {
            var rows = controller.stud_attendance_Daywise(1, 1);
            // Row order is asserted here, Nursery before KG. Present plus absent equals the total
            // in each row: 2 + 1 = 3 and 1 + 1 = 2.
            Assert.Equal(new[] { "Nursery 3 2 1", "KG 2 1 1" }, rows.Select(r => string.Join(" ", r.Classname, r.totalstudent, r.Present, r.Absent)));
            Assert.All(rows, r => Assert.Equal(Today, r.Date));
        }

        [Fact]
        public void tot_staff_atten_daywise_counts_several_punches_once()
        {
            var row = controller.tot_staff_atten_daywise(1).Single();
            // 2 present plus 3 absent equals 5 staff, so each staff member counts in exactly one
            // group however many punches they have.
            Assert.Equal(new[] { "5", "2", "3" }, new[] { row.tot_staff, row.staff_presnt, row.staff_absent });
        }

        [Fact]
        public void get_att_staff_day_graphwise_puts_teacher_admin_under_teacher()
        {
            // The group totals 1 + 1 + 1 + 2 add up to the 5 staff counted by
            // tot_staff_atten_daywise.
            Assert.Equal(new[] { "Admin/Principal 1 1 0", "Ayah/Aayah 1 0 1", "Other 1 0 1", "Teacher 2 1 1" },
                Sorted(controller.get_att_staff_day_graphwise(1, 1), r => string.Join(" ", r.staff_group, r.tot_staff, r.staff_presnt, r.staff_absent)));
        }

        [Fact]
        public void total_fees_deaulter_curmnth_counts_each_unpaid_earlier_term()
        {
            // Student 2 misses terms 1 and 2, students 3 and 5 miss term 2; this month's term is left out.
            Assert.Equal("4", controller.total_fees_deaulter_curmnth(1, 1).Single().totaldefaulter);
        }

        [Fact]
        public void defaulter_graphwise_splits_this_month_by_class()
        {
            // In each class, paid plus unpaid equals the total: Nursery 1 + 2 = 3 and KG 0 + 2 =
            // 2.
            Assert.Equal(new[] { "Nursery 3 1 2", "KG 2 0 2" },
                controller.defaulter_graphwise(1, 1).Select(r => string.Join(" ", r.Classname, r.totalstudent, r.paidfees, r.unpaidfees)));
        }

        [Fact]
        public void feescollect_pending_allmonths_gives_each_class_and_term()
        {
            Assert.Equal(Collection, Sorted(controller.feescollect_pending_allmonths(1, 1), Fees));
        }

        [Fact]
        public void get_classname_Month_lists_terms_and_classes()
        {
            var lists = controller.get_classname_Month(1, 1);
            // Only ids 1 to 3 appear because term 4 belongs to session 2, and this call asks for
            // session 1.
            Assert.Equal(new[] { "1 " + Term[0], "2 " + Term[1], "3 " + Term[2] }, Sorted(lists.FeeTerms, r => r.id + " " + r.Monthname));
            Assert.Equal(new[] { "1 Nursery", "2 KG" }, Sorted(lists.Classes, r => r.id + " " + r.Classname));
        }

        [Fact]
        public void feerec_pending_parm_with_class_0_covers_all_classes()
        {
            Assert.Equal(Collection, Sorted(controller.feerec_pending_parm(0, 1, 1), Fees));
        }
    }

    /// <summary>
    /// The rules in data.cs's comments that the jobs rest on and that the job tests do not reach.
    /// </summary>
    [Collection("stand-in")]
    public class RuleTests
    {
        /// <summary>
        /// The same per-test controller applies here, built fresh for each Fact.
        /// </summary>
        readonly DashboardController controller = new DashboardController();

        [Fact]
        public void Counts_of_a_branch_with_none_come_back_empty()
        {
            // A branch with nothing to count gives an empty list, not a row holding 0.
            Assert.Empty(controller.Get_Total_Trasnport(2, 1));
            Assert.Empty(controller.Get_Total_Teacher(2));
        }

        [Fact]
        public void defaulter_graphwise_without_a_term_for_this_month_shows_everyone_unpaid()
        {
            // Student 1 paid session 2's only term, which is not named for this month.
            Assert.Equal("Nursery 2 0 2", string.Join(" ", controller.defaulter_graphwise(1, 2).Select(r => string.Join(" ", r.Classname, r.totalstudent, r.paidfees, r.unpaidfees))));
        }

        [Fact]
        public void feerec_pending_parm_with_a_class_covers_that_class_only()
        {
            // Class id 2 is KG, as get_classname_Month lists, and KG has two term rows in
            // Collection, so exactly two rows come back.
            Assert.Equal(new[] { "KG", "KG" }, controller.feerec_pending_parm(2, 1, 1).Select(r => r.Classname));
        }

        [Fact]
        public void Unreachable_database_fails_attendance_and_the_student_count()
        {
            // Both calls must raise SqlException rather than return empty lists when the
            // connection cannot open.
            Assert.Throws<SqlException>(() => Offline().stud_attendance_Daywise(1, 1));
            Assert.Throws<SqlException>(() => Offline().Get_Total_Student(1, 1));
        }

        /// <summary>
        /// Reflection swaps the private instance field con for a connection to port 1 on loopback,
        /// where nothing listens. Connect Timeout=5 bounds the wait. If the field is renamed,
        /// GetField returns null and the SetValue call throws NullReferenceException.
        /// </summary>
        static data Offline()
        {
            var offline = new data();
            typeof(data).GetField("con", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(offline, new SqlConnection("data source=127.0.0.1,1;Connect Timeout=5"));
            return offline;
        }
    }
}
