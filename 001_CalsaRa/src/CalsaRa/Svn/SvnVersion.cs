/*
 * Build revision and date as const strings, which are inlined into any code that reads them.
 */
namespace CalsaRa.Svn
{
    public static class SvnVersion
    {
        public const string c_Revision = "HG14";
        public const string c_Date = "2018-12-17";
    }
}
