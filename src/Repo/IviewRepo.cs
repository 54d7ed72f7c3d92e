/*
 * Contract that asynchronously returns a ViewImageinfo for a dpmuid and a task id.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
   public interface IviewRepo
    {
        Task<ViewImageinfo> GetImageAsync(int dpmuid,int taskid);    
    }
}
