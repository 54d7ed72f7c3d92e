/*
 * Contract that submits string dates, description, remark and approval flag for a dpmuid,
 * returning Leaveinfo.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public interface IleaveRepo
    {
        Task<Leaveinfo> leave(int dpmuid, string fromdate, string todate, string description, string remark, bool isapproved);
    }
}
