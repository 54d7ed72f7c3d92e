/*
 * Status and message around a nested object holding one version string.
 */
namespace DordeNex.Class
{
    public class InfoVersion
    {
        public bool Status { get; set; }
        public string? Message { get; set; }
        public VersionData? Data { get; set; }
    }

    public class VersionData
    {
        public string? Version { get; set; }
    }
}
