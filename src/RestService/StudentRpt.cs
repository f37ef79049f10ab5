using System.Data;

namespace RestService
{
    /// <summary>
    /// The fee report's DataSet: table studentfee holds one row per fee instalment of a student,
    /// filled by BindImage and BindImage2 and read by CalculateAmount. Rank orders the rows; the
    /// deposit columns start at 0.
    /// </summary>
    public class StudentRpt : DataSet
    {
        public DataTable studentfee;

        public StudentRpt()
        {
            studentfee = Tables.Add("studentfee");
            foreach (string Column in new[] { "StudentId", "ClassName", "SWFID", "FDID", "ScholarNo", "Student_name", "Roll_No", "FeeCode", "FeeType", "Fee", "Rec", "Adj", "Bal", "Status", "BTotal" })
                studentfee.Columns.Add(Column);
            studentfee.Columns.Add("Rank", typeof(int));
            studentfee.Columns.Add("DepAdj").DefaultValue = "0";
            studentfee.Columns.Add("DepFee").DefaultValue = "0";
        }
    }
}
