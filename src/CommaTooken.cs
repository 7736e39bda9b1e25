namespace ValteTia.Resources
{
    /// <summary>
    /// Token numbers of the comma or blank separated fields of an index header record, such as
    /// "$Index Image". The "$Index" marker stands first; the module follows it.
    /// </summary>
    public static class CommaTooken
    {
        public const int LastPubYear = 0;
        public const int ModuleAbr = 0;
        public const int AuthorName1 = 1;
    }
}
