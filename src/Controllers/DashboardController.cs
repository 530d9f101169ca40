/*
 * A Web API controller whose GET actions each build a new data object and return what data's
 * method of the same name gives for the same arguments. Web API then serializes that return value
 * as the response. With the route api/{controller}/{action}, GET
 * api/Dashboard/Get_Total_Teacher?branchid=1 reaches Get_Total_Teacher with branchid 1, and the
 * int arguments are bound from the query string.
 */
using System.Collections.Generic;
using System.Web.Http;
using API.Models;

namespace API.Controllers
{
    /// <summary>
    /// Exposes each public method of data as a GET action of the same name.
    /// </summary>
    public class DashboardController : ApiController
    {
        /// <summary>
        /// Each request gets a fresh data object, so nothing set on one request's instance reaches
        /// another.
        /// </summary>
        [HttpGet]
        public List<dasboard> Get_Total_Student(int branchid, int sessionid)
        {
            return new data().Get_Total_Student(branchid, sessionid);
        }

        [HttpGet]
        public List<dasboard> Get_Total_Fees_Monthwise(int branchid, int sessionid)
        {
            return new data().Get_Total_Fees_Monthwise(branchid, sessionid);
        }

        [HttpGet]
        public List<dasboard> Get_Total_Trasnport(int branchid, int sessionid)
        {
            return new data().Get_Total_Trasnport(branchid, sessionid);
        }

        [HttpGet]
        public List<dasboard> Get_Total_Teacher(int branchid)
        {
            return new data().Get_Total_Teacher(branchid);
        }

        [HttpGet]
        public List<dasboard> stud_attendance_Daywise(int branchid, int sessionid)
        {
            return new data().stud_attendance_Daywise(branchid, sessionid);
        }

        [HttpGet]
        public List<dasboard> tot_staff_atten_daywise(int branchid)
        {
            return new data().tot_staff_atten_daywise(branchid);
        }

        [HttpGet]
        public List<dasboard> get_att_staff_day_graphwise(int branchid, int sessionid)
        {
            return new data().get_att_staff_day_graphwise(branchid, sessionid);
        }

        [HttpGet]
        public List<dasboard> total_fees_deaulter_curmnth(int branchid, int sessionid)
        {
            return new data().total_fees_deaulter_curmnth(branchid, sessionid);
        }

        [HttpGet]
        public List<dasboard> defaulter_graphwise(int branchid, int sessionid)
        {
            return new data().defaulter_graphwise(branchid, sessionid);
        }

        [HttpGet]
        public List<dasboard> feescollect_pending_allmonths(int branchid, int sessionid)
        {
            return new data().feescollect_pending_allmonths(branchid, sessionid);
        }

        /// <summary>
        /// This is the only action that returns a single object rather than a list. The tests read
        /// it as two filter lists whose entries carry id together with Monthname or Classname.
        /// </summary>
        [HttpGet]
        public dasboard.DashboardData get_classname_Month(int branchid, int sessionid)
        {
            return new data().get_classname_Month(branchid, sessionid);
        }

        /// <summary>
        /// A classid of 0 gives the same rows as feescollect_pending_allmonths for every class. A
        /// real class id narrows the rows to that class's terms, as the tests check.
        /// </summary>
        [HttpGet]
        public List<dasboard> feerec_pending_parm(int classid, int branchid, int sessionid)
        {
            return new data().feerec_pending_parm(classid, branchid, sessionid);
        }
    }
}
