/*
 * Status, message and an ImageData. ImageData holds only an image URL and is also used by
 * ViewImageinfo.
 */
namespace DordeNex.Class
{
    public class checkInInfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public ImageData? Data { get; set; }
    }

    public class ImageData
    {
        public string? ImageUrl { get; set; }
    }
}
