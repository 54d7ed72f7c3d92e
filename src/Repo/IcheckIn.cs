/*
 * Contract for an asynchronous CheckIn taking an id and image title, returning checkInInfo.
 */
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public  interface IcheckIn
    {
        Task<checkInInfo> CheckIn(int DpmuId,string ImageTitle);
    }
}
