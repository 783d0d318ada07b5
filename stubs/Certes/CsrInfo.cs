// Stand-in for Certes (not served): the details of a certificate signing request, kept as set.
namespace Certes
{
    public class CsrInfo
    {
        public string CountryName { get; set; }
        public string State { get; set; }
        public string Locality { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
    }
}
