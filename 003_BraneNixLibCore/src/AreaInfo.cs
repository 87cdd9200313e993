namespace BraneNix.Lib.Core
{
    /// <summary>
    /// A rectangular area given by its four corners.
    /// </summary>
    public class AreaInfo
    {
        public Position NE { get; set; }
        public Position NW { get; set; }
        public Position SE { get; set; }
        public Position SW { get; set; }
    }
}
