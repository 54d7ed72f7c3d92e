/*
 * Status and message around a list of salary rows, each an id, a period text and a decimal net
 * amount.
 */
namespace DordeNex.Class
{
    public class SalaryInfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public List<SalaryItem>? ListData { get; set; }
    }

    public class SalaryItem
    {
        public int Id { get; set; }
        public string? SalaryPeriod { get; set; }
        public decimal NetSalary { get; set; }
    }
}
