/*
 * One image record: an integer id, the image text, title, description, coordinates and location
 * kept as strings, remarks, an integer status, a timestamp and an object-typed task id that may be
 * null.
 */
namespace DordeNex.Class
{
    public class ImagePayload
    {
        public int DpmuId { get; set; }
        public string? Image { get; set; }
        public string? ImageTitle { get; set; }
        public string? ImageDescription { get; set; }
        public string? Latitude { get; set; }
        public string? Longitude { get; set; }
        public string? Location { get; set; }
        public string? Remarks { get; set; }
        public int ImageStatus { get; set; }
        public DateTime Datetime { get; set; }
        public object? DpmuTaskid { get; set; }
    }
}
