/*
 * Holds one camera's id, name and IP address, parsed from JSON.
 */
namespace GalsaVex
{
    public class CameraInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string ip_address { get; set; }
    }
}
