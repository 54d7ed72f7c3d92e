/*
 * A status, message and count around a list of items, each with an id, a text and an integer task
 * status.
 */
namespace DordeNex.Class
{
    public class GetInfo
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public int Count { get; set; }
        public List<ListDatum>? ListData { get; set; }
    }

    public class ListDatum
    {
        public int Id { get; set; }
        public string? Discription { get; set; }
        public int TaskStatus { get; set; }
    }
}
