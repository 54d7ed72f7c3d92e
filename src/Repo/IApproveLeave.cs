using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public interface IApproveLeave
    {
        /// <summary>
        /// Today's leave and holiday state.
        /// </summary>
        Task<ApproveLeave> approveleave(int dpmuid);
    }
}
