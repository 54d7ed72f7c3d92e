/*
 * The shape TotalLeavesService deserializes: status, message and a list of date strings paired
 * with image titles.
 */
namespace DordeNex.Class
{
    public class TotalLeavesInfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public List<TotalLeavesItem>? ListData { get; set; }
    }

    public class TotalLeavesItem
    {
        public string? Date { get; set; }
        public string? Imagetitle { get; set; }
    }
}
