using System;

namespace Ui
{
    /// <summary>
    /// The links of an HTML dialog's page (its "links" template value): the account's page, the product and the dialog's
    /// page; a link followed to the vendor's site names the product and the page it came from.
    /// </summary>
    public class LinkResolver
    {
        /// <summary>The account's page for the current licence.</summary>
        public string En { get; set; }

        /// <summary>The page links are followed from.</summary>
        public string EP { get; set; }

        /// <summary>The dialog's first page.</summary>
        public string EO { get; set; }

        /// <summary>The product the links name.</summary>
        public string Eo { get; set; }

        /// <summary>
        /// The link to open instead of one to the vendor's site (the account's host), or null to open it as it is.
        /// </summary>
        public Uri A(Uri link)
        {
            if (!Uri.TryCreate(En, UriKind.Absolute, out Uri account) || link.Host != account.Host)
            {
                return null;
            }
            var builder = new UriBuilder(link);
            string query = builder.Query.TrimStart('?');
            builder.Query = (query.Length > 0 ? query + "&" : string.Empty) + "product=" + Uri.EscapeDataString(Eo ?? string.Empty) + "&page=" + Uri.EscapeDataString(EP ?? string.Empty);
            return builder.Uri;
        }
    }
}
