/*
 * Extends the template data source for e-mail alerts by reading a history window length and an
 * optional last route from the condition's JSON config. Create copies the shared fields from a
 * plain data source and switches to HTML output. Reading HistoryData asks the collector for text
 * or HTML history over a window that ends at the end of its data range, and it passes route host
 * IDs only for route-changed conditions.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using ErrorReporting;
using Seldevel.Common;
using aka;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Alert template data source for e-mail alerts, rendering the collector's recent history data
    /// as text or HTML.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class EmailAlertTemplateDataSource: AlertTemplateDataSource
    {
        private bool m_IsHtml;
        private readonly string m_AlertConditionType;
        private readonly int m_AlertConditionQuantity;
        private readonly CachedEntry m_PreviousRoute;

        public bool IsHtml { get => m_IsHtml; set => m_IsHtml = value; }
        public string AlertConditionType => m_AlertConditionType;
        public int AlertConditionQuantity => m_AlertConditionQuantity;
        public CachedEntry PreviousRoute => m_PreviousRoute;

        public override string HistoryData
        {
            get
            {
                if (!IsHtml)
                    return TextHistoryData();
                return HtmlHistoryData();
            }
        }

        public EmailAlertTemplateDataSource (AlertConditionConfig alertConditionConfig)
        {
            this.m_AlertConditionType = alertConditionConfig.ConditionType;
            // The window defaults to 3600 seconds; a config value is parsed as a float and rounded
            // to an int, so "90.6" becomes 91. ConfigData must be non-null.
            int quantity = 3600;
            if (alertConditionConfig.ConfigData[Messages2.HistoryTemplateDataPastSecLabel()] != null)
                quantity = Convert.ToInt32(float.Parse(alertConditionConfig.ConfigData[Messages2.HistoryTemplateDataPastSecLabel()].ToString()));
            if (alertConditionConfig.ConfigData[Messages2.LastRouteLabel()] != null)
            {
                // The last route is stored as a JSON string and deserialized into a CachedEntry.
                m_PreviousRoute = JsonConvert.DeserializeObject<CachedEntry>(alertConditionConfig.ConfigData[Messages2.LastRouteLabel()].ToString());
            }
            this.m_AlertConditionQuantity = quantity;
        }

        /// <summary>
        /// IsHtml is forced to true. The agent name is the sentinel name when HubSentinelID is
        /// positive and a fixed message otherwise, so defaultSource.Collector must be non-null.
        /// </summary>
        public static EmailAlertTemplateDataSource Create (AlertTemplateDataSource defaultSource, AlertConditionConfig alertConditionConfig)
        {
            return new EmailAlertTemplateDataSource (alertConditionConfig) {
                AlertAction = defaultSource.AlertAction,
                Collector = defaultSource.Collector,
                Host = defaultSource.Host,
                AlertName = defaultSource.AlertName,
                IsHtml = true,
                AgentName = defaultSource.Collector.HubSentinelID > 0 ? defaultSource.Collector.GetSentinelName () : Messages2.AlertTemplateTypeEmailBySpark()
            };
        }

        private int[] BuildRouteHostsArrayIfRequired ()
        {
            // Null for any other condition type; a route change with no previous route gets an
            // empty array instead.
            if (AlertConditionType != Messages2.AlertConditionTypeRouteChanged())
                return null;
            int[] hostIDs = PreviousRoute != null ? PreviousRoute.Hops.GetHostIDs() : Array.Empty<int>();
            return hostIDs;
        }

        private string TextHistoryData ()
        {
            // With the default quantity, the window covers the last hour before range.End.
            IDateTimeRange range = Collector.GetDataTemporals();
            return Collector.GetTextHistoryData(
                range.End - TimeSpan.FromSeconds(AlertConditionQuantity),
                range.End,
                BuildRouteHostsArrayIfRequired());
        }

        private string HtmlHistoryData () 
        {
            IDateTimeRange range = Collector.GetDataTemporals();
            return Collector.GetHtmlHistoryData(
                range.End - TimeSpan.FromSeconds(AlertConditionQuantity),
                range.End,
                BuildRouteHostsArrayIfRequired());
        }
    }
}
