/*
 * Contract for asynchronously submitting one image with its details, returning an InfoImage.
 */
using System;
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public interface IImageRepo
    {
        /// <summary>
        /// Coordinates arrive as strings and dpmuTaskid is untyped, so implementations must convert
        /// them.
        /// </summary>
        Task<InfoImage> AddImageAsync(int DpmunId, string image, string imagetitle,string imagedescription,string latitude,string longitude,string location,int imageStatus,string remark,DateTime dateTime,object dpmuTaskid);
    }
}
