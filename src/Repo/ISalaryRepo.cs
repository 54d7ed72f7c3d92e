/*
 * Contract for an asynchronous lookup that returns a SalaryInfo for an integer id.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public interface ISalaryRepo
    {
        Task<SalaryInfo> GetSalary(int id);
    }
}
