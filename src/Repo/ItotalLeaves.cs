/*
 * Contract that asynchronously returns a TotalLeavesInfo for a single integer dpmuid.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
  public  interface ItotalLeaves
    {
        Task<TotalLeavesInfo> totalLeaves(int dpmuid);
    }
}
