namespace QuadaLia
{
    /// <summary>
    /// One mail folder of oalist: its name, its full path, and the ids that find it again.
    /// </summary>
    public class OutlookFolder
    {
        public string folder;
        public string fullpath;
        public string entryid;
        public string storeid;
    }
}
