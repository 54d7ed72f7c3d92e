/*
 * What login returns: a bearer token, a numeric id, three location texts and a user name.
 */
namespace DordeNex.Class
{
    public class InfoLogin
    {
        public string? Token { get; set; }
        public int DPMUId { get; set; }
        public string? State { get; set; }
        public string? District { get; set; }
        public string? Zone { get; set; }
        public string? username { get; set; }
    }
}
