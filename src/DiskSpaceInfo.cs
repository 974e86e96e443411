/*
 * Holds one drive's name and its total and free space in whole gigabytes.
 */
namespace GalsaVex
{
    public class DiskSpaceInfo
    {
        public string Name { get; set; }
        public int TotalGB { get; set; }
        public int FreeGB { get; set; }
    }
}
