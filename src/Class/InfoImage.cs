/*
 * Status flag and optional message, nothing more.
 */
namespace DordeNex.Class
{
    public class InfoImage
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
    }
}
