namespace QuadaLia
{
    /// <summary>
    /// Reports the progress of OutlookHelper.DuplicateCheck, in percent.
    /// </summary>
    public delegate void DuplicateCheckDelegate(int percent);
}
