using System.Collections.Generic;

namespace API.Models
{
    /// <summary>
    /// One row of a dashboard result. Each method of data fills only the members it reads.
    /// </summary>
    public class dasboard
    {
        public string student { get; set; }
        public string Monthname { get; set; }
        public string totalFees { get; set; }
        public string totaltransport { get; set; }
        public string countteacher { get; set; }
        public string Date { get; set; }
        public string Present { get; set; }
        public string Absent { get; set; }
        public string Classname { get; set; }
        public string totalstudent { get; set; }
        public string tot_staff { get; set; }
        public string staff_presnt { get; set; }
        public string staff_absent { get; set; }
        public string staff_group { get; set; }
        public string totaldefaulter { get; set; }
        public string paidfees { get; set; }
        public string unpaidfees { get; set; }
        public string nooffeespaidbystudent { get; set; }
        public string totalclassfees { get; set; }
        public string pendingfees { get; set; }
        public int id { get; set; }

        /// <summary>
        /// The two filter lists: fee terms and classes.
        /// </summary>
        public class DashboardData
        {
            public List<dasboard> FeeTerms { get; set; }
            public List<dasboard> Classes { get; set; }
        }
    }
}
