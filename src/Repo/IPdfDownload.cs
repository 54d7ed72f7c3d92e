/*
 * Contract that takes a URL and asynchronously returns a string result.
 */
using System.Threading.Tasks;

namespace DordeNex.Repo
{
    public interface IPdfDownload
    {
        
        Task<string> DownloadPdf(string url);
    }
}
