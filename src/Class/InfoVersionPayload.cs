/*
 * Carries a single version string and nothing else.
 */
namespace DordeNex.Class
{
    public class InfoVersionPayload
    {
        public string? Version { get; set; }
    }
}
