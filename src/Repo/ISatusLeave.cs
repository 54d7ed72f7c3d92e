/*
 * Contract that asynchronously returns a StatusLeaveInfo for a single integer dpmuid.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
   public interface ISatusLeave
    {
        Task<StatusLeaveInfo> status(int dpmuid);
    }
}
