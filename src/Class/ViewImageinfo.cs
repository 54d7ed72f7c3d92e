/*
 * Status and message around an ImageData holding one image URL.
 */
namespace DordeNex.Class
{
    public class ViewImageinfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public ImageData? Data { get; set; }
    }
}
