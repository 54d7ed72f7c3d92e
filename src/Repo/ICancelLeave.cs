using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public interface ICancelLeave
    {
        /// <summary>
        /// Both dates are passed as strings, as for applying.
        /// </summary>
        Task<CancelLeaveInfo?> cancelleave(int dpmuid, string fromdate, string todate);
    }
}
